using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The C runtime and Win32 helpers the rest of the program calls through Module1, each doing
/// what its namesake does.
/// </summary>
internal partial class Module1
{
	internal static float p_CpuSpeed = 1f;
	internal static bool g_ProcessGoing;
	internal static bool p_RunBatchFile;
	internal static bool p_RunBatch_NoStop;
	internal static bool btk;
	internal static bool btq;

	/// <summary>
	/// Counts from the first use of Module1's statics, which clock() reports.
	/// </summary>
	private static readonly Stopwatch s_ProcessClock = Stopwatch.StartNew();

	[DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
	internal static extern int MyGetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

	[DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode, SetLastError = true)]
	internal static extern bool MyWritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

	internal static void ConsoleShow(string msg)
	{
		Trace.WriteLine(msg);
	}

	internal static void Sleep(uint ms)
	{
		// Values above int.MaxValue turn negative. uint.MaxValue becomes -1, which Thread.Sleep
		// takes as infinite.
		Thread.Sleep((int)ms);
	}

	internal static unsafe uint strlen(sbyte* s)
	{
		uint n = 0;
		// The string must be NUL-terminated, and the terminator is not counted.
		while (s[n] != 0)
		{
			n++;
		}
		return n;
	}

	internal static int isdigit(int c)
	{
		return (c >= '0' && c <= '9') ? 1 : 0;
	}

	internal static unsafe void* malloc(uint size)
	{
		// The memory comes from AllocHGlobal, so it must be released with free or delete.
		return Marshal.AllocHGlobal((int)size).ToPointer();
	}

	internal static unsafe void free(void* p)
	{
		// As in C, freeing null does nothing.
		if (p != null)
		{
			Marshal.FreeHGlobal((IntPtr)p);
		}
	}

	internal static unsafe void* @new(uint size)
	{
		return malloc(size);
	}

	internal static unsafe void delete(void* p)
	{
		free(p);
	}

	internal static unsafe void* memset(void* dst, int val, uint size)
	{
		byte* d = (byte*)dst;
		for (uint i = 0; i < size; i++)
		{
			// Only the low byte of val is stored.
			d[i] = (byte)val;
		}
		return dst;
	}

	internal static unsafe void* memcpy(void* dst, void* src, uint size)
	{
		Buffer.MemoryCopy(src, dst, size, size);
		return dst;
	}

	internal static double pow(double x, double y)
	{
		return Math.Pow(x, y);
	}

	internal static double sqrt(double x)
	{
		return Math.Sqrt(x);
	}

	internal static int abs(int x)
	{
		return Math.Abs(x);
	}

	/// <summary>time(NULL): seconds since 1970-01-01 UTC.</summary>
	internal static long time(int t)
	{
		return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	/// <summary>Milliseconds since the program started (CLOCKS_PER_SEC = 1000).</summary>
	internal static int clock()
	{
		return (int)s_ProcessClock.ElapsedMilliseconds;
	}

	internal static uint GetTickCount()
	{
		// Environment.TickCount is negative after about 24.9 days of uptime. As uint it continues
		// upwards and wraps about every 49.7 days.
		return (uint)Environment.TickCount;
	}

	internal static uint GetLastError()
	{
		// This only holds errors from imports declared with SetLastError = true, such as the two
		// above.
		return (uint)Marshal.GetLastWin32Error();
	}

	internal static int GetSystemMetrics(int nIndex)
	{
		if (nIndex == (int)testprogram.SM.SM_CXSCREEN)
		{
			return Screen.PrimaryScreen.Bounds.Width;
		}
		if (nIndex == (int)testprogram.SM.SM_CYSCREEN)
		{
			return Screen.PrimaryScreen.Bounds.Height;
		}
		// Any other index returns 0.
		return 0;
	}

	/// <summary>
	/// The time stamp of a log line: "yyyy/MM/dd HH:mm:ss" with the date, "HH:mm:ss" without;
	/// format 1 is to the second, any other adds milliseconds.
	/// </summary>
	internal static string GetTimeNow(bool withDate, int format)
	{
		// The time is local. HH is the 24-hour clock, and '/' is replaced by the current culture's
		// date separator.
		string pattern = (withDate ? "yyyy/MM/dd " : "") + (format == 1 ? "HH:mm:ss" : "HH:mm:ss.fff");
		return DateTime.Now.ToString(pattern);
	}

	/// <summary>Serves only MainForm.MarshalString, which nothing calls.</summary>
	internal static unsafe void assign(std.basic_string* os, sbyte* s)
	{
	}
}

namespace std
{
	public struct basic_string
	{
	}
}

namespace testprogram
{
	public enum SM
	{
		SM_CXSCREEN = 0,
		SM_CYSCREEN = 1
	}
}
