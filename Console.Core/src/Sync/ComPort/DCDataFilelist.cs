/*
 * Holds the UsbDCDataFile entries found for one device, tagged with its serial number, and lets
 * callers add entries, index them and clear their selection.
 */
using System;
using System.Collections.Generic;

namespace Console.Core.Sync.ComPort
{
    internal class DCDataFileList
    {
        public string SerialNum;
        public List<UsbDCDataFile> List
        {
            get { return this.m_list; }
            set { this.m_list = value; }
        }

        public int Count
        {
            get { return this.m_list.Count; }
        }

        public UsbDCDataFile this[int index]
        {
            get { return this.m_list[index]; }
        }


        /// <summary>
        /// Entries whose Valid() returns false are dropped silently, so Count can be lower than the
        /// number of Add calls.
        /// </summary>
        public void Add(string fullPathAndFileName, UsbDataFileState state)
        {
            UsbDCDataFile file = new UsbDCDataFile(fullPathAndFileName, state);
            if (file.Valid())
                this.m_list.Add(file);

        }

       /// <summary>
       /// Clears Selected on every entry without removing any.
       /// </summary>
       public void DeselectAll()
        {
            for (int i = 0; i < this.m_list.Count; i++ )
            {
                this.m_list[i].Selected = false;
            }
        }


        private List<UsbDCDataFile> m_list = new List<UsbDCDataFile>();

  
    }
}
