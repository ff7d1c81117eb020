/*
 * A test item that asks the operator for a barcode through a BarCodeRead form and passes when a
 * non-empty code comes back. Each constructor calls SetupDesc, which sets the display names, the
 * pass limits and, for sub type 0, the default "length;countdown" settings string. Execute parses
 * that string into m_BarCodeLength and m_UseCountdown, shows the form, and waits until the form is
 * disposed. It then stores the code in m_BarCode, sets the result, error code and test state, and
 * raises the stop event. If CheckModel returns a positive value, Execute reports error 1001 and
 * shows no form.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows.Forms;

using pelrevan;
using BriteFen;


namespace testprogram.testitem
{
	public class BarCodeInfo : TestItem
	{
		public int m_BarCodeLength;
		public int m_UseCountdown;
		public string m_BarCode;
		/// <summary>
		/// Each constructor runs SetupDesc after the base constructor and, if it throws, disposes
		/// the base before rethrowing, so a half-built item does not keep its base resources.
		/// </summary>
		public BarCodeInfo(TestItem p_TestItem) : base(p_TestItem)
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
		public BarCodeInfo(uint p_SubType, TestItem p_TestItem) : base(p_SubType, p_TestItem)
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
		public BarCodeInfo(uint p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice) : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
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
		public BarCodeInfo(uint p_SubType, int p_Position, string p_TestName) : base(p_SubType, p_Position, p_TestName)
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
		public BarCodeInfo(uint p_SubType, int p_Position) : base(p_SubType, p_Position)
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
		public BarCodeInfo(uint p_SubType) : base(p_SubType)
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
			Module1.ConsoleShow("BarCodeInfo::SetupDesc()");
			this.m_XML_TestType = "BarCodeInfo";
			// This tests the m_SubType already stored on the instance before p_SubType is
			// assigned, so the defaults depend on the value set by the base constructor.
			if (this.m_SubType == 0u)
			{
				this.m_XML_TestName = "Get BarCode";
				this.m_Description = "Get BarCode.";
				this.m_Type = "BarCodeInfo\t: Get BarCode";
				// The default settings are a barcode length of 19 and no countdown.
				this.m_StrValue = "19;0";
			}
			this.m_SubType = p_SubType;
			this.m_enConsole = true;
			this.m_enLog = true;
			this.m_HighLimit = 1.0;
			this.m_LowLimit = 0.0;
		}
		public override void Execute()
		{
			Module1.ConsoleShow("BarCodeInfo::Execute()");
			this.ResetProgress(1, 14);
			this.m_ErrorCode = 0u;
			this.m_ErrorMsg = "";
			this.SetProgress(1, 100);
			int result;
			// A positive CheckModel value selects case 1, and zero or a negative value selects
			// case 0, which runs the barcode read.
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
				BarCodeRead barCodeRead = null;
				string[] fields = null;
				char[] separator = new char[]
				{
					';'
				};
				// For example, "19;1" gives length 19 and countdown 1, while "abc" gives length 0
				// and countdown 0.
				fields = this.StrValue.Split(separator);
				// A missing or non-numeric field falls back to 0.
				if (fields.Length > 0)
				{
					if (!int.TryParse(fields[0], out this.m_BarCodeLength))
					{
						this.m_BarCodeLength = 0;
					}
				}
				else
				{
					this.m_BarCodeLength = 0;
				}
				if (fields.Length > 1)
				{
					if (!int.TryParse(fields[1], out this.m_UseCountdown))
					{
						this.m_UseCountdown = 0;
					}
				}
				else
				{
					this.m_UseCountdown = 0;
				}
				barCodeRead = new BarCodeRead(this.m_BarCodeLength, this.m_UseCountdown);
				barCodeRead.Show();
				barCodeRead.Activate();
				// This polls the message loop until the user closes the barcode form, which blocks
				// this call without blocking the UI.
				while (!barCodeRead.IsDisposed)
				{
					Application.DoEvents();
				}
				// The code is read from the form object after the form has been disposed, so it
				// relies on the form still holding sBarCode at that point.
				this.m_BarCode = barCodeRead.sBarCode;
				// An empty barcode fails with result 999, and any non-empty barcode passes.
				if (this.m_BarCode.Length <= 0)
				{
					this.m_Result = 999.0;
					this.m_ErrorCode = 1000u;
					this.m_ErrorMsg = "Get Barcode Error";
					this.m_TestState = t_TState.TS_Fail;
				}
				else
				{
					this.m_Result = 100.0;
					this.m_TestState = t_TState.TS_Pass;
				}
				this.FullProgress();
				// Only the barcode path raises the stop event; the error cases below set the code,
				// message and full progress but leave m_TestState and m_Result unchanged.
				this.raise_EventStopRun(this, EventArgs.Empty);
				return;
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
		/// The return inside the try skips the base.Dispose(false) call below, and the finally
		/// still runs base disposal even if DisposeManagedResources throws.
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
