/*
 * Keeps an ordered list of test items for one test program and lets a UI build, reorder and run
 * it, log each item's result, save the program as XML and write a golden-limit file. The add
 * methods give each item the shared device (and, for some types, the window handle), hook its
 * start/stop events into handlers that re-raise them from this object, and then renumber every
 * item's Position, which lookups by position depend on. StartLot creates the datalog that
 * TestItemReport, StopLot and getDatalogName use, so it has to run before them. Execute runs
 * WorkerThread on a separate thread and keeps the calling UI thread pumping messages until that
 * thread ends. SaveGoldenFile uses its own temporary noise and open/short items, not the list.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using testprogram.datalog;
using testprogram.testitem;
using pelrevan;
using BriteFen;


namespace testprogram
{
	public partial class TestProgram : IDisposable
	{
		#region Variable
		/// <summary>
		/// Each of these events is raised by one of the Catch* handlers, with this TestProgram as
		/// sender and EventArgs.Empty, so subscribers never see the item that raised the original
		/// event.
		/// </summary>
		public event EventHandler EventTPMonitorReset;
		public event EventHandler EventChangeRichTextBoxColor;
		public event EventHandler EventClickConDisconButton;
		public event EventHandler EventStartRun;
		public event EventHandler EventStopRun;
		public IntPtr m_MainFormHandle;

		/// <summary>
		/// Set to PS_StateInit by the constructor and Reset, to PS_StatePause by Pause, to
		/// PS_StateFail by Execute's thread check, and to Run, Pass or Fail by SaveGoldenFile.
		/// </summary>
		private tPState m_ProgramState;
		private string m_ProgramName;
		private string m_ProgramPath;
		/// <summary>
		/// Null until StartLot creates it. StopLot and getDatalogName dereference it without a
		/// check, so StartLot must come first; TestItemReport checks it for null.
		/// </summary>
		private Datalog m_Datalog;
		private Datalog m_Goldenlog;
		/// <summary>
		/// Accumulated result text: TestItemReport and SaveGoldenFile append to it, and Reset and
		/// SaveGoldenFile clear it.
		/// </summary>
		private string m_Console;
		/// <summary>
		/// Run order of the items. Each item's Position is meant to equal its index here, which
		/// getTestItem and removeTestItem(int) search by.
		/// </summary>
		private LinkedList<TestItem> m_TestList;
		private ProgressBar m_progressBar;
		private RichTextBox m_richTextBox;
		private Panel m_panelBar;
		private Form m_formBar;
		private BriteFen.BarCodeRead barcode;
		private uint m_ScreenW;
		private uint m_ScreenH;
		/// <summary>
		/// These counters are ushort, so in the default unchecked context a count wraps to 0 after
		/// 65535 increments. StartLot zeroes all three and TestItemReport increments Passed or
		/// Failed.
		/// </summary>
		private ushort m_Tested;
		private ushort m_Passed;
		private ushort m_Failed;
		/// <summary>
		/// Copied into PanelShift and DrawBar items when they are inserted and into TouchPanel
		/// items built by addUtoolItem. Items added before it is set keep the old value.
		/// </summary>
		private IntPtr m_WindowHandle;
		public SelsatiaDevice m_SelsatiaDevice;
		public bool m_UpdateStatus;
		public UInt16[] globalWindowImg = null;
		public UInt16[] globalAllImg = null;
		public double m_DefinedPID;
		public double m_DefinedVID;
		public double m_DefinedBootTime;
		public bool m_IsUtoolMode;
		public unsafe int* m_GlobalReferenceBeSet;
		/// <summary>
		/// This and the other static fields are shared by all TestProgram instances, not held per
		/// program.
		/// </summary>
		public static bool m_SaveTestRawdata;
		public string m_BarCode;
		public bool m_BarCodeScanned;
		public string m_GlobalSaveRawDataFileName;
		public static bool m_DoPreTest;
		public static int m_DefaultLocalMinThreshold;
		public static bool m_UseFileDispatcher;
		public static bool m_UseVersionMask;
		public static bool m_CleanLogBeforeTest;
		public static bool m_SaveIDInLog;
		public static bool m_UseZalnozaCt;
		public string m_ZalnozaCtName;
		public string m_WifFileName;

		public static bool m_ForceUsingISP;
		public static bool m_EnableButtonNeedRePlugin;
		public static string m_LogPath;
		public string m_DefineXmlFullName;
		public string m_DefineBinFullName;
		public Int32 m_UpdateOption;
		public Int32 m_Noise_Th_Max;
		public Int32 m_Noise_Meas_Time;
		public Int32 m_RefImage_Max;
		public Int32 m_RefImage_Min;
		/// <summary>
		/// Created by each Execute call; Execute stays in its wait loop until this thread is no
		/// longer alive.
		/// </summary>
		private System.Threading.Thread m_WorkerThread;
		/// <summary>
		/// These three flags are stored by Execute just before the worker thread starts, so
		/// WorkerThread can read them.
		/// </summary>
		private bool m_DisconnectWhenDone;
		private bool m_RunBatchFile;
		private bool m_RunBatch_NoStop;
		#endregion


        /// <summary>
        /// Starts in PS_StateInit with an empty list and no datalog. m_SelsatiaDevice is still
        /// unset, so assign SelsatiaDevice before adding items, because each add method copies the
        /// device into the item.
        /// </summary>
        public TestProgram() : base()
		{

			m_ProgramName = "DefaultProgramName";
			m_ProgramState = tPState.PS_StateInit;
			m_Console = "";
			m_TestList = new LinkedList<TestItem>();
			m_UpdateStatus = false;
			m_IsUtoolMode = false;
        }

		#region Destructor
		/// <summary>
		/// Reached only from Dispose(true). It drops the references to the two image buffers and
		/// disposes the list only if its runtime type implements IDisposable.
		/// </summary>
		private void ReleaseResources()
		{

			globalAllImg = null;
			globalWindowImg = null;

			if (m_TestList is IDisposable)
			{
				((IDisposable)m_TestList).Dispose();
			}
		}
		#endregion

		/// <summary>
		/// Stores the UI targets and screen size, then passes them on only to items whose
		/// lowercased full type name contains one of five substrings; other items are skipped. Only
		/// items already in the list receive them, so call this after the list is built.
		/// </summary>
		public void PrepareEnv(Panel p_panelBar, Form p_formBar, FullScreen p_FullScreen, int p_ScreenW, int p_ScreenH)
		{
			string typestr;
			typestr = null;

			m_panelBar = p_panelBar;
			m_formBar = p_formBar;
			m_ScreenW = (uint)p_ScreenW;
			m_ScreenH = (uint)p_ScreenH;

			foreach (TestItem item in m_TestList)
			{
				// The full type name includes the namespace, so every substring test below also
				// matches text in the namespace part.
				typestr = item.GetType().ToString().ToLower();
				if (typestr.Contains("drawbar") == true || typestr.Contains("touchpanel") == true || typestr.Contains("openshort") == true || typestr.Contains("shortcheck") == true || typestr.Contains("panelshift") == true)
				{
					// The branches are checked in order. A name matching both "touchpanel" and
					// "drawbar" takes this branch and so gets the caller's size.
					if (typestr.Contains("touchpanel") == true)
					{
						item.PrepareEnv(p_panelBar, p_formBar, p_FullScreen, p_ScreenW, p_ScreenH);
					}
					else if (typestr.Contains("drawbar") == true)
					{
						// SM_CXSCREEN and SM_CYSCREEN ask for the primary screen's width and
						// height, which replace the caller's p_ScreenW and p_ScreenH for this
						// item.
						item.PrepareEnv(p_panelBar, p_formBar, p_FullScreen, Module1.GetSystemMetrics((int)SM.SM_CXSCREEN), Module1.GetSystemMetrics((int)SM.SM_CYSCREEN));
					}
					else
					{
						item.PrepareEnv(p_panelBar, p_formBar, p_FullScreen, Module1.GetSystemMetrics((int)SM.SM_CXSCREEN), Module1.GetSystemMetrics((int)SM.SM_CYSCREEN));
					}
				}
			}
		}

		/// <summary>
		/// Passes the same progress bar and text box to each item in the list at the time of the
		/// call. Items added later do not get them unless this is called again.
		/// </summary>
		public void DefProgress(ProgressBar p_progressBar, RichTextBox p_richTextBox)
		{
			m_progressBar = p_progressBar;
			m_richTextBox = p_richTextBox;

			foreach (TestItem item in m_TestList)
			{
				item.DefProgress(p_progressBar, p_richTextBox);
			}

		}

		/// <summary>
		/// Same as the three-argument form with both batch flags false.
		/// </summary>
		public void Execute(bool p_DisconnectWhenDone)
		{
			Execute(p_DisconnectWhenDone, false, false);
		}

		/// <summary>
		/// Same as the three-argument form with p_RunBatch_NoStop false.
		/// </summary>
		public void Execute(bool p_DisconnectWhenDone, bool p_RunBatchFile)
		{
			Execute(p_DisconnectWhenDone, p_RunBatchFile, false);
		}

		/// <summary>
		/// Blocks the caller until WorkerThread finishes. The loop sleeps 30 ms and then calls
		/// Application.DoEvents, so UI events, including ones that call back into this object,
		/// still run while the test is in progress.
		/// </summary>
		public void Execute(bool p_DisconnectWhenDone, bool p_RunBatchFile, bool p_RunBatch_NoStop)
		{

			m_DisconnectWhenDone = p_DisconnectWhenDone;
			m_RunBatchFile = p_RunBatchFile;
			m_RunBatch_NoStop = p_RunBatch_NoStop;
			m_WorkerThread = new System.Threading.Thread(new System.Threading.ThreadStart(WorkerThread));

			if (m_WorkerThread == null)
			{
				m_ProgramState = tPState.PS_StateFail;
			}
			else
			{

				// The flags are assigned above before Start, so the new thread reads this call's
				// values.
				m_WorkerThread.Start();

				while (m_WorkerThread.IsAlive)
				{
					Module1.Sleep(30);
					// DoEvents handles queued window messages on this thread. Without it the form
					// would stop repainting and responding until the thread ended.
					Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// Only records the pause state. Nothing in this method stops or signals the worker thread.
		/// </summary>
		public void Pause()
		{

			Module1.ConsoleShow("TestProgram::Pause()");
			m_ProgramState = tPState.PS_StatePause;
		}
		
		/// <summary>
		/// Returns the program and every item to its initial state and clears the console text. The
		/// counters and the datalog are left as they are.
		/// </summary>
		public void Reset()
		{
			Module1.ConsoleShow("TestProgram::Reset()");
			m_ProgramState = tPState.PS_StateInit;
			m_Console = "";

			foreach (TestItem item in m_TestList)
			{
				item.Reset();
			}
		}

		/// <summary>
		/// Reads the PID/VID settings from the first item whose lowercased test name contains
		/// "customer pid/vid": the low limit becomes the PID, the high limit the VID, and the first
		/// ';' field of StrValue the boot time. If no item matches, all three stay 0.
		/// </summary>
		public void getPIDVID()
		{
			bool foundPIDItem = true;
			string[] mytag;
			string mytagStr = null;
			string gStr;
			mytag = null;
			gStr = null;
			
			Module1.ConsoleShow("TestProgram::getPIDVID()");
			m_DefinedPID = 0;
			m_DefinedVID = 0;
			m_DefinedBootTime = 0;

			foreach (TestItem item in m_TestList)
			{
				mytagStr = item.getTestName().ToString().ToLower();
				// foundPIDItem is true, so this is just a Contains test; the break below stops the
				// search at the first match.
				if (mytagStr.Contains("customer pid/vid") == foundPIDItem)
				{
					m_DefinedPID = item.getLowLimit();
					m_DefinedVID = item.getHighLimit();
					gStr = item.getStrValue();
                    // Example: StrValue "500;abc" gives boot time 500. An empty StrValue splits
                    // into one empty field, so the boot time is 0.
                    mytag = gStr.Split(new char[] { ';' });					
					if (mytag.Length > 0 && mytag[0].Length > 0)
					{
						// Convert.ToUInt32 throws FormatException on non-numeric text and
						// OverflowException on negative text such as "-1".
						m_DefinedBootTime = Convert.ToUInt32(mytag[0]);
					}
					else
					{
						m_DefinedBootTime = 0;
					}
					break;

				}
			}
		}

		/// <summary>
		/// Starts a lot by pointing the datalog at "ptool_testlog.txt", renaming an existing
		/// Datalog rather than creating a second one, and zeroing the three counters.
		/// </summary>
		public void StartLot(string p_LotDescription)
		{
			string strTemp = null;
			Module1.ConsoleShow("TestProgram::StartLot()");
			strTemp = "ptool_testlog";
			if (m_Datalog != null)
			{
				m_Datalog.setFileName(strTemp + ".txt");
			}
			else
			{
				m_Datalog = new Datalog(strTemp + ".txt");
			}

			m_Tested = 0;
			m_Passed = 0;
			m_Failed = 0;
		}


		/// <summary>
		/// Needs a prior StartLot, because m_Datalog is used without a null check.
		/// </summary>
		public void StopLot()
		{
			Module1.ConsoleShow("TestProgram::StopLot()");

			m_Datalog.Close();
		}

		/// <summary>
		/// Builds one summary line per item, "&gt;&gt;type, name, PASS|FAIL, code, title, time",
		/// and adds it to the datalog and/or the console text according to the item's own flags.
		/// Any state other than TS_Pass counts as a failure. m_Tested is not changed here.
		/// </summary>
		public void TestItemReport(TestItem p_Testitem)
		{
			string log, title, ecode, emsg;
			string timestr = null;
			emsg = null;
			ecode = null;
			title = null;
			log = null;
			timestr = Module1.GetTimeNow(true, 1);

			if (p_Testitem.getState() != t_TState.TS_Pass)
			{
				emsg = "FAIL";
				// D4 zero-pads to four digits: error code 7 becomes "0007", while 12345 stays
				// "12345".
				ecode = p_Testitem.Errorcode.ToString("D4");
				title = p_Testitem.ErrorMsg;
				m_Failed += 1;
			}
			else
			{
				emsg = "PASS";
				ecode = "0000";
				title = "(null)";
				m_Passed += 1;
			}

			log = ">>" + p_Testitem.XML_TestType + ", " + p_Testitem.XML_TestName + ", " + emsg + ", " + ecode + ", " + title + ", " + timestr;

			// The file is opened and closed once per report, and nothing is logged when the item
			// has logging off, StartLot has not run, or Open returns false.
			if (p_Testitem.enLog == true && m_Datalog != null && m_Datalog.Open () == true)
			{
                Module1.btk = true;
				// The item's own log content comes directly before the summary line, with no
				// separator added here.
				m_Datalog.Write(p_Testitem.getLogContent() + log);
				m_Datalog.Close();
			}

			if (p_Testitem.enConsole == true)
			{
				// The item's console text comes first, then the summary line, then a newline.
				m_Console += p_Testitem.getConsole();
				m_Console += log;
				m_Console += Environment.NewLine;
			}

		}

		public tPState getState()
		{
			return m_ProgramState;
		}

		public string getProgramName()
		{
			return m_ProgramName;
		}

		public string getDatalogName()
		{
			return m_Datalog.FileName;
		}
		public string getConsole()
		{
			return m_Console;
		}

		/// <summary>
		/// The name is not validated, and the result is true on every call.
		/// </summary>
		public bool setProgramName(string p_ProgramName)
		{
			bool result = false;
			m_ProgramName = p_ProgramName;
			result = true;
			return result;
		}

		/// <summary>
		/// Renumbers the items 0..n-1 in list order; for example, list A, B, C gets Positions 0, 1,
		/// 2. Every add method calls it. removeTestItem, moveUpTestItem and moveDownTestItem do
		/// not, so their changes leave Positions unchanged until the next add.
		/// </summary>
		public void updatePositions()
		{
			int index;
			index = 0;
			int gindex;
			foreach (TestItem item in m_TestList)
			{
				gindex = index;
				item.Position = gindex;
				index++;
		}
		}

		#region ADD
		/// <summary>
		/// Inserts the item after the one whose Position is p_Position; a negative or too-large
		/// position appends it instead. Example: with 3 items, position 1 puts the new item at
		/// Position 2, and position 5 puts it last. Handlers are attached on each call, so adding
		/// the same object twice subscribes it twice.
		/// </summary>
		public void addAfterTestItem(int p_Position, BarCodeInfo p_BarCodeInfo)
		{
			LinkedListNode<TestItem> findedNode=null;
			TestItem dItem=null;
			p_BarCodeInfo.m_SelsatiaDevice = m_SelsatiaDevice;
			p_BarCodeInfo.EventStartRun += new EventHandler(CatchStartRun);
			p_BarCodeInfo.EventStopRun += new EventHandler(CatchStopRun);

			// This range check assumes Positions are 0..count-1, which holds because
			// updatePositions runs after every add.
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddLast(p_BarCodeInfo);

			}
			else
			{
				dItem = getTestItem(p_Position);
				// LinkedList.Find returns the first node whose value equals dItem. If none is
				// found, the item is not inserted, although its handlers are already attached.
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_BarCodeInfo);

				}
			}
			updatePositions();

		}

		/// <summary>
		/// Same as the BarCodeInfo overload; C# picks the overload by the argument's static type.
		/// </summary>
		public void addAfterTestItem(int p_Position, ShortCheck p_ShortCheck)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_ShortCheck.m_SelsatiaDevice = m_SelsatiaDevice;
			p_ShortCheck.EventStartRun += new EventHandler(CatchStartRun);
			p_ShortCheck.EventStopRun += new EventHandler(CatchStopRun);

			if (p_Position < 0 || p_Position >= getItemCount())
			{

				m_TestList.AddLast(p_ShortCheck);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_ShortCheck);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Like the BarCodeInfo overload, but also copies the current window handle into the item
		/// before it is inserted.
		/// </summary>
		public void addAfterTestItem(int p_Position, PanelShift p_PanelShift)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;

			p_PanelShift.m_SelsatiaDevice = m_SelsatiaDevice;
			p_PanelShift.WindowHandle = m_WindowHandle;
			p_PanelShift.EventStartRun += new EventHandler(CatchStartRun);
			p_PanelShift.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddLast(p_PanelShift);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_PanelShift);
				}
			}
			updatePositions();
		}

        /// <summary>
        /// Same as the BarCodeInfo overload.
        /// </summary>
        public void addAfterTestItem(int p_Position, TouchPanel p_TouchPanel)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_TouchPanel.m_SelsatiaDevice = m_SelsatiaDevice;
			p_TouchPanel.EventStartRun += new EventHandler(CatchStartRun);
			p_TouchPanel.EventStopRun += new EventHandler(CatchStopRun);

			if (p_Position < 0 || p_Position >= getItemCount())
			{

				m_TestList.AddLast(p_TouchPanel);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_TouchPanel);
				}
			}
			updatePositions();
		}

        /// <summary>
        /// Same as the BarCodeInfo overload.
        /// </summary>
        public void addAfterTestItem(int p_Position, ConnepelreVan p_ConnepelreVan)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_ConnepelreVan.m_SelsatiaDevice = m_SelsatiaDevice;
			p_ConnepelreVan.EventStartRun += new EventHandler(CatchStartRun);
			p_ConnepelreVan.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{

				m_TestList.AddLast(p_ConnepelreVan);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_ConnepelreVan);
				}
			}
			updatePositions();

		}

		/// <summary>
		/// Like the BarCodeInfo overload, but also copies the current window handle into the item.
		/// </summary>
		public void addAfterTestItem(int p_Position, DrawBar p_DrawBar)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_DrawBar.m_SelsatiaDevice = m_SelsatiaDevice;
			p_DrawBar.WindowHandle = m_WindowHandle;
			p_DrawBar.EventStartRun += new EventHandler(CatchStartRun);
			p_DrawBar.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddLast(p_DrawBar);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_DrawBar);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Same as the BarCodeInfo overload.
		/// </summary>
		public void addAfterTestItem(int p_Position, LineToLine p_LineToLine)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;

			p_LineToLine.m_SelsatiaDevice = m_SelsatiaDevice;
			p_LineToLine.EventStartRun += new EventHandler(CatchStartRun);
			p_LineToLine.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddLast(p_LineToLine);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_LineToLine);
				}
			}
			updatePositions();

		}

		/// <summary>
		/// Same as the BarCodeInfo overload.
		/// </summary>
		public void addAfterTestItem(int p_Position, OpenShort p_OpenShort)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;

			p_OpenShort.m_SelsatiaDevice = m_SelsatiaDevice;
			p_OpenShort.EventStartRun += new EventHandler(CatchStartRun);
			p_OpenShort.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddLast(p_OpenShort);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_OpenShort);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Like the BarCodeInfo overload, but also forwards the item's EventMonitorReset through
		/// CatchMonitorReset to EventTPMonitorReset.
		/// </summary>
		public void addAfterTestItem(int p_Position, SetupConfig p_SetupConfig)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_SetupConfig.m_SelsatiaDevice = m_SelsatiaDevice;

			p_SetupConfig.EventMonitorReset += new EventHandler(CatchMonitorReset);

			p_SetupConfig.EventStartRun += new EventHandler(CatchStartRun);
			p_SetupConfig.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddLast(p_SetupConfig);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_SetupConfig);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Same as the BarCodeInfo overload; this after-insert form hooks no EventMonitorReset.
		/// </summary>
		public void addAfterTestItem(int p_Position, ProgFlash p_ProgFlash)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_ProgFlash.m_SelsatiaDevice = m_SelsatiaDevice;
			p_ProgFlash.EventStartRun += new EventHandler(CatchStartRun);
			p_ProgFlash.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddLast(p_ProgFlash);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_ProgFlash);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Same as the BarCodeInfo overload.
		/// </summary>
		public void addAfterTestItem(int p_Position, NoiseTest p_NoiseTest)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;

			p_NoiseTest.m_SelsatiaDevice = m_SelsatiaDevice;
			p_NoiseTest.EventStartRun += new EventHandler(CatchStartRun);
			p_NoiseTest.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddLast(p_NoiseTest);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_NoiseTest);
				}
			}
			updatePositions();
		}

        /// <summary>
        /// Same as the BarCodeInfo overload.
        /// </summary>
        public void addAfterTestItem(int p_Position, DeviceInfo p_DeviceInfo)
        {
            LinkedListNode<TestItem> findedNode = null;
            TestItem dItem = null;
            p_DeviceInfo.m_SelsatiaDevice = m_SelsatiaDevice;
            p_DeviceInfo.EventStartRun += new EventHandler(CatchStartRun);
            p_DeviceInfo.EventStopRun += new EventHandler(CatchStopRun);

            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddLast(p_DeviceInfo);
            }
            else
            {
                dItem = getTestItem(p_Position);
                findedNode = m_TestList.Find(dItem);
                if (findedNode != null)
                {
                    m_TestList.AddAfter(findedNode, p_DeviceInfo);
                }
            }
            updatePositions();

        }

		/// <summary>
		/// Used when the static type is TestItem, even if the runtime type is DrawBar or
		/// PanelShift, so no window handle is copied in that case.
		/// </summary>
		public void addAfterTestItem(int p_Position, TestItem p_Testitem)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_Testitem.m_SelsatiaDevice = m_SelsatiaDevice;
			p_Testitem.EventStartRun += new EventHandler(CatchStartRun);
			p_Testitem.EventStopRun += new EventHandler(CatchStopRun);

			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddLast(p_Testitem);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddAfter(findedNode, p_Testitem);
				}
			}
			updatePositions();
		}

        #endregion
        #region BEFORE
        /// <summary>
        /// Inserts before the item at p_Position. Unlike the after form, an out-of-range position
        /// puts the item first. Example: with A, B, C, position 1 gives A, new, B, C, and position
        /// -1 gives new, A, B, C.
        /// </summary>
        public void addBeforeTestItem(int p_Position, BarCodeInfo p_BarCodeInfo)
		{
			LinkedListNode<TestItem> findedNode=null;
			TestItem dItem=null;
			p_BarCodeInfo.m_SelsatiaDevice = m_SelsatiaDevice;
			p_BarCodeInfo.EventStartRun += new EventHandler(CatchStartRun);
			p_BarCodeInfo.EventStopRun += new EventHandler(CatchStopRun);

			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddFirst(p_BarCodeInfo);

			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_BarCodeInfo);

				}
			}
			updatePositions();

		}


		/// <summary>
		/// Same as the BarCodeInfo before-insert overload.
		/// </summary>
		public void addBeforeTestItem(int p_Position, ShortCheck p_ShortCheck)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_ShortCheck.m_SelsatiaDevice = m_SelsatiaDevice;
			p_ShortCheck.EventStartRun += new EventHandler(CatchStartRun);
			p_ShortCheck.EventStopRun += new EventHandler(CatchStopRun);

			if (p_Position < 0 || p_Position >= getItemCount())
			{

				m_TestList.AddFirst(p_ShortCheck);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_ShortCheck);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Like the BarCodeInfo before-insert overload, but also copies the window handle into the
		/// item.
		/// </summary>
		public void addBeforeTestItem(int p_Position, PanelShift p_PanelShift)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;

			p_PanelShift.m_SelsatiaDevice = m_SelsatiaDevice;
			p_PanelShift.WindowHandle = m_WindowHandle;
			p_PanelShift.EventStartRun += new EventHandler(CatchStartRun);
			p_PanelShift.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddFirst(p_PanelShift);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_PanelShift);
				}
			}
			updatePositions();
		}

        /// <summary>
        /// Same as the BarCodeInfo before-insert overload.
        /// </summary>
        public void addBeforeTestItem(int p_Position, TouchPanel p_TouchPanel)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;

			p_TouchPanel.m_SelsatiaDevice = m_SelsatiaDevice;
			p_TouchPanel.EventStartRun += new EventHandler(CatchStartRun);
			p_TouchPanel.EventStopRun += new EventHandler(CatchStopRun);

			if (p_Position < 0 || p_Position >= getItemCount())
			{

				m_TestList.AddFirst(p_TouchPanel);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_TouchPanel);
				}
			}
			updatePositions();
		}

        /// <summary>
        /// Same as the BarCodeInfo before-insert overload.
        /// </summary>
        public void addBeforeTestItem(int p_Position, ConnepelreVan p_ConnepelreVan)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_ConnepelreVan.m_SelsatiaDevice = m_SelsatiaDevice;
			p_ConnepelreVan.EventStartRun += new EventHandler(CatchStartRun);
			p_ConnepelreVan.EventStopRun += new EventHandler(CatchStopRun);

			if (p_Position < 0 || p_Position >= getItemCount())
			{

				m_TestList.AddFirst(p_ConnepelreVan);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_ConnepelreVan);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Like the BarCodeInfo before-insert overload, but also copies the window handle into the
		/// item.
		/// </summary>
		public void addBeforeTestItem(int p_Position, DrawBar p_DrawBar)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_DrawBar.m_SelsatiaDevice = m_SelsatiaDevice;
			p_DrawBar.WindowHandle = m_WindowHandle;
			p_DrawBar.EventStartRun += new EventHandler(CatchStartRun);
			p_DrawBar.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddFirst(p_DrawBar);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_DrawBar);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Same as the BarCodeInfo before-insert overload.
		/// </summary>
		public void addBeforeTestItem(int p_Position, LineToLine p_LineToLine)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;

			p_LineToLine.m_SelsatiaDevice = m_SelsatiaDevice;
			p_LineToLine.EventStartRun += new EventHandler(CatchStartRun);
			p_LineToLine.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddFirst(p_LineToLine);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_LineToLine);
				}
			}
			updatePositions();

		}

		/// <summary>
		/// Same as the BarCodeInfo before-insert overload.
		/// </summary>
		public void addBeforeTestItem(int p_Position, OpenShort p_OpenShort)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;

			p_OpenShort.m_SelsatiaDevice = m_SelsatiaDevice;
			p_OpenShort.EventStartRun += new EventHandler(CatchStartRun);
			p_OpenShort.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddFirst(p_OpenShort);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_OpenShort);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Same as the BarCodeInfo before-insert overload; this form hooks no EventMonitorReset.
		/// </summary>
		public void addBeforeTestItem(int p_Position, SetupConfig p_SetupConfig)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_SetupConfig.m_SelsatiaDevice = m_SelsatiaDevice;
			p_SetupConfig.EventStartRun += new EventHandler(CatchStartRun);
			p_SetupConfig.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddFirst(p_SetupConfig);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_SetupConfig);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Like the BarCodeInfo before-insert overload, but also forwards the item's
		/// EventMonitorReset to EventTPMonitorReset.
		/// </summary>
		public void addBeforeTestItem(int p_Position, ProgFlash p_ProgFlash)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_ProgFlash.m_SelsatiaDevice = m_SelsatiaDevice;
			p_ProgFlash.EventMonitorReset += new EventHandler(CatchMonitorReset);
			p_ProgFlash.EventStartRun += new EventHandler(CatchStartRun);
			p_ProgFlash.EventStopRun += new EventHandler(CatchStopRun);

			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddFirst(p_ProgFlash);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_ProgFlash);
				}
			}
			updatePositions();
		}

		/// <summary>
		/// Same as the BarCodeInfo before-insert overload.
		/// </summary>
		public void addBeforeTestItem(int p_Position, NoiseTest p_NoiseTest)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;

			p_NoiseTest.m_SelsatiaDevice = m_SelsatiaDevice;
			p_NoiseTest.EventStartRun += new EventHandler(CatchStartRun);
			p_NoiseTest.EventStopRun += new EventHandler(CatchStopRun);
			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddFirst(p_NoiseTest);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_NoiseTest);
				}
			}
			updatePositions();
		}

        /// <summary>
        /// Same as the BarCodeInfo before-insert overload.
        /// </summary>
        public void addBeforeTestItem(int p_Position, DeviceInfo p_DeviceInfo)
        {
            LinkedListNode<TestItem> findedNode = null;
            TestItem dItem = null;

            p_DeviceInfo.m_SelsatiaDevice = m_SelsatiaDevice;
            p_DeviceInfo.EventStartRun += new EventHandler(CatchStartRun);
            p_DeviceInfo.EventStopRun += new EventHandler(CatchStopRun);

            if (p_Position < 0 || p_Position >= getItemCount())
            {
                m_TestList.AddFirst(p_DeviceInfo);
            }
            else
            {
                dItem = getTestItem(p_Position);
                findedNode = m_TestList.Find(dItem);
                if (findedNode != null)
                {
                    m_TestList.AddBefore(findedNode, p_DeviceInfo);
                }
            }
            updatePositions();

        }

		/// <summary>
		/// Chosen when the static type is TestItem, so no window handle is copied even for DrawBar
		/// or PanelShift objects.
		/// </summary>
		public void addBeforeTestItem(int p_Position, TestItem p_Testitem)
		{
			LinkedListNode<TestItem> findedNode = null;
			TestItem dItem = null;
			p_Testitem.m_SelsatiaDevice = m_SelsatiaDevice;
			p_Testitem.EventStartRun += new EventHandler(CatchStartRun);
			p_Testitem.EventStopRun += new EventHandler(CatchStopRun);

			if (p_Position < 0 || p_Position >= getItemCount())
			{
				m_TestList.AddFirst(p_Testitem);
			}
			else
			{
				dItem = getTestItem(p_Position);
				findedNode = m_TestList.Find(dItem);
				if (findedNode != null)
				{
					m_TestList.AddBefore(findedNode, p_Testitem);
				}
			}
			updatePositions();
		}
		#endregion

		/// <summary>
		/// Removes the first item whose Position matches, and does nothing if none matches.
		/// Positions are not renumbered, so the numbers after the removed item leave a gap.
		/// </summary>
		public void removeTestItem(int p_Position)
		{

			foreach (TestItem item in m_TestList)
			{
				if (item.Position == p_Position)
				{
					m_TestList.Remove(item);
					// The break is needed because changing a LinkedList during foreach makes the
					// next MoveNext throw InvalidOperationException.
					break;
				}
			}
		}

		/// <summary>
		/// LinkedList.Remove(node) throws InvalidOperationException if the node belongs to a
		/// different list.
		/// </summary>
		public void removeTestItem(LinkedListNode<TestItem> p_Position)
		{
			m_TestList.Remove(p_Position);
		}

		/// <summary>
		/// Swaps the item with its predecessor; for example, A, B, C with C moved up gives A, C, B.
		/// Returns false if the item is not in the list or is already first. Positions are not
		/// updated.
		/// </summary>
		public bool moveUpTestItem(TestItem p_TestItem)
		{
			LinkedListNode<TestItem> foundnode = null;
			bool result;
			LinkedListNode<TestItem> prenode = null;
			foundnode = m_TestList.Find(p_TestItem);
			if (foundnode == null || foundnode.Value == null)
			{
				result = false;
			}
			else
			{
				if (foundnode.Previous == null)
				{
					result = false;
				}
				else
				{
					prenode = foundnode.Previous;
					// Removing by value removes the first equal node, which is foundnode because
					// Find also returns the first match, so prenode stays in the list.
					m_TestList.Remove(foundnode.Value);
					m_TestList.AddBefore(prenode, foundnode.Value);
					result = true;
				}
			}
			return result;

		}

		/// <summary>
		/// Mirror of moveUpTestItem: A, B, C with A moved down gives B, A, C. Returns false if the
		/// item is missing or already last.
		/// </summary>
		public bool moveDownTestItem(TestItem p_TestItem)
		{
			LinkedListNode<TestItem> foundnode = null;
			bool result;
			LinkedListNode<TestItem> nextnode = null;
			foundnode = m_TestList.Find(p_TestItem);
			if (foundnode == null || foundnode.Value == null)
			{
				result = false;
			}
			else
			{
				if (foundnode.Next == null)
				{
					result = false;
				}
				else
				{
					nextnode = foundnode.Next;
					m_TestList.Remove(foundnode.Value);
					m_TestList.AddAfter(nextnode, foundnode.Value);
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Empties the list. Handlers attached to the removed items are not detached here.
		/// </summary>
		public void clearTestList()
		{
			TestItem blankItem = null;

			if (getItemCount() > 0)
			{
				m_TestList.Clear();

			}
			blankItem = new TestItem(0);
		}

		/// <summary>
		/// Returns a new list that holds the same item objects. Reordering the copy leaves the
		/// program unchanged, but changing an item changes the program's item too.
		/// </summary>
		public LinkedList<TestItem> getTestList()
		{
			LinkedList<TestItem> list = new LinkedList<TestItem>();

			foreach (TestItem item in m_TestList)
			{
				list.AddLast(item);
			}
			return list;
		}

		/// <summary>
		/// Adopts the caller's list object as it is. No device binding, event hooking or
		/// renumbering happens here, unlike the add methods.
		/// </summary>
		public void setTestList(LinkedList<TestItem> p_TestList)
		{
			m_TestList = p_TestList;
		}
		
		/// <summary>
		/// Linear search by Position. When nothing matches, it returns a new TestItem(0) that is
		/// not in the list, so Find on the result gives null.
		/// </summary>
		public TestItem getTestItem(int p_Position)
		{
			foreach (TestItem item in m_TestList)
			{
				if (item.Position == p_Position)
				{
					return item;
				}
			}
			return new TestItem(0);
		}

		/// <summary>
		/// Builds one item from Mode, SubType and FileName and appends it, after optionally
		/// clearing the list: Mode 0 gives ProgFlash, 2 TouchPanel, 3 SetupConfig, and any other
		/// value, including 1, DrawBar. Start/stop events are not hooked and Positions are not
		/// renumbered here.
		/// </summary>
		public void addUtoolItem(int Mode, int SubType, string FileName, bool keepList)
		{
			TouchPanel titem =null;
			int myint;
			string mytitle = null;
			int k;
			ProgFlash fitem =null;
			int firstValue,secondValue;
			string[] strings = null;
			SetupConfig sitem = null;
			DrawBar ditem = null;
			Module1.ConsoleShow("TestProgram::addUtoolItem()");
			if (keepList == false)
			{
				clearTestList();
			}

			if (Mode == 0)
			{

				// k keeps the caller's SubType because SubType is reduced to 0 or 1 next. Example:
				// SubType 12 gives "Compare Firmware", constructor SubType 1, low 0 and high 1.
				k = SubType;

				if (SubType < 10)
				{
					mytitle = "Program Firmware";
					SubType = 0;
				}
				else
				{
					mytitle = "Compare Firmware";
					SubType = 1;
				}

                fitem = new ProgFlash((UInt32)SubType, 0, mytitle, m_SelsatiaDevice);
				// These two hooks forward the item's monitor-reset and connect/disconnect events
				// to EventTPMonitorReset and EventClickConDisconButton.
				fitem.EventMonitorReset += new EventHandler(CatchMonitorReset);

				fitem.EventTriggerConDisconButton += new EventHandler(CatchClickConDisconButton);
				fitem.setEnConsole(false);
				fitem.setEnLog(false);
				
				// Limits by k: 0 or 10 gives (0,0), 1 or 11 gives (1,0), 2 or 12 gives (0,1), and
				// any other value, such as 3 or 15, gives (0,2).
				if (k == 0 || k == 10)
				{
					fitem.setLowLimit(0);
					fitem.setHighLimit(0);

				}
				else if (k == 1 || k == 11)
				{
					fitem.setLowLimit(1);
					fitem.setHighLimit(0);

				}
				else if (k == 2 || k == 12)
				{
					fitem.setLowLimit(0);
					fitem.setHighLimit(1);

				}
				else
				{
					fitem.setLowLimit(0);
					fitem.setHighLimit(2);

				}
				
				// FileName is stored unparsed as the item's StrValue.
				fitem.setStrValue(FileName);
				m_TestList.AddLast(fitem);
				

			}
			else if (Mode == 2)
			{
				// Any SubType of 4 or more gets the "Show Ref Image" title, but the SubType itself
				// goes to the constructor unchanged, which is why 5 and 7 have their own parameter
				// parsing below.
				if (SubType == 0)
				{
					mytitle = "Calibration";
				}
				else if (SubType == 1)
				{

					mytitle = "Show Touch Data";
				}
				else if (SubType == 2)
				{

					mytitle = "Get X/Y Value";
				}
				else if (SubType == 3)
				{

					mytitle = "Show Gaussian";
				}
				else
				{

					mytitle = "Show Ref Image";
				}

                // Unlike the add methods, the window handle is passed through the constructor
                // here.
                titem = new TouchPanel((UInt32)SubType, 0, mytitle, m_SelsatiaDevice, m_WindowHandle);
				titem.setEnConsole(false);
				titem.setLowLimit(0);
				titem.setHighLimit(0);
				titem.setEnLog(false);

				// Only these four exact, case-sensitive strings are recognised. Any other FileName
				// keeps low 0 and logging off from the defaults set above.
				if (SubType == 0)
				{
					if (FileName == "1,True")
					{
						titem.setEnLog(true);
						titem.setLowLimit(1);

					}
					else if (FileName == "1,False")
					{

						titem.setEnLog(false);
						titem.setLowLimit(1);

					}
					else if (FileName == "0,True")
					{

						titem.setEnLog(true);
						titem.setLowLimit(0);

					}
					else if (FileName == "0,False")
					{

						titem.setEnLog(false);
						titem.setLowLimit(0);
					}
					titem.setStrValue("");

				}
				else
				{
					if (SubType == 3)
					{
						titem.setEnLog(true);
                        // Parameter format is "log,low,high,first,second". The low value is kept
                        // within 1..15 with 9 as the fallback, high within 0..2 with 0 as the
                        // fallback, first is at least 3, and second is at least 10. For example,
                        // "True,20,5,1,4" gives low 9, high 0 and the string "3;10".
                        strings = FileName.Split(new char[] { ',' });

						// Only the exact text "True" turns logging on, so "true" turns it off. An
						// empty FileName splits into one empty field and takes the else branch;
						// later fields can still override what it sets.
						if (strings.Length > 0 && strings[0].Length > 0)
						{
							if (strings[0] == "True")
							{
								titem.setEnLog(true);
							}
							else
							{
								titem.setEnLog(false);
							}
						}
						else
						{
							titem.setEnLog(false);
							titem.setLowLimit(9);
							titem.setHighLimit(2);
							titem.setStrValue("10;100");
						}

						// When the field is missing, as for an empty FileName, low 9, high 2 and
						// "10;100" are set; in the end, "" gives log off, low 9, high 2, "10;100".
						if (strings.Length > 1 && strings[1].Length > 0)
						{
							// Convert.ToUInt32 throws on non-numeric or negative text. A value
							// above int.MaxValue turns negative through the (int) cast and so
							// falls back to 9.
							myint = (int)Convert.ToUInt32(strings[1]);

							if (myint < 1 || myint > 15)
							{
								myint = 9;
							}
							titem.setLowLimit(myint);
						}
						else
						{
							titem.setLowLimit(9);
							titem.setHighLimit(2);
							titem.setStrValue("10;100");
						}

						// Missing field gives high 2. Only an out-of-range value gives 0.
						if (strings.Length > 2 && strings[2].Length > 0)
						{
							myint = (int)Convert.ToUInt32(strings[2]);
							if (myint < 0 || myint > 2)
							{
								myint = 0;
							}
							titem.setHighLimit(myint);
						}
						else
						{
							titem.setHighLimit(2);
							titem.setStrValue("10;100");
						}

						// These defaults apply when fields 3 and 4 are missing. The setStrValue at
						// the end of the branch replaces any "10;100" set above.
						firstValue = 10;
						secondValue = 100;

						if (strings.Length > 3 && strings[3].Length > 0)
						{
							firstValue = (int)Convert.ToUInt32(strings[3]);
							if (firstValue < 3)
							{
								firstValue = 3;
							}
						}

						if (strings.Length > 4 && strings[4].Length > 0)
						{
							secondValue = (int)Convert.ToUInt32(strings[4]);
							if (secondValue < 10)
							{
								secondValue = 10;
							}
						}
						
						int outFirst, outSecond;
						outSecond = secondValue;
						outFirst = firstValue;
						mytitle = outFirst.ToString() + ";" + outSecond.ToString();
						titem.setStrValue(mytitle);

					}
					else if (SubType == 5)
					{
						titem.setEnLog(true);
                        // Same format as above, but the low fallback is 3 and both first and
                        // second have a floor of 10000. The defaults are "50000;30000".
                        strings = FileName.Split(new char[] { ',' });

						// Example: "True,0,1,5000,60000" gives log on, low 3 (0 is out of range),
						// high 1 and "10000;60000". An empty FileName gives log off, low 3, high 2
						// and "50000;30000".
						if (strings.Length > 0 && strings[0].Length > 0)
						{
							if (strings[0] == "True")
							{
								titem.setEnLog(true);
							}
							else
							{
								titem.setEnLog(false);
							}
						}
						else
						{
							titem.setEnLog(false);
							titem.setLowLimit(3);
							titem.setHighLimit(2);
							titem.setStrValue("50000;30000");
						}

						if (strings.Length > 1 && strings[1].Length > 0)
						{
							myint = (int)Convert.ToUInt32(strings[1]);

							if (myint < 1 || myint > 15)
							{
								myint = 3;
							}
							titem.setLowLimit(myint);
						}
						else
						{
							titem.setLowLimit(3);
							titem.setHighLimit(2);
							titem.setStrValue("50000;30000");
						}

						if (strings.Length > 2 && strings[2].Length > 0)
						{
							myint = (int)Convert.ToUInt32(strings[2]);
							if (myint < 0 || myint > 2)
							{
								myint = 0;
							}
							titem.setHighLimit(myint);
						}
						else
						{
							titem.setHighLimit(2);
							titem.setStrValue("50000;30000");
						}

						firstValue = 50000;
						secondValue = 30000;

						if (strings.Length > 3 && strings[3].Length > 0)
						{
							firstValue = (int)Convert.ToUInt32(strings[3]);
							if (firstValue < 10000)
							{
								firstValue = 10000;
							}
						}

						if (strings.Length > 4 && strings[4].Length > 0)
						{
							secondValue = (int)Convert.ToUInt32(strings[4]);
							if (secondValue < 10000)
							{
								secondValue = 10000;
							}
						}
						int outFirst, outSecond;
						outSecond = secondValue;
						outFirst = firstValue;
						mytitle = outFirst.ToString() + ";" + outSecond.ToString();
						titem.setStrValue(mytitle);

					}
					else if (SubType == 7)
					{
						titem.setEnLog(true);

                        // This form has no high-limit field parsed, so strings[2] is ignored.
                        // First is capped at 32 and second at 200, with no lower bound. The
                        // defaults are "8;100".
                        strings = FileName.Split(new char[] { ',' });

						// Only "True" enables logging. The high limit stays 0 from the defaults
						// above unless field 0 or 1 is missing, which sets 2. Example:
						// "True,5,9,40,300" gives low 5, high 0 and "32;200".
						if (strings.Length > 0 && strings[0].Length > 0)
						{
							if (strings[0] == "True")
							{
								titem.setEnLog(true);
							}
							else
							{
								titem.setEnLog(false);
							}
						}
						else
						{
							titem.setEnLog(false);
							titem.setLowLimit(3);
							titem.setHighLimit(2);
							titem.setStrValue("8;100");

						}

						if (strings.Length > 1 && strings[1].Length > 0)
						{
							myint = (int)Convert.ToUInt32(strings[1]);

							if (myint < 1 || myint > 15)
							{
								myint = 3;
							}
							titem.setLowLimit(myint);
						}
						else
						{
							titem.setLowLimit(3);
							titem.setHighLimit(2);
							titem.setStrValue("8;100");
						}

						firstValue = 8;
						secondValue = 100;

						if (strings.Length > 3 && strings[3].Length > 0)
						{
							firstValue = (int)Convert.ToUInt32(strings[3]);
							if (firstValue > 32)
							{
								firstValue = 32;
							}
						}

						if (strings.Length > 4 && strings[4].Length > 0)
						{
							secondValue = (int)Convert.ToUInt32(strings[4]);
							if (secondValue > 200)
							{
								secondValue = 200;
							}
						}

						int outSecond;
						int outFirst;
						outFirst = firstValue;
						outSecond = secondValue;
						mytitle = outFirst.ToString() + ";" + outSecond.ToString();
						titem.setStrValue(mytitle);

					}
					else
					{
						// Every other SubType, such as 1, 2, 4 or 6, keeps logging off, limits 0
						// and 0, and gets an empty StrValue.
						titem.setStrValue("");
					}
				}
				
				m_TestList.AddLast(titem);
				
			}
			
			else if (Mode == 3)
			{
				// k keeps the original value. Example: k 21 gives "Compare Flash (XML)",
				// constructor SubType 1, low 1 and high 1; k 5 gives "Program Flash (XML)", low 2
				// and high 0.
				k = SubType;

				if (SubType < 10)
				{
					mytitle = "Program Flash (XML)";
					SubType = 0;
				}
				else
				{
					mytitle = "Compare Flash (XML)";
					SubType = 1;
				}

                sitem = new SetupConfig((UInt32)SubType, 0, mytitle, m_SelsatiaDevice);
				sitem.setEnConsole(false);
				sitem.setEnLog(false);

				if (k == 0 || k == 10 || k == 20)
				{
					sitem.setLowLimit(0);
				}
				else if (k == 1 || k == 11 || k == 21)
				{
					sitem.setLowLimit(1);
				}
				else
				{
					sitem.setLowLimit(2);
				}

				sitem.setHighLimit(0);
				
				// Only k 20 or 21 raises the high limit to 1; every other k leaves it 0.
				if (k == 20|| k == 21)
				{
					sitem.setHighLimit(1);
				}

				sitem.setStrValue(FileName);
				m_TestList.AddLast(sitem);
				
				
			}
			else
			{
				// This item is built without the window handle, and its WindowHandle is not
				// assigned here, unlike addAfterTestItem(DrawBar).
				mytitle = "Draw Test";
                ditem = new DrawBar(0, 0, mytitle, m_SelsatiaDevice);
				ditem.setEnConsole(false);
				ditem.setEnLog(false);
				ditem.setHighLimit(300);
				ditem.setLowLimit(10);
				ditem.setStrValue(FileName);
				m_TestList.AddLast(ditem);
			}

			// Set for every Mode, including the DrawBar fallback.
			m_IsUtoolMode = true;
		}

		/// <summary>
		/// Writes the program as indented XML to the caller's stream: a TestProgram root with a
		/// name attribute, then one TestItem element per list item in list order. The stream is
		/// left open for the caller to manage.
		/// </summary>
		public void saveProgram(System.IO.FileStream p_File)
		{
			XmlElement element;
			XmlDocument myxml =null;
			XmlElement  mynode =null;
			string[] linetype;
			XmlTextWriter xmlwriter;
            char[] seperator;
			string fullname;
			XmlElement therootnode =null;
			element = null;
			fullname = null;
			linetype = null;
			xmlwriter = null;
			Module1.ConsoleShow("TestProgram::saveProgram()");
			myxml = new XmlDocument();
			// The program name is set as the root attribute through the DOM, which escapes quotes
			// and '<'.
			myxml.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + "<TestProgram name=\"\"></TestProgram>");
			myxml.DocumentElement.SetAttribute("name", getProgramName());
			mynode = myxml.DocumentElement;
			therootnode = myxml.CreateElement("Title");
			foreach (TestItem itemdata in m_TestList)
			{

				element = myxml.CreateElement("TestItem");
				mynode = myxml.DocumentElement;
				mynode.AppendChild(element);
				mynode = myxml.DocumentElement;
				// The full type name is split on '.', and segment 2 is taken as the class name, so
				// an "x.y.DrawBar" type gives "DrawBar". A type name with fewer than three
				// segments throws IndexOutOfRangeException.
				fullname = itemdata.GetType().ToString();
				seperator = new char[1];
				seperator[0] = '.';
                linetype = fullname.Split(seperator);

				// For these three classes, TestType comes from the item's own getXmlTestType
				// instead of the class name.
				if (linetype[2] == "OpenShort" || linetype[2] == "NoiseTest" || linetype[2] == "ShortCheck")
				{
					linetype[2] = itemdata.getXmlTestType();
				}

				element = myxml.CreateElement("TestType");
				element.InnerText = linetype[2];
				// LastChild is the TestItem element appended above, because each item's element is
				// added to the root before its children are filled in.
				mynode.LastChild.AppendChild(element);
				element = myxml.CreateElement("TestName");
				element.InnerText = itemdata.getTestName();
				mynode.LastChild.AppendChild(element);
				element = myxml.CreateElement("EnableConsole");
				element.InnerText = itemdata.enConsole.ToString();
				mynode.LastChild.AppendChild(element);
				element = myxml.CreateElement("EnableLog");
				element.InnerText = itemdata.enLog.ToString();
				mynode.LastChild.AppendChild(element);

				// Only these short class names write SubType, LowLimit, HighLimit and StrValue.
				// Any other type saves just the four fields above, so its limits and string value
				// are not kept in the file.
				if (itemdata.GetType().Name.CompareTo("ConnepelreVan") == 0 || itemdata.GetType().Name.CompareTo("DeviceInfo") == 0 ||
					itemdata.GetType().Name.CompareTo("OpenShort") == 0 || itemdata.GetType().Name.CompareTo("OpenShort_Adv") == 0 ||
					itemdata.GetType().Name.CompareTo("OpenShort_Cell") == 0 ||
					itemdata.GetType().Name.CompareTo("NoiseTest") == 0 || itemdata.GetType().Name.CompareTo("NoiseTest_Adv") == 0 ||
					itemdata.GetType().Name.CompareTo("ProgFlash") == 0 || itemdata.GetType().Name.CompareTo("SetupConfig") == 0 ||
					itemdata.GetType().Name.CompareTo("DrawBar") == 0 || itemdata.GetType().Name.CompareTo("SetupPIDVID") == 0 ||
					 itemdata.GetType().Name.CompareTo("TouchPanel") == 0 || itemdata.GetType().Name.CompareTo("PanelShift") == 0 ||
					 itemdata.GetType().Name.CompareTo("ShortCheck") == 0 ||
					 itemdata.GetType().Name.CompareTo("BarCodeInfo") == 0 || itemdata.GetType().Name.CompareTo("LineToLine") == 0)
				{
					element = myxml.CreateElement("SubType");
					element.InnerText = itemdata.SubType.ToString();
					mynode.LastChild.AppendChild(element);

					element = myxml.CreateElement("LowLimit");
					element.InnerText = itemdata.LowLimit.ToString();
					mynode.LastChild.AppendChild(element);

					element = myxml.CreateElement("HighLimit");
					element.InnerText = itemdata.HighLimit.ToString();
					mynode.LastChild.AppendChild(element);

					element = myxml.CreateElement("StrValue");
					element.InnerText = itemdata.StrValue;
					mynode.LastChild.AppendChild(element);
				}
			}
			// A null encoding makes XmlTextWriter use its default encoding.
			xmlwriter = new System.Xml.XmlTextWriter(p_File, null);

			xmlwriter.Formatting = Formatting.Indented;
			myxml.Save(xmlwriter);
		}

		/// <summary>
		/// With disposing false nothing is released; only the Dispose() call below passes true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				ReleaseResources();
			}
		}

		/// <summary>
		/// Standard dispose pattern: releases the resources, then tells the GC that no finalizer
		/// call is needed.
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
            GC.SuppressFinalize(this);
		}


		#region Event
		/// <summary>
		/// Re-raises the item's event with this object as sender. The null check skips raising when
		/// no one has subscribed.
		/// </summary>
		public void CatchMonitorReset(object Sender, EventArgs e)
		{
			if (EventTPMonitorReset != null)
				EventTPMonitorReset(this, EventArgs.Empty);

		}

		public void CatchChangeRichTextBoxColor(object Sender, EventArgs e)
		{
			if (EventChangeRichTextBoxColor != null)
				EventChangeRichTextBoxColor(this, EventArgs.Empty);

		}

		
		public void CatchClickConDisconButton(object Sender, EventArgs e)
		{
			if (EventClickConDisconButton != null)
				EventClickConDisconButton(this, EventArgs.Empty);

		}

		public void CatchStartRun(object Sender, EventArgs e)
		{
			if (EventStartRun != null)
				EventStartRun(this, EventArgs.Empty);
		}

		public void CatchStopRun(object Sender, EventArgs e)
		{
			if (EventStopRun != null)
				EventStopRun(this, EventArgs.Empty);
		}

		#endregion

		#region FUNCTION FILE 
		/// <summary>
		/// Exposes the same field as the public m_SelsatiaDevice. Changing it does not update items
		/// already added, because they got their own copy of the reference.
		/// </summary>
		public SelsatiaDevice SelsatiaDevice
		{
			get
			{
				return m_SelsatiaDevice;
			}
			set
			{
				m_SelsatiaDevice = value;
			}
		}

		public ProgressBar progressBar
		{
			get
			{
				return m_progressBar;
			}
			set
			{
				m_progressBar = value;
			}
		}

		public RichTextBox richTextBox
		{
			get
			{
				return m_richTextBox;
			}
			set
			{
				m_richTextBox = value;
			}
		}

		/// <summary>
		/// Not changed by any method shown here other than StartLot, which zeroes it, and this
		/// setter.
		/// </summary>
		public ushort Tested
		{
			get
			{
				return m_Tested;
			}
			set
			{
				m_Tested = value;
			}
		}

		public ushort Passed
		{
			get
			{
				return m_Passed;
			}
			set
			{
				m_Passed = value;
			}
		}

		public ushort Failed
		{
			get
			{
				return m_Failed;
			}
			set
			{
				m_Failed = value;
			}
		}

		/// <summary>
		/// Read only when PanelShift, DrawBar or addUtoolItem TouchPanel items are created or
		/// inserted, so set it before adding them.
		/// </summary>
		public System.IntPtr WindowHandle
		{
			get
			{
				return m_WindowHandle;
			}
			set
			{
				m_WindowHandle = value;
			}
		}

		/// <summary>
		/// Takes noise and open/short golden data with two temporary items on the current device
		/// and writes them to ptool_golden_limit.ini. Returns true and sets PS_StatePass on
		/// success; an early failure returns false with the state still PS_StateRun and m_Console
		/// holding whatever was appended.
		/// </summary>
		public bool SaveGoldenFile()
		{
			int j;
			string str;
			int i;
			string tstr;
			StreamWriter mp;
			OpenShort os = null;
			NoiseTest ns = null;
			bool resultB=false;
			int k, q;
			bool myBool;
			int n;
			string getstr = null;

			mp = null;
			str = null;
			tstr = null;
			Module1.ConsoleShow("TestProgram::SaveGoldenFile()");
			resultB = false;
			// Set before any check, so every early return below leaves the program in the Run
			// state.
			m_ProgramState = tPState.PS_StateRun;

			if (m_Console.Length > 0)
			{
				m_Console = "";
			}

			// Both temporary items are disposed on each return path below.
			ns = new NoiseTest(0, 0, "", m_SelsatiaDevice);
			os = new OpenShort(0, 1, "", m_SelsatiaDevice);


			// When CheckModel returns a positive value, the method returns false before any golden
			// data is taken or written, and m_ProgramState stays PS_StateRun.
			if (ns.CheckModel() > 0)
			{
				myBool = true;
			}
			else
			{
				myBool = false;
			}

			if (myBool)
			{
				ns.Dispose();
				os.Dispose();
				return false;
			}
			else if (ns.NoiseGolden() == false)
			{
                if (ns != null)
                {
                    ns.Dispose();
                }
                os.Dispose();
                return false;
            }
            else
            {
                // Noise console text comes before the open/short text because noise golden data is
                // taken first.
                m_Console = m_Console + ns.getConsole();
                if (os.OpenShortGolden() == false)
                {
                    if (ns != null)
                    {
                        ns.Dispose();
                    }
                    if (os != null)
                    {
                        os.Dispose();
                    }
                    return false;
                }
                else
                {
                    m_Console += os.getConsole();
                }

				// The file lives under the path built by Module1.AppendCurrentPath, not under the
				// datalog's location.
				str = Module1.AppendCurrentPath("ptool_golden_limit.ini");

                // Creating the file and closing it at once leaves it empty. The StreamWriter below
                // also opens it for overwrite, so no old content survives.
                using (System.IO.StreamWriter blankFile = System.IO.File.CreateText(str))
                { }
				mp = new StreamWriter(str);

                // The CS lines below each carry j values and the CD lines carry q values, so a CS
                // line holds all 128 CS values and a CD line all 80 CD values.
                j = 128;
                q = 80;
                if (mp != null)
                {
                    tstr = "[OPEN_SHORT]";
                    mp.WriteLine(tstr);
                    // n 0 writes the AVG pair and n 1 the STD pair, so the section order is
                    // CS_AVG, CD_AVG, CS_STD, CD_STD, for example "CS_AVG=v0,v1,...,v127".
                    for (n = 0; n < 2; n++)
                    {
                        if (n == 0)
                        {
                            tstr = "CS_AVG=";
                            str = "CD_AVG=";
                        }
                        else
                        {
                            tstr = "CS_STD=";
                            str = "CD_STD=";
                        }
                        for (i = 0; i < j; i++)
                        {
                            // The "d" format gives plain decimal digits with no group separators,
                            // so the commas added here are the only separators on a line.
                            getstr = os.get_CS_Golden(n, i).ToString("d");
                            // Only the last value on a line has no trailing comma. For j = 128,
                            // indices 0 to 126 get a comma and index 127 does not.
                            if ((i < j - 1))
                            {
                                getstr = getstr + ",";
                            }
                            tstr = tstr + getstr;
                        }
                        mp.WriteLine(tstr);
                        for (i = 0; i < q; i++)
                        {
                            getstr = os.get_CD_Golden(n, i).ToString("d");
                            if ((i < q - 1))
                            {
                                getstr = getstr + ",";
                            }
                            str = str + getstr;
                        }
                        mp.WriteLine(str);
                    }

                    // The NOISE section has only CS lines: CS_MIN from n 0 and CS_MAX from n 1,
                    // with no CD lines.
                    tstr = "[NOISE]";
                    mp.WriteLine(tstr);
                    for (n = 0; n < 2; n++)
                    {
                        if (n == 0)
                        {
                            tstr = "CS_MIN=";
                        }
                        else
                        {
                            tstr = "CS_MAX=";
                        }
                        for (i = 0; i < j; i++)
                        {
                            getstr = ns.get_CS_Golden(n, i).ToString("d");
                            if ((i < j - 1))
                            {
                                getstr = getstr + ",";
                            }
                            tstr = tstr + getstr;
                        }
                        mp.WriteLine(tstr);
                    }

                    // RAW_AVG (k 0) and RAW_STD (k 1) each get q lines keyed CD_0 to CD_79. In
                    // each line, n indexes the j values of get_Raw_Golden(k, n, i), so CD_5 lists
                    // every value for i = 5.
                    for (k = 0; k < 2; k++)
                    {
                        if (k == 0)
                        {
                            tstr = "[RAW_AVG]";
                        }
                        else
                        {
                            tstr = "[RAW_STD]";
                        }
                        mp.WriteLine(tstr);
                        for (i = 0; i < q; i++)
                        {
                            tstr = "CD_" + i.ToString("d") + "=";
                            for (n = 0; n < j; n++)
                            {
                                getstr = os.get_Raw_Golden(k, n, i).ToString("d");
                                if ((n < j - 1))
                                {
                                    getstr = getstr + ",";
                                }
                                tstr = tstr + getstr;
                            }
                            mp.WriteLine(tstr);
                        }
                    }
                    // The writer is closed before the state and console are set to PASS, so the
                    // file is complete once success is reported.
                    mp.Close();
                    resultB = true;
                    m_ProgramState = tPState.PS_StatePass;
                    m_Console = m_Console + ">> PASS <<";
                }
                else
                {
                    resultB = false;
                    m_ProgramState = tPState.PS_StateFail;
                    m_Console = m_Console + ">> FAIL <<";
                }

                if (os != null)
                {
                    os.Dispose();
                }
                if (ns != null)
                {
                    ns.Dispose();
                }
            }

			return resultB;
		}

		/// <summary>
		/// Empties ptool_testlog.txt in the executing assembly's directory, creating it if it does
		/// not exist. Writing "" and closing leaves a zero-length file.
		/// </summary>
		public void CleanLog()
		{
			StreamWriter mylog =null;
			mylog = new StreamWriter(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + "ptool_testlog.txt");
			mylog.Write("");
			mylog.Close();

		}
		#endregion
	}
}
