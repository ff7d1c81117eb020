/*
 * Sorts test result files from the working directory into a folder tree. The tree is shaped by an
 * INI file, by the PASS/FAIL verdict and by an optional barcode given on the command line. Main
 * turns the current time into zero-padded text once and loads the settings. It then creates the
 * folders, handles ptool_testlog.txt, and finally handles every .csv file. Each destination is
 * built by chaining AddDatePath, AddPassFailPath, AddLogCSVPath and AddBarcodePath in that order,
 * and CreatePassFailLogCsvFolder makes the same folders beforehand under the same setting rules.
 * One timestamp and one settings object are passed through every step, so all names in a run share
 * the same time.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace File_Dispatcher
{
    /// <summary>
    /// Holds one timestamp as text. Every part except the year is at least two digits, so the parts
    /// can be joined straight into folder and file names.
    /// </summary>
    struct DateAndTimeStruct
    {
        #region Member Variable
        public String strYear;
        public String strMonth;
        public String strDay;
        public String strHour;
        public String strMinute;
        public String strSecond;
        #endregion
    }

    class Program
    {
        private const String ApplicationTitle = "FileDispatcher";
        private const String ApplicationVersion = "V0.9.0.9";
        /// <summary>
        /// Expected arguments are: args[0] = "JalriTec", args[1] = "PASS" or "FAIL", and an
        /// optional args[2] = barcode. Anything else exits with code 0 and does nothing.
        /// </summary>
        static void Main(string[] args)
        {
            Console.Title = ApplicationTitle + " " + ApplicationVersion;

            // With no arguments, reading args[0] would fail, so the process exits with code 0
            // before any indexing.
            if (args.Length == 0)
            {
                Environment.Exit(0);
            }

            // Only this exact, case-sensitive first argument starts any work; every other value
            // reaches the exit at the end of Main.
            if (args[0] == "JalriTec")
            {
                // The clock is read once, so the date folder and every renamed file in this run
                // carry the same stamp, even if the run crosses a second or midnight.
                DateTime dt = DateTime.Now;
                DateAndTimeStruct drt = new DateAndTimeStruct();
                HandleDateAndTime(dt, ref drt);

                // Settings come from FileDispatcher.ini in the working directory, or from built-in
                // defaults when that file is absent.
                ReadINI IniFile = new ReadINI();

                // Folders are created first because FileInfo.CopyTo does not create a missing
                // destination directory and would throw.
                if ((args.Length > 1) && ((args[1] == "PASS") || (args[1] == "FAIL")))
                {
                    CreateNeededFolder(drt, IniFile, args);

                    HandleTXTFile(drt, IniFile, args);

                    HandleCSVFile(drt, IniFile, args);
                }
                else
                {
                    // A missing or unknown verdict ends the run with exit code 0 and touches no
                    // files.
                    Environment.Exit(0);
                }
                return;
            }
            Environment.Exit(0);
        }

        #region Check Time Method
        /// <summary>
        /// Fills the caller's struct through ref. A part below 10 gets a leading "0", so month 3
        /// becomes "03" and minute 45 stays "45"; the year is used as is. Always returns 0.
        /// </summary>
        public static int HandleDateAndTime(DateTime dt, ref DateAndTimeStruct strDt)
        {
            strDt.strYear = dt.Year.ToString();
            if (dt.Month < 10)
            {
                strDt.strMonth = "0" + dt.Month;
            }
            else
            {
                strDt.strMonth = dt.Month.ToString();
            }
            if (dt.Day < 10)
            {
                strDt.strDay = "0" + dt.Day;
            }
            else
            {
                strDt.strDay = dt.Day.ToString();
            }
            if (dt.Hour < 10)
            {
                strDt.strHour = "0" + dt.Hour;
            }
            else
            {
                strDt.strHour = dt.Hour.ToString();
            }
            if (dt.Minute < 10)
            {
                strDt.strMinute = "0" + dt.Minute;
            }
            else
            {
                strDt.strMinute = dt.Minute.ToString();
            }
            if (dt.Second < 10)
            {
                strDt.strSecond = "0" + dt.Second;
            }
            else
            {
                strDt.strSecond = dt.Second.ToString();
            }
            return 0;
        }
        #endregion

        #region Deal with TXT
        public static int HandleTXTFile(DateAndTimeStruct dt, ReadINI IniFile, String[] args)
        {
            DirectoryInfo Folder = new DirectoryInfo(Directory.GetCurrentDirectory());
            // Only the working directory is searched, not its subfolders.
            FileInfo[] TxtFile = Folder.GetFiles("*.txt");
            foreach (FileInfo tmp in TxtFile)
            {
                // The comparison is exact, so other .txt files in the folder are left alone.
                if (tmp.Name == @"ptool_testlog.txt")
                {
                    // The two copies are taken while the log still holds its content.
                    // DeleteTXTFile then leaves an empty file of the same name, so the last step
                    // writes the verdict into a file with no old text in it.
                    HandleAnotherLogFileProcess(tmp, dt, IniFile, "LOG", args);
                    HandleMainStoreFileProcess(tmp, dt, IniFile, "LOG", args);
                    DeleteTXTFile(tmp);
                    HandleSimpleContentLogFileProcess(tmp, dt, IniFile, "LOG", args);
                }

            }
            return 0;
        }

        /// <summary>
        /// Builds the destination folder for one file and hands the file over. The base is the
        /// configured root when UseCustomizedPath is "T", else the working directory. Date,
        /// PASS/FAIL, Log/CSV and barcode segments are then added as enabled. Example: base R with
        /// date, PASS/FAIL and Log/CSV folders on gives R\&lt;yyyy-MM-dd&gt;\PASS\Log for a log and
        /// R\&lt;yyyy-MM-dd&gt;\PASS\CSV for a CSV.
        /// </summary>
        public static int HandleMainStoreFileProcess(FileInfo fi, DateAndTimeStruct dt, ReadINI IniFile, String p_Type, String[] args)
        {

            String tmpPath = "";
            String tmpBarcodePath = "";

            if (IniFile.getUseCustomizedPath() == "T")
            {
                // getLogCSVFilePath replaces a missing root with the working directory, so this
                // base always names an existing folder.
                tmpPath = IniFile.getLogCSVFilePath().ToString();
            }
            else
            {
                tmpPath = Directory.GetCurrentDirectory().ToString();
            }

            tmpPath = AddDatePath(dt, IniFile, tmpPath);
            tmpPath = AddPassFailPath(IniFile, tmpPath, args);
            tmpPath = AddLogCSVPath(IniFile, p_Type, tmpPath, args);
            // AddBarcodePath adds nothing when Log/CSV subfolders are on, so one path never holds
            // both a Log/CSV folder and a barcode folder.
            tmpBarcodePath = AddBarcodePath(IniFile, p_Type, tmpPath, args);

            ModifyFileAndMoveFileToRightPosition(fi, IniFile, dt, p_Type, tmpBarcodePath, args);

            return 0;
        }

        /// <summary>
        /// Copies the log to the extra folder only when that option is "T", the folder exists and a
        /// barcode argument was given. The name is barcode_timestamp_title.txt: barcode B1 at
        /// 14:05:09 with verdict PASS and the default title gives
        /// B1_&lt;yyyyMMdd&gt;140509_PASS.txt.
        /// </summary>
        public static int HandleAnotherLogFileProcess(FileInfo fi, DateAndTimeStruct dt, ReadINI IniFile, String p_Type, String[] args)
        {
            String tmpPath = "";
            if (IniFile.getUseAnotherLogFilePath() == "T" && Directory.Exists(IniFile.getAnotherLogFilePath()))
            {
                tmpPath = IniFile.getAnotherLogFilePath();
                String fileName = "";

                if (args.Length >= 3)
                {
                    // The title getters turn an empty title into PASS or FAIL, and Main only lets
                    // those two verdicts through, so one of these branches always sets the name.
                    if ((args[1] == "PASS") && (IniFile.getPassTitle() != ""))
                    {
                        fileName = args[2] + "_" + dt.strYear + dt.strMonth + dt.strDay + dt.strHour + dt.strMinute + dt.strSecond + "_" + IniFile.getPassTitle() + ".txt";
                    }
                    else if ((args[1] == "FAIL") && (IniFile.getFailTitle() != ""))
                    {
                        fileName = args[2] + "_" + dt.strYear + dt.strMonth + dt.strDay + dt.strHour + dt.strMinute + dt.strSecond + "_" + IniFile.getFailTitle() + ".txt";
                    }
                    // The true argument overwrites a file of the same name already in the extra
                    // folder.
                    fi.CopyTo(tmpPath + @"\" + fileName, true);
                }
            }
            return 0;
        }

        /// <summary>
        /// When enabled, leaves a file whose whole content is the verdict text from args[1]. It
        /// goes in the configured folder, or in the working directory when that folder is missing.
        /// The target name is SimpleContentLogFileName, whose getter falls back to
        /// ptool_testlog.txt.
        /// </summary>
        public static int HandleSimpleContentLogFileProcess(FileInfo fi, DateAndTimeStruct dt, ReadINI IniFile, String p_Type, String[] args)
        {
            if (IniFile.getUseSimpleContentLogFile() == "T")
            {
                String tmpPath = "";
                // The getter returns "" for a missing folder, and Directory.Exists("") is false,
                // so that case takes the working-directory branch.
                if (Directory.Exists(IniFile.getSimpleContentLogFilePath()))
                {
                    tmpPath = IniFile.getSimpleContentLogFilePath();
                    String fileName;
                    // The source's full path is built the same way as the target path, so the two
                    // can be compared as plain text.
                    String currentFile = fi.Directory + @"\" + fi.Name;

                    if (IniFile.getSimpleContentLogFileName() != "")
                    {
                        fileName = tmpPath + @"\" + IniFile.getSimpleContentLogFileName();
                    }
                    else
                    {
                        fileName = tmpPath + @"\ptool_testlog.txt";
                    }

                    // When the target is a different file, the source is copied there.
                    // StreamWriter then opens the target with create mode, which replaces whatever
                    // it held with just the verdict.
                    if ( fileName != currentFile )
                    {
                        fi.CopyTo(fileName, true);
                        FileStream Mfs = new FileStream(fileName, FileMode.Open, FileAccess.Write);
                        Mfs.Flush();
                        Mfs.Close();

                        using (StreamWriter sw = new StreamWriter(fileName))
                        {
                            sw.Write(args[1]);
                            sw.Close();
                        }
                    }
                    else
                    {
                        // When the target is the source itself, it is written in place. OpenWrite
                        // does not truncate, so this gives a verdict-only file only because
                        // DeleteTXTFile emptied the file just before.
                        using (StreamWriter sw = new StreamWriter(fi.OpenWrite()))
                        {
                            sw.Flush();
                            sw.Write(args[1]);
                            sw.Close();
                        }
                    }
                }
                else
                {
                    // Same steps as the branch above, with the working directory as the folder.
                    tmpPath = Directory.GetCurrentDirectory();
                    String fileName;
                    String currentFile = fi.Directory + @"\" + fi.Name;

                    if (IniFile.getSimpleContentLogFileName() != "")
                    {
                        fileName = tmpPath + @"\" + IniFile.getSimpleContentLogFileName();
                    }
                    else
                    {
                        fileName = tmpPath + @"\ptool_testlog.txt";
                    }

                    if ( fileName != currentFile )
                    {
                        fi.CopyTo(fileName, true);
                        FileStream Mfs = new FileStream(fileName, FileMode.Open, FileAccess.Write);
                        Mfs.Flush();
                        Mfs.Close();

                        using (StreamWriter sw = new StreamWriter(fileName))
                        {
                            sw.Write(args[1]);
                            sw.Close();
                        }
                    }
                    else
                    {
                        using (StreamWriter sw = new StreamWriter(fi.OpenWrite()))
                        {
                            sw.Flush();
                            sw.Write(args[1]);
                            sw.Close();
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Deletes the file and creates an empty one with the same name. The new FileInfo uses the
        /// bare name, so it resolves against the working directory, which is where HandleTXTFile
        /// found the file. The stream is closed at once, so later writers can open the file. Always
        /// returns 0.
        /// </summary>
        public static int DeleteTXTFile(FileInfo fi)
        {
            String strFI_Name = fi.Name;
            fi.Delete();
            FileInfo tmpFi = new FileInfo(strFI_Name);
            FileStream fs = tmpFi.Create();
            fs.Close();
            return 0;
        }
        #endregion

        #region Deal with CSV
        /// <summary>
        /// Every .csv file in the working directory is copied to the result folder and then
        /// deleted; when that folder is the working directory itself, the file stays.
        /// </summary>
        public static int HandleCSVFile(DateAndTimeStruct dt, ReadINI IniFile, String[] args)
        {
            DirectoryInfo Folder = new DirectoryInfo(Directory.GetCurrentDirectory());
            FileInfo[] CsvFile = Folder.GetFiles("*.csv");
            foreach (FileInfo tmp in CsvFile)
            {
                // Each CSV goes through the same path building as the log. The type "CSV" selects
                // the CSV subfolder and the move-instead-of-rename branch.
                HandleMainStoreFileProcess(tmp, dt, IniFile, "CSV", args);
            }
            return 0;
        }

        public static int DeleteCSVFile(FileInfo fi)
        {
            fi.Delete();
            return 0;
        }
        #endregion

        #region Other Methods
        /// <summary>
        /// Adds a yyyy-MM-dd folder when CreateDateFolder is "T", e.g. R becomes
        /// R\&lt;year&gt;-03-05 for the fifth day of month 3. The result matches the folder
        /// CreateCustomizedPathFolder or CreateLocalPathFolder made.
        /// </summary>
        public static String AddDatePath(DateAndTimeStruct dt, ReadINI iniFile, String p_Path)
        {
            String tmpPath = p_Path;
            if (iniFile.getCreateDateFolder() == "T")
            {
                tmpPath = tmpPath + @"\" + dt.strYear + "-" + dt.strMonth + "-" + dt.strDay;
            }
            return tmpPath;
        }

        /// <summary>
        /// Adds PASS or FAIL by the verdict when CreatePassFailFolder is "T". Main has already
        /// ensured that args[1] exists and holds one of these two values.
        /// </summary>
        public static String AddPassFailPath(ReadINI iniFile, String p_Path, String[] args)
        {
            String tmpPath = p_Path;
            if (iniFile.getCreatePassFailFolder() == "T")
            {
                if ((args.Length > 0) && (args[1] == "PASS"))
                {
                    tmpPath = tmpPath + @"\PASS";
                }
                else if ((args.Length > 0) && (args[1] == "FAIL"))
                {
                    tmpPath = tmpPath + @"\FAIL";
                }
            }
            return tmpPath;
        }

        /// <summary>
        /// Acts only when both PASS/FAIL and Log/CSV folders are enabled. p_Type is upper-cased
        /// first, so "log" and "LOG" both lead to \Log.
        /// </summary>
        public static String AddLogCSVPath(ReadINI iniFile, String p_Type, String p_Path, String[] args)
        {
            String tmpPath = p_Path;
            if ((iniFile.getCreatePassFailFolder() == "T") && (iniFile.getCreateLogCSVFolderInPassFailFolder() == "T"))
            {
                if (p_Type.ToUpper() == "LOG")
                {
                    tmpPath = tmpPath + @"\Log";
                }
                else if (p_Type.ToUpper() == "CSV")
                {
                    tmpPath = tmpPath + @"\CSV";
                }
            }
            return tmpPath;
        }

        /// <summary>
        /// Adds the barcode as a folder only when PASS/FAIL folders are on, Log/CSV folders are
        /// exactly "F" and a third argument exists. An empty Log/CSV setting therefore blocks the
        /// barcode folder too.
        /// </summary>
        public static String AddBarcodePath(ReadINI iniFile, String p_Type, String p_Path, String[] args)
        {
            String tmpPath = p_Path;
            if (
                 (iniFile.getCreatePassFailFolder() == "T") &&
                 (iniFile.getCreateLogCSVFolderInPassFailFolder() == "F") &&
                 (iniFile.getCreateBarcodeFolderInPassFailFolder() == "T") &&
                 (args.Length >= 3)
               )
            {
                tmpPath = tmpPath + @"\" + args[2];
            }
            return tmpPath;
        }

        /// <summary>
        /// Copies a log into p_Path under a new name, or moves a CSV there under its own name. For
        /// logs, AddPassFailHeader "T" puts the verdict first, "F" with AddPassFailAfterBarcode "T"
        /// puts the barcode then the verdict, and plain "F" leaves the verdict out. Any other
        /// header value copies nothing. Every log name ends in _yyyyMMdd_HHmmss.txt.
        /// </summary>
        public static void ModifyFileAndMoveFileToRightPosition(FileInfo fi, ReadINI iniFile, DateAndTimeStruct dt, String p_Type, String p_Path, String[] args)
        {
            if (p_Type == "LOG")
            {
                if (iniFile.getAddPassFailHeader() == "T")
                {
                    if ((args[1] == "PASS") || (args[1] == "FAIL"))
                    {
                        String strfi_Name = fi.Name;
                        // Strips the last extension, so ptool_testlog.txt gives ptool_testlog.
                        // Files here were matched by *.txt, so they contain a dot.
                        String strfi_Name_Without_FileType = strfi_Name.Substring(0, strfi_Name.LastIndexOf("."));
                        String newName;

                        if (args.Length >= 3)
                        {
                            // Example: verdict PASS, barcode B1 at 14:05:09 gives
                            // PASS_B1_ptool_testlog_<yyyyMMdd>_140509.txt.
                            newName = args[1] + @"_" + args[2] + @"_" + strfi_Name_Without_FileType + @"_" + dt.strYear + dt.strMonth + dt.strDay + @"_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                        }
                        else
                        {
                            newName = args[1] + @"_" + strfi_Name_Without_FileType + @"_" + dt.strYear + dt.strMonth + dt.strDay + @"_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                        }

                        if (args[1] == "PASS")
                        {
                            fi.CopyTo(p_Path + @"\" + newName, true);
                        }
                        else if (args[1] == "FAIL")
                        {
                            fi.CopyTo(p_Path + @"\" + newName, true);
                        }
                    }
                }
                else if ((iniFile.getAddPassFailHeader() == "F") && (iniFile.getAddPassFailAfterBarcode() == "T"))
                {
                    if ((args[1] == "PASS") || (args[1] == "FAIL"))
                    {
                        String strfi_Name = fi.Name;
                        String strfi_Name_Without_FileType = strfi_Name.Substring(0, strfi_Name.LastIndexOf("."));
                        String newName;

                        if (args.Length >= 3)
                        {
                            // Barcode comes before the verdict here, e.g.
                            // B1_PASS_ptool_testlog_<yyyyMMdd>_140509.txt. Without a barcode the
                            // name matches the verdict-first form.
                            newName = args[2] + @"_" + args[1] + @"_" + strfi_Name_Without_FileType + @"_" + dt.strYear + dt.strMonth + dt.strDay + @"_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                        }
                        else
                        {
                            newName = args[1] + @"_" + strfi_Name_Without_FileType + @"_" + dt.strYear + dt.strMonth + dt.strDay + @"_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                        }

                        if (args[1] == "PASS")
                        {
                            fi.CopyTo(p_Path + @"\" + newName, true);
                        }
                        else if (args[1] == "FAIL")
                        {
                            fi.CopyTo(p_Path + @"\" + newName, true);
                        }
                    }
                }
                else if (iniFile.getAddPassFailHeader() == "F")
                {
                    String strfi_Name = fi.Name;
                    String strfi_Name_Without_FileType = strfi_Name.Substring(0, strfi_Name.LastIndexOf("."));
                    String newName;

                    if (args.Length >= 3)
                    {
                        // No verdict in the name: B1_ptool_testlog_<yyyyMMdd>_140509.txt, or just
                        // ptool_testlog_<yyyyMMdd>_140509.txt without a barcode.
                        newName = args[2] + @"_" + strfi_Name_Without_FileType + @"_" + dt.strYear + dt.strMonth + dt.strDay + @"_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                    }
                    else
                    {
                        newName = strfi_Name_Without_FileType + @"_" + dt.strYear + dt.strMonth + dt.strDay + @"_" + dt.strHour + dt.strMinute + dt.strSecond + ".txt";
                    }

                    fi.CopyTo(p_Path + @"\" + newName, true);
                }
            }
            else if (p_Type == "CSV")
            {
                // The built path is compared as text with the working directory. It equals it when
                // no subfolder option added a segment and the root is the working directory.
                if (String.Compare(p_Path, Directory.GetCurrentDirectory()) != 0)
                {
                    String strfi_Name = fi.Name;
                    String strfi_Name_Without_FileType = strfi_Name.Substring(0, strfi_Name.LastIndexOf("."));

                    // Copy, then delete, acts as a move. The true argument replaces an older CSV
                    // of the same name in the target.
                    fi.CopyTo(p_Path + @"\" + fi.Name, true);
                    DeleteCSVFile(fi);
                }
            }
        }

        /// <summary>
        /// Picks the root with the same UseCustomizedPath test as HandleMainStoreFileProcess, so
        /// the folders made here are the ones the later copies land in.
        /// </summary>
        public static int CreateNeededFolder(DateAndTimeStruct dt, ReadINI iniFile, string[] args)
        {
            if (iniFile.getUseCustomizedPath() == "T")
            {
                CreateCustomizedPathFolder(dt, iniFile, args);
            }
            else
            {
                CreateLocalPathFolder(dt, iniFile, args);
            }
            return 0;
        }

        /// <summary>
        /// Creates the date folder under the configured root when enabled, then the PASS/FAIL
        /// subtree under whichever folder applies. getLogCSVFilePath turns a missing root into the
        /// working directory.
        /// </summary>
        public static int CreateCustomizedPathFolder(DateAndTimeStruct dt, ReadINI iniFile, String[] args)
        {
            String tmpPath = "";
            if (iniFile.getCreateDateFolder() == "T")
            {
                tmpPath = iniFile.getLogCSVFilePath();
                tmpPath = tmpPath + @"\" + dt.strYear + "-" + dt.strMonth + "-" + dt.strDay;
                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                }
                CreatePassFailLogCsvFolder(iniFile, tmpPath, args);

            }
            else
            {
                tmpPath = iniFile.getLogCSVFilePath();
                CreatePassFailLogCsvFolder(iniFile, tmpPath, args);
            }
            return 0;
        }

        /// <summary>
        /// Same steps as CreateCustomizedPathFolder, rooted in the working directory.
        /// </summary>
        public static int CreateLocalPathFolder(DateAndTimeStruct dt, ReadINI iniFile, String[] args)
        {
            String tmpPath = "";
            if (iniFile.getCreateDateFolder() == "T")
            {
                tmpPath = Directory.GetCurrentDirectory();
                tmpPath = tmpPath + @"\" + dt.strYear + "-" + dt.strMonth + "-" + dt.strDay;
                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);
                }
                CreatePassFailLogCsvFolder(iniFile, tmpPath, args);
            }
            else
            {
                tmpPath = Directory.GetCurrentDirectory();
                CreatePassFailLogCsvFolder(iniFile, tmpPath, args);
            }
            return 0;
        }

        /// <summary>
        /// Creates PASS and FAIL. It then makes either Log and CSV under both of them, or a barcode
        /// folder under only the one that matches the verdict. These setting combinations are the
        /// same ones AddLogCSVPath and AddBarcodePath test, so every path they build exists.
        /// </summary>
        public static Int32 CreatePassFailLogCsvFolder(ReadINI iniFile, String tmpPath, String[] args)
        {
            String PassFolder = tmpPath + @"\PASS";
            String FailFolder = tmpPath + @"\FAIL";
            String PassLogFolder = PassFolder + @"\Log";
            String FailLogFolder = FailFolder + @"\Log";
            String PassCSVFolder = PassFolder + @"\CSV";
            String FailCSVFolder = FailFolder + @"\CSV";
            String PassBarcodeFolder = "";
            String FailBarcodeFolder = "";

            // Without a barcode, or for the other verdict, the barcode path is just the PASS or
            // FAIL folder itself.
            if ((args.Length >= 3) && (args[1] == "PASS"))
            {
                PassBarcodeFolder = PassFolder + @"\" + args[2];
            }
            else
            {
                PassBarcodeFolder = PassFolder;
            }

            if ((args.Length >= 3) && (args[1] == "FAIL"))
            {
                FailBarcodeFolder = FailFolder + @"\" + args[2];
            }
            else
            {
                FailBarcodeFolder = FailFolder;
            }

            // CreateDirectory also makes missing parents, so these folders appear even when the
            // date folder step was skipped.
            if (iniFile.getCreatePassFailFolder() == "T")
            {
                if (!Directory.Exists(PassFolder))
                {
                    Directory.CreateDirectory(PassFolder);
                }
                if (!Directory.Exists(FailFolder))
                {
                    Directory.CreateDirectory(FailFolder);
                }
            }

            if ((iniFile.getCreatePassFailFolder() == "T") && (iniFile.getCreateLogCSVFolderInPassFailFolder() == "T"))
            {
                if (!Directory.Exists(PassLogFolder))
                {
                    Directory.CreateDirectory(PassLogFolder);
                }
                if (!Directory.Exists(FailLogFolder))
                {
                    Directory.CreateDirectory(FailLogFolder);
                }
                if (!Directory.Exists(PassCSVFolder))
                {
                    Directory.CreateDirectory(PassCSVFolder);
                }
                if (!Directory.Exists(FailCSVFolder))
                {
                    Directory.CreateDirectory(FailCSVFolder);
                }
            }

            if (
                 (iniFile.getCreatePassFailFolder() == "T") &&
                 (iniFile.getCreateLogCSVFolderInPassFailFolder() == "F") &&
                 (iniFile.getCreateBarcodeFolderInPassFailFolder() == "T")
               )
            {
                // Only the folder for the given verdict gets a barcode subfolder; the other
                // verdict folder stays as it is.
                if ((args.Length >= 3) && (args[1] == "PASS"))
                {
                    if (!Directory.Exists(PassBarcodeFolder))
                    {
                        Directory.CreateDirectory(PassBarcodeFolder);
                    }
                }
                if ((args.Length >= 3) && (args[1] == "FAIL"))
                {
                    if (!Directory.Exists(FailBarcodeFolder))
                    {
                        Directory.CreateDirectory(FailBarcodeFolder);
                    }
                }
            }
            return 0;
        }
        #endregion
    }
}
