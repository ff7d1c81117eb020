using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using pelrevan;
using BriteFen;


namespace testprogram.testitem
{
	public partial class PanelShift : TestItem
	{
		/// <summary>
		/// Target spot positions in device units on a 0..32767 scale. In edge mode index 3 is read
		/// from DX2/DY2 and index 2 from DX3/DY3.
		/// </summary>
		public System.Drawing.Point[] m_TargetedXY;
		public System.Drawing.Point[] m_ReceivedXY;
		/// <summary>
		/// Per-spot mean touch position, with column 0 holding X and column 1 holding Y, on the
		/// same 0..32767 scale as m_TargetedXY.
		/// </summary>
		public double[,] m_AveragedXY;
		public float m_A00;
		public float m_A01;
		public float m_A10;
		public float m_A11;
		public short m_B0;
		public short m_B1;
		public float m_Angle;
		public ushort m_TouchesReceived;
		public ushort m_SpotIndex;
		/// <summary>
		/// The capture loop ends after six times this many touch reports, so 150 gives 900 reports
		/// per spot.
		/// </summary>
		public ushort m_NbOfTouchPerSpot;
		public uint m_PrepareTime;
		public string m_PointTxtFile;
		public bool m_Exp2mm;
		private FullScreen m_FullScreen;
		private PSEdgeForm m_PSEdgeForm;
		private bool m_SequenceFinished;
		private bool m_TestCanceled;
		private string m_Message;
		private IntPtr m_WindowHandle;
		private int m_TP_Width;
		private int m_TP_Height;
		/// <summary>
		/// Each constructor runs SetupDesc and, if it throws, disposes the base before rethrowing,
		/// so a half-built item does not keep its base resources.
		/// </summary>
		public PanelShift(TestItem p_TestItem) : base(p_TestItem)
		{
			try
			{
				this.SetupDesc((uint)p_TestItem.SubType);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}
		public PanelShift(uint p_SubType, TestItem p_TestItem) : base(p_SubType, p_TestItem)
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
		public PanelShift(uint p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice, IntPtr p_WindowHandle) : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
		{
			try
			{
				this.m_WindowHandle = p_WindowHandle;
				this.SetupDesc(p_SubType);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}
		public PanelShift(uint p_SubType, int p_Position, string p_TestName, SelsatiaDevice p_SelsatiaDevice) : base(p_SubType, p_Position, p_TestName, p_SelsatiaDevice)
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
		public PanelShift(uint p_SubType, int p_Position, string p_TestName) : base(p_SubType, p_Position, p_TestName)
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
		public PanelShift(uint p_SubType, int p_Position) : base(p_SubType, p_Position)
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
		public PanelShift(uint p_SubType) : base(p_SubType)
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
			if (this.m_FullScreen != null)
			{
				this.m_FullScreen.Dispose();
			}
		}
		public void SetupDesc(uint p_SubType)
		{
			Module1.ConsoleShow("PanelShift::SetupDesc()");
			this.m_XML_TestType = "PanelShift";
			if (p_SubType == 0u)
			{
				this.m_XML_TestName = "Measure Spots";
				this.m_Type = "Panel Shift\t: Measure Spots";
				this.m_Description = "Measure Spots test is intended to measure a possible shift between the display panel and the touch panel. Results will be displayed, and written to the device RAM.";
			}
			else if (p_SubType == 1u)
			{
				this.m_XML_TestName = "Measure Edge Corner";
				this.m_Type = "Panel Shift\t: Measure Edge Corner";
				this.m_Description = "Measure Edge Corner test is intended to compute four edge corner between the display panel and the touch panel. Results will be displayed, and written to the device RAM.";
			}
			else if (p_SubType == 2u)
			{
				this.m_XML_TestName = "Inverse Edge Corner";
				this.m_Type = "Panel Shift\t: Inverse Edge Corner";
				this.m_Description = "Inverse Edge Corner test is intended to inverse CALIBRATION_A[n], CALIBRATION_B[n] to four edge corner values.";
			}
			else
			{
				this.m_XML_TestName = "Panel Shift";
				this.m_Type = "Panel Shift\t: Measure, apply, and write to flash";
				this.m_Description = "Panel Shift test is intended to measure a possible shift between the display panel and the touch panel. Results will be displayed, written to the device RAM, and in the flash.";
			}
			// The format is "spot mode;prepare seconds" for sub type 0, and "point file;1 to add 2
			// mm" for the other sub types.
			this.m_StrValue = "0;0";
			this.m_SubType = p_SubType;
			this.m_enConsole = true;
			this.m_enLog = true;
			this.m_NbOfTouchPerSpot = 150;
		}
		public override void Execute()
		{
			Module1.ConsoleShow("PanelShift::Execute()");
			this.ResetProgress(1, 14);
			this.m_ErrorCode = 0u;
			this.m_ErrorMsg = "";
			this.SetProgress(1, 100);
			int result;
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
				// The flag is read and then cleared, and the debug interface is stopped at the end
				// only when it was not open before.
				bool r = this.m_SelsatiaDevice.DebugInterfaceOpen;
				this.m_SelsatiaDevice.DebugInterfaceOpen = false;
				this.m_SelsatiaDevice.ControllerStartDebugInterface();
				this.raise_EventStartRun(this, EventArgs.Empty);
				if (this.m_SubType == 2u)
				{
					this.SetRichText("Inverse Edge Corner from Flash ...", true);
					this.m_Result = this.InverseEdge();
				}
				else
				{
					if (this.m_SubType == 1u)
					{
						this.SetRichText("Compute Edge Corner and Write to Flash ...", true);
					}
					else
					{
						this.SetRichText("Measure spot and Write to Flash ...", true);
					}
					this.m_Result = this.MeasureSpot();
				}
				if (this.m_Result == 100.0)
				{
					this.m_TestState = t_TState.PASSED;
				}
				else
				{
					this.m_TestState = t_TState.FAILED;
				}
				// The pass or fail state is already stored, so the numeric result is reset to zero
				// before reporting.
				this.m_Result = 0.0;
				if (!r)
				{
					this.m_SelsatiaDevice.ControllerStopDebugInterface();
				}
				this.FullProgress();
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
		/// Edge mode (num == 4) takes offsets from the dialog instead of live touches and fills
		/// only m_ReceivedXY[0].
		/// </summary>
		private void startSequence(ushort p_SpotIndex)
		{
			Module1.ConsoleShow("PanelShift::startSequence()");
			ushort num = 0;
			string[] array = null;
			string[] array2 = null;
			string text = null;
			string text2 = null;
			this.m_PrepareTime = 0u;
			this.m_PointTxtFile = "0";
			this.m_Exp2mm = false;
			if (this.m_SubType == 0u)
			{
				if (this.m_StrValue.Length > 0)
				{
					text = this.m_StrValue;
					char[] separator = new char[]
					{
						';'
					};
					array = text.Split(separator);
					if (array.Length > 0 && array[0].Length > 0)
					{
						num = (ushort)Convert.ToInt16(array[0]);
					}
					if (array.Length > 1 && array[1].Length > 0)
					{
						this.m_PrepareTime = (uint)Convert.ToInt32(array[1]);
					}
				}
			}
			else
			{
				// Every sub type other than 0 uses the four edge corners.
				num = 4;
				if (this.m_StrValue.Length > 0)
				{
					text2 = this.m_StrValue;
					char[] separator2 = new char[]
					{
						';'
					};
					array2 = text2.Split(separator2);
					if (array2.Length > 0 && array2[0].Length > 0)
					{
						int num2 = 0;
						int num3 = 0;
						string text3 = array2[0];
						num2 = text3.IndexOf(":");
						// A path with no drive colon is joined to the current path, and a
						// separator is added unless the path starts with one.
						if (num2 == -1)
						{
							num3 = text3.IndexOf("\\");
							if (num3 != 0)
							{
								this.m_PointTxtFile = Module1.GetCurrentPath() + "\\" + array2[0];
							}
							else
							{
								this.m_PointTxtFile = Module1.GetCurrentPath() + array2[0];
							}
						}
						else
						{
							this.m_PointTxtFile = Module1.AppendCurrentPath(array2[0]);
						}
					}
					if (array2.Length > 1 && array2[1].Length > 0 && Convert.ToInt32(array2[1]) == 1)
					{
						this.m_Exp2mm = true;
					}
				}
			}
			if (num == 4)
			{
				// The dialog is shown only for the first spot. Later spots read the stored DX/DY
				// values from the same form object after it has been disposed.
				if (p_SpotIndex == 0)
				{
					this.m_PSEdgeForm = new PSEdgeForm(this.m_PointTxtFile);
					if (this.m_PSEdgeForm.ShowDialog() == DialogResult.Cancel)
					{
						this.m_TestCanceled = true;
					}
					if (this.m_PSEdgeForm != null)
					{
						((IDisposable)this.m_PSEdgeForm).Dispose();
					}
					Application.DoEvents();
				}
				if (!this.m_PSEdgeForm.m_PressEsc)
				{
					this.m_TouchesReceived = 1;
					float num7;
					float num4;
					if (p_SpotIndex == 0)
					{
						num7 = this.m_PSEdgeForm.DX0;
						num4 = this.m_PSEdgeForm.DY0;
						// The 2 mm widening is applied outward from each corner, so its sign
						// depends on which corner the spot is.
						if (this.m_Exp2mm)
						{
							num7 = (float)(num7 + 2.0);
							num4 = (float)(num4 + 2.0);
						}
					}
					else if (p_SpotIndex == 1)
					{
						num7 = this.m_PSEdgeForm.DX1;
						num4 = this.m_PSEdgeForm.DY1;
						if (this.m_Exp2mm)
						{
							num7 = (float)(num7 - 2.0);
							num4 = (float)(num4 + 2.0);
						}
					}
					else if (p_SpotIndex == 3)
					{
						num7 = this.m_PSEdgeForm.DX2;
						num4 = this.m_PSEdgeForm.DY2;
						if (this.m_Exp2mm)
						{
							num7 = (float)(num7 + 2.0);
							num4 = (float)(num4 - 2.0);
						}
					}
					else
					{
						num7 = this.m_PSEdgeForm.DX3;
						num4 = this.m_PSEdgeForm.DY3;
						if (this.m_Exp2mm)
						{
							num7 = (float)(num7 - 2.0);
							num4 = (float)(num4 - 2.0);
						}
					}
					try
					{
						// Millimetres are converted to device units. For example, 1.5 mm on a 100
						// mm wide panel gives 1.5*32768/100, about 492 units.
						num7 = (float)(num7 * 32768.0 / (float)this.m_TP_Width);
						num4 = (float)(num4 * 32768.0 / (float)this.m_TP_Height);
						this.m_ReceivedXY[0].X = this.m_TargetedXY[(int)p_SpotIndex].X + Convert.ToInt32(num7);
						this.m_ReceivedXY[0].Y = this.m_TargetedXY[(int)p_SpotIndex].Y + Convert.ToInt32(num4);
					}
					catch (Exception)
					{
						this.m_ReceivedXY[0].X = this.m_TargetedXY[(int)p_SpotIndex].X;
						this.m_ReceivedXY[0].Y = this.m_TargetedXY[(int)p_SpotIndex].Y;
					}
				}
				else
				{
					this.m_TestCanceled = true;
				}
				return;
			}
			this.m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);
			Application.DoEvents();
			this.m_FullScreen.drawCross(this.m_TargetedXY[(int)p_SpotIndex]);
			this.m_TouchesReceived = 0;
			this.m_SelsatiaDevice.m_HidTouch.EventNewData += this.CatchTouch;
			// The first value is a 10 s collection timeout. The second is the end of the prepare
			// window, counted from m_PrepareTime in seconds.
			int num5 = Module1.clock() + 10000;
			int num6 = Module1.clock() + (int)(this.m_PrepareTime * 1000u);
			bool flag = true;
			if (this.m_PrepareTime > 0u)
			{
				flag = false;
			}
			while (!this.m_TestCanceled && !this.m_SequenceFinished)
			{
				if ((int)this.m_TouchesReceived >= (int)(this.m_NbOfTouchPerSpot * 6))
				{
					this.m_SequenceFinished = true;
				}
				if (flag)
				{
					if (Module1.clock() > num5)
					{
						break;
					}
				}
				else if (Module1.clock() > num6 || this.m_TouchesReceived > 1)
				{
					num5 = Module1.clock() + 10000;
					flag = true;
				}
				Application.DoEvents();
			}
			// The handler is always removed, so touches from later spots do not go to this one.
			this.m_SelsatiaDevice.m_HidTouch.EventNewData -= this.CatchTouch;
		}
		private void stopSequence(object sender, EventArgs e)
		{
			Module1.ConsoleShow("PanelShift::stopSequence()");
			this.m_TestCanceled = true;
		}
		private bool checkAveragedTouches()
		{
			Module1.ConsoleShow("PanelShift::checkAveragedTouches()");
			return false;
		}
		private bool computeCoefficients()
		{
			Module1.ConsoleShow("PanelShift::computeCoefficients()");
			ushort num = Convert.ToUInt16(this.SubType);
			ushort num2 = 0;
			this.m_PrepareTime = 0u;
			this.m_PointTxtFile = "0";
			this.m_Exp2mm = false;
			string[] array = null;
			string[] array2 = null;
			if (this.m_SubType == 0u)
			{
				if (this.m_StrValue.Length > 0)
				{
					string text = this.m_StrValue;
					char[] separator = new char[]
					{
						';'
					};
					array = text.Split(separator);
					if (array.Length > 0 && array[0].Length > 0)
					{
						num2 = (ushort)Convert.ToInt16(array[0]);
					}
					if (array.Length > 1 && array[1].Length > 0)
					{
						this.m_PrepareTime = (uint)Convert.ToInt32(array[1]);
					}
				}
			}
			else
			{
				num2 = 4;
				if (this.m_StrValue.Length > 0)
				{
					string text2 = this.m_StrValue;
					char[] separator2 = new char[]
					{
						';'
					};
					array2 = text2.Split(separator2);
					if (array2.Length > 0 && array2[0].Length > 0)
					{
						int num3 = 0;
						int num4 = 0;
						string text3 = array2[0];
						num3 = text3.IndexOf(":");
						if (num3 == -1)
						{
							num4 = text3.IndexOf("\\");
							if (num4 == -1)
							{
								this.m_PointTxtFile = Module1.GetCurrentPath() + "\\" + array2[0];
							}
							else
							{
								this.m_PointTxtFile = Module1.GetCurrentPath() + array2[0];
							}
						}
						else
						{
							this.m_PointTxtFile = Module1.AppendCurrentPath(array2[0]);
						}
					}
					if (array2.Length > 1 && array2[1].Length > 0 && Convert.ToInt32(array2[1]) == 1)
					{
						this.m_Exp2mm = true;
					}
				}
			}
			// The number of spots depends on the spot mode: 0 gives 3, 1 gives 5, 2 gives 9 and 4
			// gives 4. Any other mode gives 0 spots, which leaves a zero matrix and the inversion
			// fails.
			ushort num5 = 0;
			if (num2 == 0)
			{
				num5 = 3;
			}
			else if (num2 == 1)
			{
				num5 = 5;
			}
			else if (num2 == 2)
			{
				num5 = 9;
			}
			else if (num2 == 4)
			{
				num5 = 4;
			}
			// array3 holds the targets as [all X, all Y], array4 holds the measured points as a
			// 3xN matrix with a row of ones, and array5 is its transpose.
			double[] array3 = new double[(int)(num5 * 2)];
			double[] array4 = new double[(int)(num5 * 3)];
			double[] array5 = new double[(int)(num5 * 3)];
			double[] array6 = new double[9];
			double[] array7 = new double[9];
			double[] array8 = new double[(int)(num5 * 3)];
			double[] array9 = new double[6];
			for (int i = 0; i < (int)num5; i++)
			{
				array3[i] = Convert.ToDouble(this.m_TargetedXY[i].X) / 32767.0 * (double)this.m_TP_Width;
				array3[(int)(num5 + i)] = Convert.ToDouble(this.m_TargetedXY[i].Y) / 32767.0 * (double)this.m_TP_Height;
			}
			for (int i = 0; i < (int)num5; i++)
			{
				array4[i] = this.m_AveragedXY[i, 0] / 32767.0 * (double)this.m_TP_Width;
				array4[(int)(i + num5)] = this.m_AveragedXY[i, 1] / 32767.0 * (double)this.m_TP_Height;
				array4[(int)(i + num5 * 2)] = 1.0;
			}
			for (int j = 0; j < 3; j++)
			{
				for (int k = 0; k < (int)num5; k++)
				{
					array5[j + k * 3] = array4[j * num5 + k];
				}
			}
			// This builds the normal matrix M*Mᵀ (3x3), which must be invertible, so at least
			// three points that are not all on one line are needed.
			for (int j = 0; j < 3; j++)
			{
				for (int k = 0; k < 3; k++)
				{
					array7[k + j * 3] = 0.0;
					for (int i = 0; i < (int)num5; i++)
					{
						array7[k + j * 3] += array4[i + j * num5] * array5[k + i * 3];
					}
				}
			}
			bool result;
			if (!this.inverseMatrix(array7, array6, 3))
			{
				result = false;
			}
			else
			{
				for (int j = 0; j < (int)num5; j++)
				{
					for (int k = 0; k < 3; k++)
					{
						array8[k + j * 3] = 0.0;
						for (int i = 0; i < 3; i++)
						{
							array8[k + j * 3] += array5[i + j * 3] * array6[k + i * 3];
						}
					}
				}
				for (int m = 0; m < 2; m++)
				{
					for (int n = 0; n < 3; n++)
					{
						array9[n + m * 3] = 0.0;
						for (int i = 0; i < (int)num5; i++)
						{
							array9[n + m * 3] += array3[i + m * num5] * array8[n + i * 3];
						}
					}
				}
				this.m_A00 = Convert.ToSingle(array9[0]);
				this.m_A01 = Convert.ToSingle(array9[1]);
				this.m_A10 = Convert.ToSingle(array9[3]);
				this.m_A11 = Convert.ToSingle(array9[4]);
				// The offsets are converted back to device units and clamped to the short range,
				// so an extreme fit saturates instead of throwing.
				array9[2] = Convert.ToInt32(array9[2] * 32767.0 / (double)this.m_TP_Width);
				if (array9[2] > 32767.0)
				{
					this.m_B0 = 32767;
				}
				else if (array9[2] < -32768.0)
				{
					this.m_B0 = -32768;
				}
				else
				{
					this.m_B0 = Convert.ToInt16(array9[2]);
				}
				array9[5] = Convert.ToInt32(array9[5] * 32767.0 / (double)this.m_TP_Height);
				if (array9[5] > 32767.0)
				{
					this.m_B1 = 32767;
				}
				else if (array9[5] < -32768.0)
				{
					this.m_B1 = -32768;
				}
				else
				{
					this.m_B1 = Convert.ToInt16(array9[5]);
				}
				// 57.2958 converts radians to degrees. If A11 is 0, Atan receives ±infinity and
				// gives ±90°.
				this.m_Angle = Convert.ToSingle(57.29577951308232 * Math.Atan((double)this.m_A10 / (double)this.m_A11));
				result = true;
			}
			return result;
		}
		/// <summary>
		/// This is Gauss-Jordan inversion of a column-major matrix. p_Mat1 is overwritten, and
		/// p_Mat2 receives the inverse.
		/// </summary>
		private bool inverseMatrix(double[] p_Mat1, double[] p_Mat2, int dim)
		{
			Module1.ConsoleShow("PanelShift::inverseMatrix()");
			double[] array = p_Mat1;
			for (int i = 0; i < dim; i++)
			{
				for (int j = 0; j < dim; j++)
				{
					if (i == j)
					{
						p_Mat2[i + j * dim] = 1.0;
					}
					else
					{
						p_Mat2[i + j * dim] = 0.0;
					}
				}
			}
			for (int i = 0; i < dim; i++)
			{
				double num = array[i + i * dim];
				int num2 = 0;
				// A pivot close to zero is fixed by adding later rows into this row. The method
				// returns false if no row is left to add.
				while (Math.Abs(num) < 1E-09)
				{
					num2++;
					if (i + num2 >= dim)
					{
						return false;
					}
					for (int j = 0; j < dim; j++)
					{
						if (i + num2 + j * dim >= array.Length)
						{
							break;
						}
						array[i + j * dim] += array[i + num2 + j * dim];
						p_Mat2[i + j * dim] += p_Mat2[i + num2 + j * dim];
					}
					num = array[i + i * dim];
				}
				if (num == 0.0)
				{
					return false;
				}
				for (int k = 0; k < dim; k++)
				{
					array[i + k * dim] /= num;
					p_Mat2[i + k * dim] /= num;
				}
				for (int l = 0; l < dim; l++)
				{
					double num3 = array[l + i * dim];
					if (l != i)
					{
						for (int m = 0; m < dim; m++)
						{
							array[l + m * dim] -= num3 * array[i + m * dim];
							p_Mat2[l + m * dim] -= num3 * p_Mat2[i + m * dim];
						}
					}
				}
			}
			return true;
		}
		public IntPtr WindowHandle
		{
			get
			{
				return this.m_WindowHandle;
			}
			set
			{
				this.m_WindowHandle = value;
			}
		}
		/// <summary>
		/// Base disposal always runs, even if releasing the full-screen form throws.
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
