/*
 * Loads the run settings from FileDispatcher.ini in the working directory through the Win32
 * private-profile functions and serves them through getters. Every setting is kept as text, and
 * Program treats a flag as on only when it is exactly "T". A missing file gives fixed defaults
 * with every option off. The path, title and file-name getters repair a missing folder or an empty
 * value when read and store the repaired value, so later reads agree.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace File_Dispatcher
{
    class ReadINI
    {
        #region WriteINI
        //写Ini文件
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        //读Ini文件
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault,
        StringBuilder lpReturnedString, int nSize, string lpFileName);
        #endregion

        #region Member Variable
        /// <summary>
        /// Root of the result tree. Its getter replaces it with the working directory when the
        /// folder does not exist.
        /// </summary>
        private string LogCSVFilePath;
        private string AnotherLogFilePath;
        private string SimpleContentLogFilePath;
        /// <summary>
        /// The flags below hold raw INI text. Some checks in Program test for "T" and others for
        /// "F", so an empty or other value counts as neither.
        /// </summary>
        private string UseCustomizedPath;
        private string UseAnotherLogFilePath;
        private string UseSimpleContentLogFile;
        private string CreateDateFolder;
        private string AddPassFailHeader;
        private string AddPassFailAfterBarcode;
        private string CreatePassFailFolder;
        private string CreateLogCSVFolderInPassFailFolder;
        private string CreateBarcodeFolderInPassFailFolder;
        private string PassTitle;
        private string FailTitle;
        private string SimpleContentLogFileName;
        #endregion

        #region Constructor Default
        /// <summary>
        /// Reads all fifteen keys from the Path, Parameter and FileName sections. A key missing
        /// from an existing file reads as the "" default, which turns its option off and lets the
        /// getters supply titles and the file name.
        /// </summary>
        public ReadINI()
        {
            // One 1024-character buffer is reused for every key. Each call overwrites it, and a
            // longer value is cut to fit the buffer.
            StringBuilder szBuffer = new StringBuilder(1024);
            String strIniFile = Directory.GetCurrentDirectory() + @"\FileDispatcher.ini";
            if (!File.Exists(strIniFile))
            {
                // Without an INI file, the result tree is rooted in the working directory with
                // every option off and the default titles and file name.
                LogCSVFilePath = Directory.GetCurrentDirectory();
                AnotherLogFilePath = "";
                SimpleContentLogFilePath = "";
                UseCustomizedPath = "F";
                UseAnotherLogFilePath = "F";
                UseSimpleContentLogFile = "F";
                AddPassFailHeader = "F";
                AddPassFailAfterBarcode = "F";
                CreateDateFolder = "F";
                CreatePassFailFolder = "F";
                CreateLogCSVFolderInPassFailFolder = "F";
                CreateBarcodeFolderInPassFailFolder = "F";
                PassTitle = "PASS";
                FailTitle = "FAIL";
                SimpleContentLogFileName = "ptool_testlog.txt";
            }
            else
            {
                GetPrivateProfileString("Path", "LogCSVFilePath", "", szBuffer, 1024, strIniFile);
                LogCSVFilePath = szBuffer.ToString();
                GetPrivateProfileString("Path", "AnotherLogFilePath", "", szBuffer, 1024, strIniFile);
                AnotherLogFilePath = szBuffer.ToString();
                GetPrivateProfileString("Path", "SimpleContentLogFilePath", "", szBuffer, 1024, strIniFile);
                SimpleContentLogFilePath = szBuffer.ToString();
                GetPrivateProfileString("Parameter", "UseCustomizedPath", "", szBuffer, 1024, strIniFile);
                UseCustomizedPath = szBuffer.ToString();
                GetPrivateProfileString("Parameter", "UseAnotherLogFilePath", "", szBuffer, 1024, strIniFile);
                UseAnotherLogFilePath = szBuffer.ToString();
                GetPrivateProfileString("Parameter", "UseSimpleContentLogFile", "", szBuffer, 1024, strIniFile);
                UseSimpleContentLogFile = szBuffer.ToString();
                GetPrivateProfileString("Parameter", "AddPassFailHeader", "", szBuffer, 1024, strIniFile);
                AddPassFailHeader = szBuffer.ToString();
                GetPrivateProfileString("Parameter", "AddPassFailAfterBarcode", "", szBuffer, 1024, strIniFile);
                AddPassFailAfterBarcode = szBuffer.ToString();
                GetPrivateProfileString("Parameter", "CreateDateFolder", "", szBuffer, 1024, strIniFile);
                CreateDateFolder = szBuffer.ToString();
                GetPrivateProfileString("Parameter", "CreatePassFailFolder", "", szBuffer, 1024, strIniFile);
                CreatePassFailFolder = szBuffer.ToString();
                GetPrivateProfileString("Parameter", "CreateLogCSVFolderInPassFailFolder", "", szBuffer, 1024, strIniFile);
                CreateLogCSVFolderInPassFailFolder = szBuffer.ToString();
                GetPrivateProfileString("Parameter", "CreateBarcodeFolderInPassFailFolder", "", szBuffer, 1024, strIniFile);
                CreateBarcodeFolderInPassFailFolder = szBuffer.ToString();
                GetPrivateProfileString("FileName", "PassTitle", "", szBuffer, 1024, strIniFile);
                PassTitle = szBuffer.ToString();
                GetPrivateProfileString("FileName", "FailTitle", "", szBuffer, 1024, strIniFile);
                FailTitle = szBuffer.ToString();
                GetPrivateProfileString("FileName", "SimpleContentLogFileName", "", szBuffer, 1024, strIniFile);
                SimpleContentLogFileName = szBuffer.ToString();
            }
        }
        #endregion

        #region ModifyVariableValue
        /// <summary>
        /// An empty or missing path fails Directory.Exists, so the field is reset and every later
        /// call also returns the working directory.
        /// </summary>
        public string getLogCSVFilePath()
        {
            if (!Directory.Exists(LogCSVFilePath))
            {
                LogCSVFilePath = Directory.GetCurrentDirectory();
            }
            return LogCSVFilePath;

        }

        /// <summary>
        /// Returns "" for a missing folder. Callers test Directory.Exists on the result, which is
        /// false for "".
        /// </summary>
        public string getAnotherLogFilePath()
        {
            if (!Directory.Exists(AnotherLogFilePath))
            {
                AnotherLogFilePath = "";
            }
            return AnotherLogFilePath;
        }

        /// <summary>
        /// Same rule as getAnotherLogFilePath: a missing folder becomes "" and stays so.
        /// </summary>
        public string getSimpleContentLogFilePath()
        {
            if (!Directory.Exists(SimpleContentLogFilePath))
            {
                SimpleContentLogFilePath = "";
            }
            return SimpleContentLogFilePath;
        }

        public string getUseCustomizedPath()
        {
            return UseCustomizedPath;
        }

        public string getUseAnotherLogFilePath()
        {
            return UseAnotherLogFilePath;
        }

        public string getUseSimpleContentLogFile()
        {
            return UseSimpleContentLogFile;
        }

        public string getAddPassFailHeader()
        {
            return AddPassFailHeader;
        }

        public string getAddPassFailAfterBarcode()
        {
            return AddPassFailAfterBarcode;
        }

        public string getCreateDateFolder()
        {
            return CreateDateFolder;
        }

        public string getCreatePassFailFolder()
        {
            return CreatePassFailFolder;
        }

        public string getCreateLogCSVFolderInPassFailFolder()
        {
            return CreateLogCSVFolderInPassFailFolder;
        }

        public string getCreateBarcodeFolderInPassFailFolder()
        {
            return CreateBarcodeFolderInPassFailFolder;
        }

        /// <summary>
        /// An empty title becomes PASS and is stored, so callers checking for "" never see it
        /// empty.
        /// </summary>
        public string getPassTitle()
        {
            if (PassTitle == "")
            {
                PassTitle = "PASS";
            }
            return PassTitle;
        }

        /// <summary>
        /// Same fallback as getPassTitle, using FAIL.
        /// </summary>
        public string getFailTitle()
        {
            if (FailTitle == "")
            {
                FailTitle = "FAIL";
            }
            return FailTitle;
        }

        /// <summary>
        /// An empty name falls back to the log file name that HandleTXTFile looks for, so the
        /// verdict file can replace that log in place.
        /// </summary>
        public string getSimpleContentLogFileName()
        {
            if (SimpleContentLogFileName == "")
            {
                SimpleContentLogFileName = "ptool_testlog.txt";
            }
            return SimpleContentLogFileName;
        }
        #endregion
    }
}
