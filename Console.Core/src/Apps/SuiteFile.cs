/*
 * Tracks which app suite source is selected: the factory template beside the executable, the
 * device cache, or an existing file. It also keeps the path and the previously selected type. Both
 * SetSuite overloads record the old type first, then set path and type together, and throw on
 * input they don't recognize.
 */
using System;
using System.IO;
using Console.Model;

namespace Console.Core.Apps
{
    internal class SuiteFile
    {
        //--------------------
        // インスタンスメソッド
        //--------------------

        internal void SetSuite(string fileAndPath)
        {
            // This runs before any check, so PrevSuiteType changes even when the call then throws.
            this.PrevSuiteType = this.SuiteType;

            if (fileAndPath == TEMPLATE_APP_XML_FILE_NAME)
            {
                this.SuiteType = SuiteType.Factory;
            }
            else if (fileAndPath == Const.APP_SUITE_CACHE_FILE_PATH)
            {
                this.SuiteType = SuiteType.Device;
            }
            else if (File.Exists(fileAndPath) == true)
            {
                this.SuiteType = SuiteType.File;
            }
            else
            {
                throw new Exception("Illegal usage.");
            }

            this.FileAndPath = fileAndPath;
        }

        internal void SetSuite(SuiteType suiteType)
        {
            this.PrevSuiteType = this.SuiteType;

            if (suiteType == SuiteType.Factory)
            {
                this.FileAndPath = TEMPLATE_APP_XML_FILE_NAME;
            }
            else if (suiteType == SuiteType.Device)
            {
                this.FileAndPath = Const.APP_SUITE_CACHE_FILE_PATH;
            }
            else
            {
                // SuiteType.File is rejected here because it needs a path; the string overload
                // handles files.
                throw new Exception("Illegal usage.");
            }

            this.SuiteType = suiteType;
        }

        public static string TEMPLATE_APP_XML_FILE_NAME => Path.Combine(Const.PC_EXE_DIR, "VALBERIO_App_Factory.xml");

        public SuiteType PrevSuiteType { get; private set; }
        public SuiteType SuiteType { get; private set; }
        public string FileAndPath { get; private set; } = "";
        /// <summary>
        /// This is an empty string until a suite is set, since FileAndPath starts as "".
        /// </summary>
        public string Ext => Path.GetExtension(this.FileAndPath);
    }
}
