/*
 * Runs the real FileDispatcher.exe under mono against a fresh temp folder that holds a test log
 * and a CSV, then checks where files end up. WriteIni writes the [Path], [Parameter] and
 * [FileName] sections before a run. Run waits for the process and requires exit code 0. Files
 * lists what is left, relative to the folder and sorted. The arguments are a tag, a result and an
 * optional barcode; the last test shows that an unknown result or tag leaves everything in place.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class FileDispatcherTests : IDisposable
{
    /// <summary>
    /// Each test instance gets a unique folder, so runs never see each other's files.
    /// </summary>
    private readonly string m_Dir = Path.Combine(Path.GetTempPath(), "fd_" + Guid.NewGuid().ToString("N"));

    public FileDispatcherTests()
    {
        Directory.CreateDirectory(m_Dir);
        // Every test starts from this one log line and a three-value CSV.
        File.WriteAllText(Path.Combine(m_Dir, "ptool_testlog.txt"), ">>OpenShort, Open, PASS, 0000");
        File.WriteAllText(Path.Combine(m_Dir, "raw1.csv"), "1,2,3");
    }

    public void Dispose()
    {
        Directory.Delete(m_Dir, true);
    }

    /// <summary>Runs the real FileDispatcher.exe in the log folder, as the test program does.</summary>
    private void Run(params string[] args)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FileDispatcher.exe");
        // Arguments are joined with plain spaces and no quotes, so each one must be a single word.
        var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
        {
            WorkingDirectory = m_Dir,
            UseShellExecute = false,
        };
        // MONO_IOMAP=all lets mono resolve the Windows-style paths and letter-case differences the
        // program may use.
        start.EnvironmentVariables["MONO_IOMAP"] = "all";
        using (Process p = Process.Start(start))
        {
            p.WaitForExit();
            // A nonzero exit fails the test before any file is checked.
            Assert.Equal(0, p.ExitCode);
        }
    }

    private void WriteIni(string parameters, string paths = "", string names = "")
    {
        // Callers supply their own CRLF line ends; the sections always come in this order and are
        // empty when no text is given.
        File.WriteAllText(Path.Combine(m_Dir, "FileDispatcher.ini"),
            "[Path]\r\n" + paths + "[Parameter]\r\n" + parameters + "[FileName]\r\n" + names);
    }

    private string[] Files(string sub = "")
    {
        // Strips the folder and its separator, so entries read like PASS/SN77/raw1.csv.
        return Directory.GetFiles(Path.Combine(m_Dir, sub), "*", SearchOption.AllDirectories)
            .Select(f => f.Substring(m_Dir.Length + 1)).OrderBy(f => f).ToArray();
    }

    [Fact]
    public void WithoutIniTheLogIsCopiedByBarcodeAndEmptiedAndTheCsvStays()
    {
        Run("JalriTec", "PASS", "AB12");

        string[] files = Files();
        // Three files remain: the emptied log, the untouched CSV and the copy prefixed with the
        // barcode and stamped with an 8-digit date and a 6-digit time.
        Assert.Equal(3, files.Length);
        string copy = Assert.Single(files, f => f.StartsWith("AB12_ptool_testlog_"));
        Assert.Matches(@"^AB12_ptool_testlog_\d{8}_\d{6}\.txt$", copy);
        Assert.Equal(">>OpenShort, Open, PASS, 0000", File.ReadAllText(Path.Combine(m_Dir, copy)));
        Assert.Equal("", File.ReadAllText(Path.Combine(m_Dir, "ptool_testlog.txt")));
        Assert.Equal("1,2,3", File.ReadAllText(Path.Combine(m_Dir, "raw1.csv")));
    }

    [Fact]
    public void IniFoldersFileTheLogAndMoveTheCsvUnderDateResultAndType()
    {
        WriteIni("UseCustomizedPath=F\r\nCreateDateFolder=T\r\nCreatePassFailFolder=T\r\n" +
                 "CreateLogCSVFolderInPassFailFolder=T\r\nAddPassFailHeader=T\r\n");
        // No barcode is given, so the copy's name starts with the FAIL header.
        Run("JalriTec", "FAIL");

        string date = DateTime.Now.ToString("yyyy-MM-dd");
        // PASS/CSV exists even after a FAIL run, so both result folders are created.
        Assert.True(Directory.Exists(Path.Combine(m_Dir, date, "PASS", "CSV")));
        Assert.Matches(@"^FAIL_ptool_testlog_\d{8}_\d{6}\.txt$",
            Path.GetFileName(Assert.Single(Directory.GetFiles(Path.Combine(m_Dir, date, "FAIL", "Log")))));
        // The CSV is moved into FAIL/CSV rather than copied, as the next assert checks.
        Assert.Equal("1,2,3", File.ReadAllText(Path.Combine(m_Dir, date, "FAIL", "CSV", "raw1.csv")));
        Assert.False(File.Exists(Path.Combine(m_Dir, "raw1.csv")));
    }

    [Fact]
    public void BarcodeFolderTakesTheLogAfterTheBarcodeAndTheCsv()
    {
        WriteIni("CreatePassFailFolder=T\r\nCreateLogCSVFolderInPassFailFolder=F\r\n" +
                 "CreateBarcodeFolderInPassFailFolder=T\r\nAddPassFailHeader=F\r\nAddPassFailAfterBarcode=T\r\n");
        // With barcode folders inside the result folder and the result placed after the barcode,
        // both files go to PASS/SN77.
        Run("JalriTec", "PASS", "SN77");

        string[] files = Files(Path.Combine("PASS", "SN77"));
        Assert.Equal(2, files.Length);
        Assert.Contains(Path.Combine("PASS", "SN77", "raw1.csv"), files);
        Assert.Matches(@"SN77_PASS_ptool_testlog_\d{8}_\d{6}\.txt$", files.First(f => f.EndsWith(".txt")));
        Assert.False(Directory.Exists(Path.Combine(m_Dir, "FAIL", "SN77")));
    }

    [Fact]
    public void OtherLogCopyAndSimpleContentFile()
    {
        string other = Path.Combine(m_Dir, "other");
        string simple = Path.Combine(m_Dir, "simple");
        Directory.CreateDirectory(other);
        Directory.CreateDirectory(simple);
        // The ini sends the extra log copy to other/ and the one-word result to simple/result.txt.
        WriteIni("UseAnotherLogFilePath=T\r\nUseSimpleContentLogFile=T\r\nAddPassFailHeader=F\r\n",
                 "AnotherLogFilePath=" + other + "\r\nSimpleContentLogFilePath=" + simple + "\r\n",
                 "FailTitle=NG\r\nSimpleContentLogFileName=result.txt\r\n");
        Run("JalriTec", "FAIL", "AB12");

        string copy = Assert.Single(Directory.GetFiles(other));
        // The copy's name joins the barcode, a 14-digit timestamp and the FailTitle NG.
        Assert.Matches(@"AB12_\d{14}_NG\.txt$", copy);
        Assert.Equal(">>OpenShort, Open, PASS, 0000", File.ReadAllText(copy));
        Assert.Equal("FAIL", File.ReadAllText(Path.Combine(simple, "result.txt")));
    }

    [Fact]
    public void OtherArgumentsDoNothing()
    {
        // Neither an unknown result nor an unknown first argument moves, copies or empties
        // anything.
        Run("JalriTec", "MAYBE");
        Run("Other", "PASS");

        Assert.Equal(new[] { "ptool_testlog.txt", "raw1.csv" }, Files());
        Assert.NotEqual("", File.ReadAllText(Path.Combine(m_Dir, "ptool_testlog.txt")));
    }
}
