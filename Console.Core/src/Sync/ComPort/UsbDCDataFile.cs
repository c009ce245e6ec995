/*
 * Adds USB sync bookkeeping to a data file record: deleted and selected flags, a state, and a
 * message that grows as notes are appended. The constructor splits a full path into directory and
 * file name.
 */
using System;
using System.Text;
using Console.Model;

namespace Console.Core.Sync.ComPort
{
  internal class UsbDCDataFile : NetDCDataFile
  {
    public bool Deleted { get; set; }

    public bool Selected { get; set; }

    public UsbDataFileState State { get; set; }

    public string Message { get; set; }

    public UsbDCDataFile(string fullPathAndFileName, UsbDataFileState state)
    {
      Path = System.IO.Path.GetDirectoryName(fullPathAndFileName);
      FileName = System.IO.Path.GetFileName(fullPathAndFileName);
      State = state;
    }

    /// <summary>
    /// StringBuilder treats a null Message as empty, so a space is always prepended; for example, a
    /// null message followed by "done" gives " done".
    /// </summary>
    public void AppendMessage(string message)
    {
      var sb = new StringBuilder(Message);
      sb.Append(" ").Append(message);
      Message = sb.ToString();
    }
  }
}
