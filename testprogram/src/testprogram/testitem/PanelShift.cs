/*
 * Runs panel-shift calibration test items that compare target points with touch-panel or entered
 * positions and fit an affine correction. SetupDesc sets the texts and defaults for the subtype.
 * Execute starts the debug interface, runs InverseEdge or MeasureSpot, and maps a result of 100 to
 * a pass. startSequence gathers data for one spot, either live HID touches while a cross is drawn
 * or edge offsets entered in a dialog. computeCoefficients turns m_TargetedXY and m_AveragedXY
 * into the A matrix, the B offsets and an angle by least squares, using inverseMatrix for the 3x3
 * inverse.
 */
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
		/// Target points in the touch scale, where 32767 spans the panel width or height;
		/// computeCoefficients reads the first spotCount entries and edge mode indexes them by
		/// spot.
		/// </summary>
		public System.Drawing.Point[] m_TargetedXY;
		/// <summary>
		/// Edge mode writes only element 0, which is the current spot's target shifted by the
		/// dialog offset.
		/// </summary>
		public System.Drawing.Point[] m_ReceivedXY;
		/// <summary>
		/// Averaged measured position per spot, with column 0 for X and column 1 for Y, in the same
		/// 0..32767 scale as the targets.
		/// </summary>
		public double[,] m_AveragedXY;
		/// <summary>
		/// m_A00, m_A01, m_A10 and m_A11 form the 2x2 linear part of the fitted map from measured
		/// to target positions in panel units; m_B0 and m_B1 are its offsets rescaled to the 32767
		/// scale and clamped to the short range.
		/// </summary>
		public float m_A00;
		public float m_A01;
		public float m_A10;
		public float m_A11;
		public short m_B0;
		public short m_B1;
		/// <summary>
		/// Rotation in degrees, taken as the arctangent of m_A10 over m_A11.
		/// </summary>
		public float m_Angle;
		/// <summary>
		/// In live mode this count is compared against six times m_NbOfTouchPerSpot; edge mode sets
		/// it to 1.
		/// </summary>
		public ushort m_TouchesReceived;
		public ushort m_SpotIndex;
		public ushort m_NbOfTouchPerSpot;
		/// <summary>
		/// Wait before collection in live mode, multiplied by 1000 to get Module1.clock units; it
		/// is parsed from the second field of m_StrValue in subtype 0.
		/// </summary>
		public uint m_PrepareTime;
		/// <summary>
		/// Resolved point-file path for the edge subtypes, passed to PSEdgeForm; it is "0" when
		/// none is given.
		/// </summary>
		public string m_PointTxtFile;
		/// <summary>
		/// When set, each edge offset gets plus or minus 2 on both axes, with the signs chosen per
		/// corner spot.
		/// </summary>
		public bool m_Exp2mm;
		private FullScreen m_FullScreen;
		private PSEdgeForm m_PSEdgeForm;
		/// <summary>
		/// Either flag ends the live-touch loop in startSequence; stopSequence sets m_TestCanceled.
		/// </summary>
		private bool m_SequenceFinished;
		private bool m_TestCanceled;
		private string m_Message;
		private IntPtr m_WindowHandle;
		private int m_TP_Width;
		private int m_TP_Height;
		/// <summary>
		/// Each constructor calls SetupDesc after the base setup. If SetupDesc throws, the base is
		/// disposed with disposing true and the exception is rethrown, so the base is released
		/// before the exception leaves the constructor.
		/// </summary>
		public PanelShift(TestItem p_TestItem) : base(p_TestItem)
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
		/// <summary>
		/// Only this overload stores a window handle before SetupDesc.
		/// </summary>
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
		/// <summary>
		/// Releases the full-screen form if one exists; m_PSEdgeForm is disposed in startSequence
		/// instead.
		/// </summary>
		private void DisposeManagedResources()
		{
			if (this.m_FullScreen != null)
			{
				this.m_FullScreen.Dispose();
			}
		}
		/// <summary>
		/// Subtypes 0, 1 and 2 get their own texts; any other value gets the flash-writing panel
		/// shift description.
		/// </summary>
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
			// With the default "0;0", subtype 0 reads mode 0 (three spots) with no prepare time,
			// while the other subtypes take "0" as the point file name.
			this.m_StrValue = "0;0";
			this.m_SubType = p_SubType;
			this.m_enConsole = true;
			this.m_enLog = true;
			// 150 touches per spot means live collection stops at 900 received touches.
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
			// A positive CheckModel result selects error 1001.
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
				// Subtype 2 inverts stored calibration values; subtypes 0, 1 and any other value
				// go through MeasureSpot.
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
				// Only an exact result of 100 counts as a pass, and m_Result is then cleared to 0.
				if (this.m_Result == 100.0)
				{
					this.m_TestState = t_TState.TS_Pass;
				}
				else
				{
					this.m_TestState = t_TState.TS_Fail;
				}
				this.m_Result = 0.0;
				if (!r)
				{
					this.m_SelsatiaDevice.ControllerStopDebugInterface();
				}
				this.FullProgress();
				this.raise_EventStopRun(this, EventArgs.Empty);
				return;
			// On this path no debug interface is started and no run events are raised; only the
			// progress is filled.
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
		/// Edge mode (spotCount == 4) takes offsets from the dialog instead of live touches and fills
		/// only m_ReceivedXY[0].
		/// </summary>
		private void startSequence(ushort p_SpotIndex)
		{
			Module1.ConsoleShow("PanelShift::startSequence()");
			ushort spotCount = 0;
			string[] fields = null;
			string[] edgeFields = null;
			this.m_PrepareTime = 0u;
			this.m_PointTxtFile = "0";
			this.m_Exp2mm = false;
			// Subtype 0 reads "mode;prepare time", so "1;3" gives spotCount 1 and m_PrepareTime 3;
			// a first field of 4 also selects edge mode here.
			if (this.m_SubType == 0u)
			{
				if (this.m_StrValue.Length > 0)
				{
					char[] separator = new char[]
					{
						';'
					};
					fields = this.m_StrValue.Split(separator);
					if (fields.Length > 0 && fields[0].Length > 0)
					{
						spotCount = (ushort)Convert.ToInt16(fields[0]);
					}
					if (fields.Length > 1 && fields[1].Length > 0)
					{
						this.m_PrepareTime = (uint)Convert.ToInt32(fields[1]);
					}
				}
			}
			else
			{
				// All other subtypes use edge mode and read "point file;flag", where a flag of 1
				// enables m_Exp2mm.
				spotCount = 4;
				if (this.m_StrValue.Length > 0)
				{
					char[] separator2 = new char[]
					{
						';'
					};
					edgeFields = this.m_StrValue.Split(separator2);
					if (edgeFields.Length > 0 && edgeFields[0].Length > 0)
					{
						int colonIndex = 0;
						int slashIndex = 0;
						string pointFile = edgeFields[0];
						colonIndex = pointFile.IndexOf(":");
						// A path with no drive colon is joined to the current path, and a
						// separator is added unless the path starts with one.
						if (colonIndex == -1)
						{
							slashIndex = pointFile.IndexOf("\\");
							if (slashIndex != 0)
							{
								this.m_PointTxtFile = Module1.GetCurrentPath() + "\\" + edgeFields[0];
							}
							else
							{
								this.m_PointTxtFile = Module1.GetCurrentPath() + edgeFields[0];
							}
						}
						else
						{
							this.m_PointTxtFile = Module1.AppendCurrentPath(edgeFields[0]);
						}
					}
					if (edgeFields.Length > 1 && edgeFields[1].Length > 0 && Convert.ToInt32(edgeFields[1]) == 1)
					{
						this.m_Exp2mm = true;
					}
				}
			}
			if (spotCount == 4)
			{
				// The dialog is shown only for spot 0; later spots reuse the offsets held in
				// m_PSEdgeForm.
				if (p_SpotIndex == 0)
				{
					this.m_PSEdgeForm = new PSEdgeForm(this.m_PointTxtFile);
					if (this.m_PSEdgeForm.ShowDialog() == DialogResult.Cancel)
					{
						this.m_TestCanceled = true;
					}
					if (this.m_PSEdgeForm != null)
					{
						this.m_PSEdgeForm.Dispose();
					}
					Application.DoEvents();
				}
				// Escape in the dialog sets m_PressEsc, which cancels the test.
				if (!this.m_PSEdgeForm.m_PressEsc)
				{
					this.m_TouchesReceived = 1;
					float dx;
					float dy;
					// Spot index 3 takes DX2/DY2 and the remaining index, 2, takes DX3/DY3. With
					// m_Exp2mm each corner gets its own signs, so spot 1 with DX1 = 0.5 gives dx =
					// -1.5.
					if (p_SpotIndex == 0)
					{
						dx = this.m_PSEdgeForm.DX0;
						dy = this.m_PSEdgeForm.DY0;
						if (this.m_Exp2mm)
						{
							dx = (float)(dx + 2.0);
							dy = (float)(dy + 2.0);
						}
					}
					else if (p_SpotIndex == 1)
					{
						dx = this.m_PSEdgeForm.DX1;
						dy = this.m_PSEdgeForm.DY1;
						if (this.m_Exp2mm)
						{
							dx = (float)(dx - 2.0);
							dy = (float)(dy + 2.0);
						}
					}
					else if (p_SpotIndex == 3)
					{
						dx = this.m_PSEdgeForm.DX2;
						dy = this.m_PSEdgeForm.DY2;
						if (this.m_Exp2mm)
						{
							dx = (float)(dx + 2.0);
							dy = (float)(dy - 2.0);
						}
					}
					else
					{
						dx = this.m_PSEdgeForm.DX3;
						dy = this.m_PSEdgeForm.DY3;
						if (this.m_Exp2mm)
						{
							dx = (float)(dx - 2.0);
							dy = (float)(dy - 2.0);
						}
					}
					// Offsets are scaled to the 32768 touch scale: with a width of 100 and dx of
					// 1.5, dx becomes 491.52, which rounds to 492 and is added to the target X. If
					// the conversion throws, for example on an infinite value from a zero width,
					// the target is used unchanged.
					try
					{
						dx = (float)(dx * 32768.0 / m_TP_Width);
						dy = (float)(dy * 32768.0 / m_TP_Height);
						this.m_ReceivedXY[0].X = this.m_TargetedXY[p_SpotIndex].X + Convert.ToInt32(dx);
						this.m_ReceivedXY[0].Y = this.m_TargetedXY[p_SpotIndex].Y + Convert.ToInt32(dy);
					}
					catch (Exception)
					{
						this.m_ReceivedXY[0].X = this.m_TargetedXY[p_SpotIndex].X;
						this.m_ReceivedXY[0].Y = this.m_TargetedXY[p_SpotIndex].Y;
					}
				}
				else
				{
					this.m_TestCanceled = true;
				}
				return;
			}
			// Live mode clears the overlay and draws the cross at the current target. It then
			// waits for touch data until enough touches arrive, the test is canceled, or the
			// timeout passes.
			this.m_FullScreen.trackedTouchesGfx.Clear(Color.Empty);
			Application.DoEvents();
			this.m_FullScreen.drawCross(this.m_TargetedXY[p_SpotIndex]);
			this.m_TouchesReceived = 0;
			// The handler is attached only for this loop and detached after it, so CatchTouch
			// receives data only while this spot is being collected.
			this.m_SelsatiaDevice.m_HidTouch.EventNewData += this.CatchTouch;
			// The collection timeout is 10000 Module1.clock units, and the prepare phase lasts
			// m_PrepareTime × 1000 units.
			int timeout = Module1.clock() + 10000;
			int prepareEnd = Module1.clock() + (int)(this.m_PrepareTime * 1000u);
			bool collecting = true;
			// With a prepare time, collection waits until that time ends or more than one touch
			// has arrived, and the 10000-unit timeout restarts at that point; with zero,
			// collection starts at once.
			if (this.m_PrepareTime > 0u)
			{
				collecting = false;
			}
			while (!this.m_TestCanceled && !this.m_SequenceFinished)
			{
				// Finishing is only flagged here, so the loop exits at its next condition check.
				if (m_TouchesReceived >= this.m_NbOfTouchPerSpot * 6)
				{
					this.m_SequenceFinished = true;
				}
				if (collecting)
				{
					if (Module1.clock() > timeout)
					{
						break;
					}
				}
				else if (Module1.clock() > prepareEnd || this.m_TouchesReceived > 1)
				{
					timeout = Module1.clock() + 10000;
					collecting = true;
				}
				// DoEvents keeps the form processing messages while this loop polls.
				Application.DoEvents();
			}
			this.m_SelsatiaDevice.m_HidTouch.EventNewData -= this.CatchTouch;
		}
		/// <summary>
		/// Event handler that only requests cancellation; the waiting loop sees it on its next
		/// pass.
		/// </summary>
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
		/// <summary>
		/// Least-squares fit of target = A · measured + B over all spots. With M as the 3xN
		/// measured matrix and T as the 2xN targets, it computes T · Mᵀ · (M · Mᵀ)⁻¹ and returns
		/// false when M · Mᵀ cannot be inverted.
		/// </summary>
		private bool computeCoefficients()
		{
			Module1.ConsoleShow("PanelShift::computeCoefficients()");
			ushort spotMode = 0;
			this.m_PrepareTime = 0u;
			this.m_PointTxtFile = "0";
			this.m_Exp2mm = false;
			string[] fields = null;
			string[] edgeFields = null;
			if (this.m_SubType == 0u)
			{
				if (this.m_StrValue.Length > 0)
				{
					char[] separator = new char[]
					{
						';'
					};
					fields = this.m_StrValue.Split(separator);
					if (fields.Length > 0 && fields[0].Length > 0)
					{
						spotMode = (ushort)Convert.ToInt16(fields[0]);
					}
					if (fields.Length > 1 && fields[1].Length > 0)
					{
						this.m_PrepareTime = (uint)Convert.ToInt32(fields[1]);
					}
				}
			}
			else
			{
				spotMode = 4;
				if (this.m_StrValue.Length > 0)
				{
					char[] separator2 = new char[]
					{
						';'
					};
					edgeFields = this.m_StrValue.Split(separator2);
					if (edgeFields.Length > 0 && edgeFields[0].Length > 0)
					{
						int colonIndex = 0;
						int slashIndex = 0;
						string pointFile = edgeFields[0];
						colonIndex = pointFile.IndexOf(":");
						// A name with no colon is joined to the current path, and a backslash is
						// added only when the name contains none.
						if (colonIndex == -1)
						{
							slashIndex = pointFile.IndexOf("\\");
							if (slashIndex == -1)
							{
								this.m_PointTxtFile = Module1.GetCurrentPath() + "\\" + edgeFields[0];
							}
							else
							{
								this.m_PointTxtFile = Module1.GetCurrentPath() + edgeFields[0];
							}
						}
						else
						{
							this.m_PointTxtFile = Module1.AppendCurrentPath(edgeFields[0]);
						}
					}
					if (edgeFields.Length > 1 && edgeFields[1].Length > 0 && Convert.ToInt32(edgeFields[1]) == 1)
					{
						this.m_Exp2mm = true;
					}
				}
			}
			// Mode 0 uses 3 spots, 1 uses 5, 2 uses 9 and 4 uses 4. Any other mode leaves 0 spots,
			// so the normal matrix is all zero and the method returns false.
			ushort spotCount = 0;
			if (spotMode == 0)
			{
				spotCount = 3;
			}
			else if (spotMode == 1)
			{
				spotCount = 5;
			}
			else if (spotMode == 2)
			{
				spotCount = 9;
			}
			else if (spotMode == 4)
			{
				spotCount = 4;
			}
			// targets holds the target points as [all X, all Y], measured holds the measured points as a
			// 3xN matrix with a row of ones, and measuredT is its transpose.
			double[] targets = new double[(spotCount * 2)];
			double[] measured = new double[(spotCount * 3)];
			double[] measuredT = new double[(spotCount * 3)];
			double[] normalInverse = new double[9];
			double[] normal = new double[9];
			double[] pseudoInverse = new double[(spotCount * 3)];
			double[] coefficients = new double[6];
			// Targets and measurements are converted from the 0..32767 scale to panel units; for
			// example, X 16383 with a width of 200 gives about 100.
			for (int i = 0; i < spotCount; i++)
			{
				targets[i] = Convert.ToDouble(this.m_TargetedXY[i].X) / 32767.0 * m_TP_Width;
				targets[spotCount + i] = Convert.ToDouble(this.m_TargetedXY[i].Y) / 32767.0 * m_TP_Height;
			}
			for (int i = 0; i < spotCount; i++)
			{
				measured[i] = this.m_AveragedXY[i, 0] / 32767.0 * m_TP_Width;
				measured[i + spotCount] = this.m_AveragedXY[i, 1] / 32767.0 * m_TP_Height;
				measured[i + spotCount * 2] = 1.0;
			}
			// measuredT[j + k*3] holds row k, column j of the N x 3 transpose.
			for (int j = 0; j < 3; j++)
			{
				for (int k = 0; k < spotCount; k++)
				{
					measuredT[j + k * 3] = measured[j * spotCount + k];
				}
			}
			// normal is M · Mᵀ, a symmetric 3x3 matrix, so row-major and column-major storage give
			// the same values to inverseMatrix.
			for (int j = 0; j < 3; j++)
			{
				for (int k = 0; k < 3; k++)
				{
					normal[k + j * 3] = 0.0;
					for (int i = 0; i < spotCount; i++)
					{
						normal[k + j * 3] += measured[i + j * spotCount] * measuredT[k + i * 3];
					}
				}
			}
			bool result;
			// inverseMatrix overwrites normal in place while it builds normalInverse.
			if (!this.inverseMatrix(normal, normalInverse, 3))
			{
				result = false;
			}
			else
			{
				for (int j = 0; j < spotCount; j++)
				{
					for (int k = 0; k < 3; k++)
					{
						pseudoInverse[k + j * 3] = 0.0;
						for (int i = 0; i < 3; i++)
						{
							pseudoInverse[k + j * 3] += measuredT[i + j * 3] * normalInverse[k + i * 3];
						}
					}
				}
				// coefficients is a 2x3 row-major result: entries 0, 1 and 2 are A00, A01 and B0
				// for X, and entries 3, 4 and 5 are A10, A11 and B1 for Y.
				for (int m = 0; m < 2; m++)
				{
					for (int n = 0; n < 3; n++)
					{
						coefficients[n + m * 3] = 0.0;
						for (int i = 0; i < spotCount; i++)
						{
							coefficients[n + m * 3] += targets[i + m * spotCount] * pseudoInverse[n + i * 3];
						}
					}
				}
				this.m_A00 = Convert.ToSingle(coefficients[0]);
				this.m_A01 = Convert.ToSingle(coefficients[1]);
				this.m_A10 = Convert.ToSingle(coefficients[3]);
				this.m_A11 = Convert.ToSingle(coefficients[4]);
				// Offsets go back to the 32767 scale and are clamped, so 40000 becomes 32767 and
				// -40000 becomes -32768.
				coefficients[2] = Convert.ToInt32(coefficients[2] * 32767.0 / m_TP_Width);
				if (coefficients[2] > 32767.0)
				{
					this.m_B0 = 32767;
				}
				else if (coefficients[2] < -32768.0)
				{
					this.m_B0 = -32768;
				}
				else
				{
					this.m_B0 = Convert.ToInt16(coefficients[2]);
				}
				coefficients[5] = Convert.ToInt32(coefficients[5] * 32767.0 / m_TP_Height);
				if (coefficients[5] > 32767.0)
				{
					this.m_B1 = 32767;
				}
				else if (coefficients[5] < -32768.0)
				{
					this.m_B1 = -32768;
				}
				else
				{
					this.m_B1 = Convert.ToInt16(coefficients[5]);
				}
				// 57.2957... is degrees per radian, so m_Angle is in degrees.
				this.m_Angle = Convert.ToSingle(57.29577951308232 * Math.Atan(m_A10 / (double)this.m_A11));
				result = true;
			}
			return result;
		}
		/// <summary>
		/// Gauss-Jordan inversion of a dim x dim matrix, with element (row r, column c) stored at r
		/// + c*dim. p_Mat1 is reduced in place toward the identity, and p_Mat2 receives the
		/// inverse.
		/// </summary>
		private bool inverseMatrix(double[] p_Mat1, double[] p_Mat2, int dim)
		{
			Module1.ConsoleShow("PanelShift::inverseMatrix()");
			double[] matrix = p_Mat1;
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
				double pivot = matrix[i + i * dim];
				int rowsAdded = 0;
				// A pivot below 1e-9 is repaired by adding the following rows to row i, one more
				// each pass. If the rows run out, the matrix is treated as singular and false is
				// returned.
				while (Math.Abs(pivot) < 1E-09)
				{
					rowsAdded++;
					if (i + rowsAdded >= dim)
					{
						return false;
					}
					for (int j = 0; j < dim; j++)
					{
						// Adding stops when the source index would pass the end of the array.
						if (i + rowsAdded + j * dim >= matrix.Length)
						{
							break;
						}
						matrix[i + j * dim] += matrix[i + rowsAdded + j * dim];
						p_Mat2[i + j * dim] += p_Mat2[i + rowsAdded + j * dim];
					}
					pivot = matrix[i + i * dim];
				}
				if (pivot == 0.0)
				{
					return false;
				}
				// Row i is scaled so its pivot becomes 1, and column i is then cleared from every
				// other row, with the same operations applied to p_Mat2.
				for (int k = 0; k < dim; k++)
				{
					matrix[i + k * dim] /= pivot;
					p_Mat2[i + k * dim] /= pivot;
				}
				for (int l = 0; l < dim; l++)
				{
					double factor = matrix[l + i * dim];
					if (l != i)
					{
						for (int m = 0; m < dim; m++)
						{
							matrix[l + m * dim] -= factor * matrix[i + m * dim];
							p_Mat2[l + m * dim] -= factor * p_Mat2[i + m * dim];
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
		/// Managed resources are released first, and the finally block disposes the base even if
		/// that throws. With disposing false, only the base runs.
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
