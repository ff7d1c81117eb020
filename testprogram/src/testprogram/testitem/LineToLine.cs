/*
 * A test item whose sub type 0 runs a CD average diff measurement through CD_Average_Diff. Each
 * constructor calls SetupDesc, which sets the names, limits and, for sub type 0, a four-field
 * default settings string. Execute checks the model and, for sub type 0, shows a status line and
 * calls CD_Average_Diff. Execute itself sets no result, test state or full progress on that path.
 * If CheckModel returns a positive value, Execute reports error 1001 instead.
 */
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;

using pelrevan;
using BriteFen;


namespace testprogram.testitem
{
	public partial class LineToLine : TestItem
	{
		public int m_ChannelMode;
		public int m_SaveData2Log;
		public int m_SaveTestRawdata;
		/// <summary>
		/// Each constructor runs SetupDesc and, if it throws, disposes the base before rethrowing,
		/// as in BarCodeInfo.
		/// </summary>
		public LineToLine(TestItem p_TestItem) : base(p_TestItem)
		{
			try
			{
				this.SetupDesc(p_TestItem.SubType);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}
		public LineToLine(uint p_SubType, TestItem p_TestItem) : base(p_SubType, p_TestItem)
		{
			try
			{
				this.SetupDesc(p_SubType);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}
		public LineToLine(uint p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice) : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
		{
			try
			{
				this.SetupDesc(p_SubType);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}
		public LineToLine(uint p_SubType, int p_Position, string p_TestName) : base(p_SubType, p_Position, p_TestName)
		{
			try
			{
				this.SetupDesc(p_SubType);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}
		public LineToLine(uint p_SubType, int p_Position) : base(p_SubType, p_Position)
		{
			try
			{
				this.SetupDesc(p_SubType);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}
		public LineToLine(uint p_SubType) : base(p_SubType)
		{
			try
			{
				this.SetupDesc(p_SubType);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}
		private void DisposeManagedResources()
		{
		}
		public void SetupDesc(uint p_SubType)
		{
			Module1.ConsoleShow("LineToLine::SetupDesc()");
			this.m_XML_TestType = "LineToLine";
			// As in BarCodeInfo, the defaults depend on the m_SubType value stored before
			// p_SubType is assigned.
			if (this.m_SubType == 0u)
			{
				this.m_XML_TestName = "LineToLine - CD average diff";
				this.m_Description = "LineToLine - CD average diff.";
				this.m_Type = "LineToLine\t: LineToLine - CD average diff";
				// The four settings fill m_ChannelMode, m_SaveData2Log and m_SaveTestRawdata.
				this.m_StrValue = "1;0;0;0";
			}
			this.m_SubType = p_SubType;
			this.m_enConsole = true;
			this.m_enLog = true;
			this.m_HighLimit = 0.0;
			this.m_LowLimit = 3000.0;
		}
		public override void Execute()
		{
			Module1.ConsoleShow("LineToLine::Execute()");
			this.ResetProgress(1, 14);
			this.m_ErrorCode = 0u;
			this.m_ErrorMsg = "";
			this.SetProgress(1, 100);
			int result;
			// Zero or a negative CheckModel value leads to the measurement, and a positive value
			// leads to error 1001.
			if (this.CheckModel() > 0)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			switch (result)
			{
			case 0:
				if (this.m_SubType == 0u)
				{
					this.SetRichText("CD average diff ...", true);
					this.CD_Average_Diff();
					return;
				}
				// Sub types other than 0 return without setting a state or full progress.
				return;
			// This error path raises no stop event and leaves the test state as it was.
			case 1:
				this.m_ErrorCode = 1001u;
				this.m_ErrorMsg = "Open Device Error";
				this.FullProgress();
				return;
			default:
				this.m_ErrorCode = 1008u;
				this.m_ErrorMsg = "Not support this model";
				this.FullProgress();
				return;
			}
		}
		/// <summary>
		/// The finally always calls base.Dispose(true) when disposing, and the return skips the
		/// base.Dispose(false) call that follows.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.DisposeManagedResources();
					return;
				}
				finally
				{
					base.Dispose(true);
				}
			}
			base.Dispose(false);
		}
	}
}
