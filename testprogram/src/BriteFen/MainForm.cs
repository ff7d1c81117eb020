/*
 * Drives a desktop test station for a USB touch controller. It opens and closes the device, works
 * out the chip family from the firmware id, runs the test program or writes a golden file, and
 * guards the advanced controls with an 8-byte password. Connecting goes through
 * CheckDeviceConnect, which calls updateModelStatus, which in turn gets the model from
 * GetChipModel and get_fwIdString. DeviceDisconnect tears the interfaces down and zeroes the ids,
 * so those methods then report no device. The handlers share state on m_SelsatiaDevice and the
 * global Module1.g_ProcessGoing, and handlers fed by m_TestProgram move onto the UI thread before
 * touching controls.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Globalization;
using pelrevan;
using testprogram;

namespace BriteFen
{
	public partial class MainForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// ThreadRun raises this event to start a test run, and CleanUp detaches CatchExecute from
        /// it. Whatever handler runs here runs on the raising thread.
        /// </summary>
        public event EventHandler EventCatchExecute;

        /// <summary>
        /// Calls every attached handler in turn on the caller's thread and returns only after the
        /// last one finishes. If no handler is attached, nothing happens.
        /// </summary>
        protected void raise_EventCatchExecute(object sender, EventArgs e)
        {
            // Copies the delegate to a local before the null check, so a handler removed in
            // between cannot cause a null call.
            EventHandler threadSafeFunctions = EventCatchExecute;
            if (!(threadSafeFunctions == null))
            {
                threadSafeFunctions(sender, e);
            }
        }

        /// <summary>
        /// Public event with its own raise helper. Its handlers run on whichever thread raises it,
        /// so a handler that touches controls must marshal itself, as CatchClickConDisconButton
        /// does.
        /// </summary>
        public event EventHandler EventCatchClickConDisconButton;

        protected void raise_EventCatchClickConDisconButton(object sender, EventArgs e)
        {
            EventHandler threadSafeFunctions = EventCatchClickConDisconButton;
            if (!(threadSafeFunctions == null))
            {
                threadSafeFunctions(sender, e);
            }
        }

        /// <summary>
        /// Connect and disconnect button. CheckDeviceConnect and DeviceDisconnect keep its text at
        /// OPEN or CLOSE to match DSP_Stopped.
        /// </summary>
        private Button StartAlgo;
        /// <summary>
        /// One-second timer, enabled from the start. CatchStartPToolRun pauses it,
        /// CatchStopPToolRun resumes it, and CleanUp disables it before detaching events.
        /// </summary>
        private System.Windows.Forms.Timer MainTimer;
        /// <summary>
        /// Owns the timer and the tooltip. CleanUp disposes it as its last step, after the device
        /// has already been released.
        /// </summary>
        private IContainer components;

        // reset sample touch monitor
        private void CatchMonitorReset(object Sender, EventArgs e)
        {
            // When called from a worker thread, the method re-enters itself on the UI thread with
            // the same arguments and blocks until that call returns.
            if (InvokeRequired)
            {
                dCatchMonitorReset d = new dCatchMonitorReset(CatchMonitorReset);
                object[] temp = { Sender, e };
                Invoke(d, temp);
            }
            else
            {
                // The reconnect is skipped while RebootDevice is 22, the value CheckDeviceConnect
                // sets after a successful check. The button handlers reset it to 0 before each
                // operation.
                if (m_SelsatiaDevice.RebootDevice != 22)
                {
                    // If the check fails, RebootDevice keeps its earlier value, so each later
                    // reset event tries to connect again.
                    CheckDeviceConnect();
                }
            }
        }

        //catch change PToom RichTextBox color to remind user
        private void CatchChangeRichTextBoxColor(object Sender, EventArgs e)
        {
            // Uses the same blocking marshal as CatchMonitorReset, so the raising thread waits
            // until the highlight has been applied.
            if (this.InvokeRequired)
            {
                dCatchChangeRichTextBoxColor d = new dCatchChangeRichTextBoxColor(CatchChangeRichTextBoxColor);
                object[] temp = { Sender, e };
                Invoke(d, temp);
            }
            else
            {
                // Find selects the first match, so only that occurrence is made red, 30 pt and
                // bold. If the text is missing, the current selection is changed instead.
                richTextBox_Console.Find("Please don't touch the TP.");
                System.Drawing.Color c = System.Drawing.Color.Red;
                richTextBox_Console.SelectionColor = c;
                // The size is set first and bold second, because the second Font copies the family
                // and size from the first.
                richTextBox_Console.SelectionFont = new Font(richTextBox_Console.SelectionFont.FontFamily, 30);
                richTextBox_Console.SelectionFont = new Font(richTextBox_Console.SelectionFont, FontStyle.Bold);
            }
        }

        //catch run PToom
        private void CatchExecute(object Sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                dCatchExecute d = new dCatchExecute(CatchExecute);
                object[] temp = { Sender, e };
                // BeginInvoke queues the call and returns at once, while the other handlers use
                // the blocking Invoke.
                BeginInvoke(d, temp);
            }
            else
            {
                // The batch file path and the no-stop flag come from Module1 globals.
                // button_Start_Click sets p_RunBatch_NoStop from the checkbox before it raises the
                // event that leads here.
                m_TestProgram.Execute(true, Module1.p_RunBatchFile, Module1.p_RunBatch_NoStop);
            }
        }

        /// <summary>
		/// run thread
		/// </summary>
		private void ThreadRun()
		{
			// The form is passed as the sender. Because the event is raised synchronously, any
			// attached handler finishes before the yield and message pump below.
			raise_EventCatchExecute(this, EventArgs.Empty);
			// Sleep(0) gives up the rest of the time slice to any other ready thread.
			Thread.Sleep(0);
			// Processes pending window messages, such as repaints queued during the run, before
			// control returns to button_Start_Click.
			Application.DoEvents();
		}

		/// <summary>
		/// Runs only from Dispose(true). An exception here, for example from File.Delete on a
		/// locked file, ends the sequence early, and Dispose's finally block still runs
		/// base.Dispose.
		/// </summary>
		private void CleanUp()
		{
            // A non-empty p_FilePath is deleted before shutdown. The 200 ms pause happens whenever
            // the path is not null.
            if (p_FilePath != null)
            {
                if (p_FilePath.Length > 0)
                {
                    // File.Delete does not throw when the file does not exist, so a path left over
                    // from an earlier cleanup is harmless.
                    File.Delete(p_FilePath);
                }
                Module1.Sleep(200);
            }

			// The timer is stopped and the event handlers removed before the device is stopped and
			// disposed, so no callback reaches a disposed device.
			MainTimer.Enabled = false;

            //remove event
            if(m_TestProgram !=null)
            {
                // Removing with a new delegate works because delegates compare equal when target
                // and method match. Removing a handler that was never added does nothing.
                m_TestProgram.EventTPMonitorReset -= new EventHandler(CatchMonitorReset);
                m_TestProgram.EventChangeRichTextBoxColor -= new EventHandler(CatchChangeRichTextBoxColor);
                m_TestProgram.EventClickConDisconButton -= new EventHandler(CatchClickConDisconButton);
            }

            // Detaches this form's own handler, so a later ThreadRun would raise the event with no
            // CatchExecute attached.
            EventCatchExecute -= new EventHandler(CatchExecute);

			// If the DSP is still running, the debug interface is closed first, using the _WD
			// variant for S controllers.
			if (!m_SelsatiaDevice.DSP_Stopped)
			{
				// The controller type is compared as a string by value. Only an exact upper-case
				// "S" selects the _WD variant.
				if ("S" == m_SelsatiaDevice.ControllerType)
				{
					m_SelsatiaDevice.ControllerStopDebugInterface_WD();
				}
				else
				{
					m_SelsatiaDevice.ControllerStopDebugInterface();
				}
			}
			if (null != m_SelsatiaDevice.m_HidCustom)
			{
				// AbordThread runs before detachUsbDevice, the same order DeviceDisconnect uses
				// for both HID interfaces.
				m_SelsatiaDevice.m_HidCustom.AbordThread();
				m_SelsatiaDevice.m_HidCustom.detachUsbDevice();
			}

            // close file that will be random accessed.
            m_SelsatiaDevice.closeRandomAccessParameters();
			// After this call the device object is not used again here. SavePluggedInAndRunValue
			// below reads only the checkbox and the ini path.
			m_SelsatiaDevice.Dispose();
			
			// The AutoRun choice is saved while the checkbox still exists, before the components
			// are disposed.
			SavePluggedInAndRunValue();

			// components is null only if InitializeComponent never ran, for example if the
			// constructor failed before it.
			if(components != null)
				components.Dispose();
		}

		/// <summary>
		/// Builds a fixed 565 x 531 window, with equal minimum and maximum sizes and no maximize
		/// box. The pass, fail and run pictures share the location (14,163), and refreshWindow
		/// shows at most one of them. It also wires the Click handlers of the buttons, the timer
		/// Tick, AutoRun's CheckedChanged, and the form's Deactivate, SizeChanged and Activated
		/// events.
		/// </summary>
		private void InitializeComponent() //this procedure was generated by the IDE
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.StartAlgo = new System.Windows.Forms.Button();
            this.MainTimer = new System.Windows.Forms.Timer(this.components);
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.button_Config = new System.Windows.Forms.Button();
            this.button_Start = new System.Windows.Forms.Button();
            this.button_Golden = new System.Windows.Forms.Button();
            this.textBox_Model = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.textBox_SN = new System.Windows.Forms.TextBox();
            this.textBox_HWID = new System.Windows.Forms.TextBox();
            this.checkBox_Continue = new System.Windows.Forms.CheckBox();
            this.textBox_XmlID2 = new System.Windows.Forms.TextBox();
            this.textBox_XmlID1 = new System.Windows.Forms.TextBox();
            this.richTextBox_Console = new System.Windows.Forms.RichTextBox();
            this.textBox_Status = new System.Windows.Forms.TextBox();
            this.progressBar_Main = new System.Windows.Forms.ProgressBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictureBox_pass = new System.Windows.Forms.PictureBox();
            this.pictureBox_fail = new System.Windows.Forms.PictureBox();
            this.pictureBox_run = new System.Windows.Forms.PictureBox();
            this.button2 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button3 = new System.Windows.Forms.Button();
            this.button_Advance = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label_ICSerialNumber = new System.Windows.Forms.Label();
            this.textBox_ICSerialNumber = new System.Windows.Forms.TextBox();
            this.checkBox_AutoRun = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_pass)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_fail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_run)).BeginInit();
            this.SuspendLayout();
            // 
            // StartAlgo
            // 
            this.StartAlgo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.StartAlgo.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.StartAlgo.Location = new System.Drawing.Point(14, 140);
            this.StartAlgo.Name = "StartAlgo";
            this.StartAlgo.Size = new System.Drawing.Size(96, 20);
            this.StartAlgo.TabIndex = 1;
            this.StartAlgo.Text = "OPEN";
            this.toolTip1.SetToolTip(this.StartAlgo, "Connect or disconnect the touch device");
            this.StartAlgo.UseVisualStyleBackColor = true;
            this.StartAlgo.Click += new System.EventHandler(this.StartAlgo_Click);
            // 
            // MainTimer
            // 
            this.MainTimer.Enabled = true;
            this.MainTimer.Interval = 1000;
            this.MainTimer.Tick += new System.EventHandler(this.MainTimer_Tick);
            // 
            // button_Config
            // 
            this.button_Config.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button_Config.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button_Config.FlatAppearance.BorderSize = 3;
            this.button_Config.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.button_Config.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_Config.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.button_Config.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.button_Config.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button_Config.Location = new System.Drawing.Point(293, 8);
            this.button_Config.Name = "button_Config";
            this.button_Config.Size = new System.Drawing.Size(104, 30);
            this.button_Config.TabIndex = 78;
            this.button_Config.Text = "Configuration";
            this.toolTip1.SetToolTip(this.button_Config, "Configuration of the test items");
            this.button_Config.UseVisualStyleBackColor = false;
            this.button_Config.Click += new System.EventHandler(this.button_Config_Click);
            // 
            // button_Start
            // 
            this.button_Start.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.button_Start.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button_Start.Location = new System.Drawing.Point(402, 163);
            this.button_Start.Name = "button_Start";
            this.button_Start.Size = new System.Drawing.Size(137, 37);
            this.button_Start.TabIndex = 79;
            this.button_Start.Text = "START";
            this.toolTip1.SetToolTip(this.button_Start, "Start to test");
            this.button_Start.UseVisualStyleBackColor = true;
            this.button_Start.Click += new System.EventHandler(this.button_Start_Click);
            // 
            // button_Golden
            // 
            this.button_Golden.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button_Golden.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button_Golden.FlatAppearance.BorderSize = 3;
            this.button_Golden.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.button_Golden.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_Golden.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.button_Golden.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.button_Golden.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button_Golden.Location = new System.Drawing.Point(14, 8);
            this.button_Golden.Name = "button_Golden";
            this.button_Golden.Size = new System.Drawing.Size(275, 30);
            this.button_Golden.TabIndex = 80;
            this.button_Golden.Text = "Make Open/Short and Noise Test Golden File";
            this.toolTip1.SetToolTip(this.button_Golden, "Make the golden sample file");
            this.button_Golden.UseVisualStyleBackColor = false;
            this.button_Golden.Click += new System.EventHandler(this.button_Golden_Click);
            // 
            // textBox_Model
            // 
            this.textBox_Model.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.textBox_Model.Location = new System.Drawing.Point(14, 117);
            this.textBox_Model.Name = "textBox_Model";
            this.textBox_Model.ReadOnly = true;
            this.textBox_Model.Size = new System.Drawing.Size(275, 21);
            this.textBox_Model.TabIndex = 77;
            this.textBox_Model.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_Model, "Information of the touch device");
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button1.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.button1.FlatAppearance.BorderSize = 3;
            this.button1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.button1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.button1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button1.Location = new System.Drawing.Point(401, 8);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(139, 30);
            this.button1.TabIndex = 83;
            this.button1.Text = "Change Password";
            this.toolTip1.SetToolTip(this.button1, "Change default password");
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // textBox_SN
            // 
            this.textBox_SN.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.textBox_SN.Location = new System.Drawing.Point(324, 117);
            this.textBox_SN.MaxLength = 8;
            this.textBox_SN.Name = "textBox_SN";
            this.textBox_SN.ReadOnly = true;
            this.textBox_SN.Size = new System.Drawing.Size(88, 21);
            this.textBox_SN.TabIndex = 88;
            this.textBox_SN.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_SN, "Serial Number of the touch device");
            // 
            // textBox_HWID
            // 
            this.textBox_HWID.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.textBox_HWID.Location = new System.Drawing.Point(451, 116);
            this.textBox_HWID.MaxLength = 8;
            this.textBox_HWID.Name = "textBox_HWID";
            this.textBox_HWID.ReadOnly = true;
            this.textBox_HWID.Size = new System.Drawing.Size(88, 21);
            this.textBox_HWID.TabIndex = 89;
            this.textBox_HWID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_HWID, "Hardware ID of the touch device");
            // 
            // checkBox_Continue
            // 
            this.checkBox_Continue.AutoSize = true;
            this.checkBox_Continue.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.checkBox_Continue.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.checkBox_Continue.FlatAppearance.BorderSize = 3;
            this.checkBox_Continue.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBox_Continue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.checkBox_Continue.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
            this.checkBox_Continue.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.checkBox_Continue.Location = new System.Drawing.Point(92, 44);
            this.checkBox_Continue.Name = "checkBox_Continue";
            this.checkBox_Continue.Size = new System.Drawing.Size(145, 20);
            this.checkBox_Continue.TabIndex = 93;
            this.checkBox_Continue.Text = "Test fail will continue";
            this.toolTip1.SetToolTip(this.checkBox_Continue, "Choose, if test fail will continue");
            this.checkBox_Continue.UseVisualStyleBackColor = false;
            // 
            // textBox_XmlID2
            // 
            this.textBox_XmlID2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.textBox_XmlID2.Location = new System.Drawing.Point(451, 84);
            this.textBox_XmlID2.MaxLength = 8;
            this.textBox_XmlID2.Name = "textBox_XmlID2";
            this.textBox_XmlID2.ReadOnly = true;
            this.textBox_XmlID2.Size = new System.Drawing.Size(88, 21);
            this.textBox_XmlID2.TabIndex = 96;
            this.textBox_XmlID2.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_XmlID2, "Serial Number of the touch device");
            // 
            // textBox_XmlID1
            // 
            this.textBox_XmlID1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.textBox_XmlID1.Location = new System.Drawing.Point(289, 84);
            this.textBox_XmlID1.MaxLength = 8;
            this.textBox_XmlID1.Name = "textBox_XmlID1";
            this.textBox_XmlID1.ReadOnly = true;
            this.textBox_XmlID1.Size = new System.Drawing.Size(88, 21);
            this.textBox_XmlID1.TabIndex = 98;
            this.textBox_XmlID1.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.toolTip1.SetToolTip(this.textBox_XmlID1, "Serial Number of the touch device");
            // 
            // richTextBox_Console
            // 
            this.richTextBox_Console.Location = new System.Drawing.Point(13, 213);
            this.richTextBox_Console.Name = "richTextBox_Console";
            this.richTextBox_Console.ReadOnly = true;
            this.richTextBox_Console.Size = new System.Drawing.Size(527, 190);
            this.richTextBox_Console.TabIndex = 75;
            this.richTextBox_Console.Text = "";
            // 
            // textBox_Status
            // 
            this.textBox_Status.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.textBox_Status.Location = new System.Drawing.Point(12, 460);
            this.textBox_Status.Name = "textBox_Status";
            this.textBox_Status.ReadOnly = true;
            this.textBox_Status.Size = new System.Drawing.Size(528, 21);
            this.textBox_Status.TabIndex = 76;
            this.textBox_Status.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // progressBar_Main
            // 
            this.progressBar_Main.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.progressBar_Main.Location = new System.Drawing.Point(12, 411);
            this.progressBar_Main.Name = "progressBar_Main";
            this.progressBar_Main.Size = new System.Drawing.Size(528, 16);
            this.progressBar_Main.TabIndex = 81;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlText;
            this.panel1.Location = new System.Drawing.Point(14, 360);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(122, 30);
            this.panel1.TabIndex = 82;
            this.panel1.Visible = false;
            // 
            // pictureBox_pass
            // 
            this.pictureBox_pass.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_pass.Image")));
            this.pictureBox_pass.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox_pass.Location = new System.Drawing.Point(14, 163);
            this.pictureBox_pass.Name = "pictureBox_pass";
            this.pictureBox_pass.Size = new System.Drawing.Size(381, 37);
            this.pictureBox_pass.TabIndex = 84;
            this.pictureBox_pass.TabStop = false;
            // 
            // pictureBox_fail
            // 
            this.pictureBox_fail.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_fail.Image")));
            this.pictureBox_fail.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox_fail.Location = new System.Drawing.Point(14, 163);
            this.pictureBox_fail.Name = "pictureBox_fail";
            this.pictureBox_fail.Size = new System.Drawing.Size(381, 37);
            this.pictureBox_fail.TabIndex = 85;
            this.pictureBox_fail.TabStop = false;
            // 
            // pictureBox_run
            // 
            this.pictureBox_run.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_run.Image")));
            this.pictureBox_run.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pictureBox_run.Location = new System.Drawing.Point(14, 163);
            this.pictureBox_run.Name = "pictureBox_run";
            this.pictureBox_run.Size = new System.Drawing.Size(381, 37);
            this.pictureBox_run.TabIndex = 94;
            this.pictureBox_run.TabStop = false;
            // 
            // button2
            // 
            this.button2.Enabled = false;
            this.button2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button2.Location = new System.Drawing.Point(13, 71);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(528, 4);
            this.button2.TabIndex = 87;
            this.button2.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(417, 121);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(30, 12);
            this.label1.TabIndex = 90;
            this.label1.Text = "HW :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(294, 121);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(25, 12);
            this.label2.TabIndex = 91;
            this.label2.Text = "SN :";
            // 
            // button3
            // 
            this.button3.Enabled = false;
            this.button3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button3.Location = new System.Drawing.Point(12, 446);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(528, 4);
            this.button3.TabIndex = 92;
            this.button3.UseVisualStyleBackColor = true;
            // 
            // button_Advance
            // 
            this.button_Advance.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(128)))));
            this.button_Advance.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.button_Advance.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.button_Advance.ForeColor = System.Drawing.Color.White;
            this.button_Advance.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.button_Advance.Location = new System.Drawing.Point(26, 8);
            this.button_Advance.Name = "button_Advance";
            this.button_Advance.Size = new System.Drawing.Size(525, 30);
            this.button_Advance.TabIndex = 95;
            this.button_Advance.Text = "Advance Function";
            this.button_Advance.UseVisualStyleBackColor = true;
            this.button_Advance.Click += new System.EventHandler(this.button_Advance_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label3.Location = new System.Drawing.Point(383, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(66, 12);
            this.label3.TabIndex = 97;
            this.label3.Text = "XMLS_ID2 :";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label4.Location = new System.Drawing.Point(217, 87);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(66, 12);
            this.label4.TabIndex = 99;
            this.label4.Text = "XMLS_ID1 :";
            // 
            // label_ICSerialNumber
            // 
            this.label_ICSerialNumber.AutoSize = true;
            this.label_ICSerialNumber.Location = new System.Drawing.Point(28, 87);
            this.label_ICSerialNumber.Name = "label_ICSerialNumber";
            this.label_ICSerialNumber.Size = new System.Drawing.Size(40, 12);
            this.label_ICSerialNumber.TabIndex = 100;
            this.label_ICSerialNumber.Text = "MCU : ";
            // 
            // textBox_ICSerialNumber
            // 
            this.textBox_ICSerialNumber.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.textBox_ICSerialNumber.Location = new System.Drawing.Point(74, 84);
            this.textBox_ICSerialNumber.MaxLength = 15;
            this.textBox_ICSerialNumber.Name = "textBox_ICSerialNumber";
            this.textBox_ICSerialNumber.ReadOnly = true;
            this.textBox_ICSerialNumber.Size = new System.Drawing.Size(132, 21);
            this.textBox_ICSerialNumber.TabIndex = 101;
            this.textBox_ICSerialNumber.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // checkBox_AutoRun
            // 
            this.checkBox_AutoRun.AutoSize = true;
            this.checkBox_AutoRun.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.checkBox_AutoRun.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBox_AutoRun.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.checkBox_AutoRun.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(128)))), ((int)(((byte)(255)))));
            this.checkBox_AutoRun.Location = new System.Drawing.Point(14, 44);
            this.checkBox_AutoRun.Name = "checkBox_AutoRun";
            this.checkBox_AutoRun.Size = new System.Drawing.Size(72, 20);
            this.checkBox_AutoRun.TabIndex = 102;
            this.checkBox_AutoRun.Text = "Auto run";
            this.checkBox_AutoRun.UseVisualStyleBackColor = false;
            this.checkBox_AutoRun.CheckedChanged += new System.EventHandler(this.checkBox_AutoRun_CheckedChanged);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(549, 493);
            this.Controls.Add(this.checkBox_AutoRun);
            this.Controls.Add(this.textBox_ICSerialNumber);
            this.Controls.Add(this.label_ICSerialNumber);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBox_XmlID1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox_XmlID2);
            this.Controls.Add(this.button_Advance);
            this.Controls.Add(this.checkBox_Continue);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox_HWID);
            this.Controls.Add(this.textBox_SN);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.pictureBox_fail);
            this.Controls.Add(this.pictureBox_pass);
            this.Controls.Add(this.pictureBox_run);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.progressBar_Main);
            this.Controls.Add(this.button_Golden);
            this.Controls.Add(this.button_Start);
            this.Controls.Add(this.button_Config);
            this.Controls.Add(this.textBox_Model);
            this.Controls.Add(this.textBox_Status);
            this.Controls.Add(this.richTextBox_Console);
            this.Controls.Add(this.StartAlgo);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(565, 531);
            this.MinimumSize = new System.Drawing.Size(565, 531);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SelsaTia GUI";
            this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
            this.SizeChanged += new System.EventHandler(this.MainForm_Resize);
            this.Activated += new System.EventHandler(this.MainForm_Activated);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_pass)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_fail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_run)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

		/// <summary>
		/// The state flag decides the action. DSP_Stopped true means connect, and false means
		/// disconnect.
		/// </summary>
		private void StartAlgo_Click(object sender, System.EventArgs e)
		{
            // Zeroing RebootDevice lets CatchMonitorReset try to reconnect again until the next
            // successful check sets it back to 22.
            m_SelsatiaDevice.RebootDevice = 0;
            // refreshWindow and the device calls pump messages through Application.DoEvents, so
            // disabling the button keeps a second click from re-entering this handler during the
            // work.
            StartAlgo.Enabled = false;
            richTextBox_Console.Clear();
			progressBar_Main.Value = 0;
            // 99 matches no case in refreshWindow, so all three result pictures are hidden as
            // well.
            refreshWindow(99);

            if (m_SelsatiaDevice.DSP_Stopped)
            {
                CheckDeviceConnect();
            }
            else
            {
                DeviceDisconnect();
            }

            // Re-enabled whether the connect or disconnect worked or not. The outcome shows in the
            // button text and the status box.
            StartAlgo.Enabled = true;
		}

        // connect or disconnect the device on request
        private void CatchClickConDisconButton(object Sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                dCatchClickConDisconButton d = new dCatchClickConDisconButton(CatchClickConDisconButton);
                object[] temp = { Sender, e };
                Invoke(d, temp);
            }
            else
            {
                // Same reset as StartAlgo_Click, so a later monitor reset can reconnect after this
                // operation.
                m_SelsatiaDevice.RebootDevice = 0;
                StartAlgo.Enabled = false;
                // Refresh forces the message to paint now, because the retry loop below blocks the
                // UI thread for up to about 30 seconds.
                richTextBox_Console.Text = "Updating Wif ...\nDon't move!!!";
                richTextBox_Console.Refresh(); 
                progressBar_Main.Value = 0;
                // bret is the value the loop waits for. It keeps calling CheckDeviceConnect until
                // that returns true or the count reaches 30.
                bool bret = true;
                if (m_SelsatiaDevice.DSP_Stopped)
                {
                    int count = 0;
                    // Retries the connection once per second, up to 30 tries, so the wait is at
                    // most about 30 seconds. The result is not reported if the last try also
                    // fails.
                    while (CheckDeviceConnect() != bret && count < 30)
                    {
                        Module1.Sleep(1000);
                        count = count + 1;
                    }
                }
                else
                {
                    // ISP mode is cleared before disconnecting so the next firmware string does
                    // not get the "I" prefix.
                    m_SelsatiaDevice.IsISPMode = false;
                    DeviceDisconnect();
                    // This overwrites the "Unload device !" text that DeviceDisconnect's final
                    // updateModelStatus(0) wrote.
                    textBox_Status.Text = "Wait operation done...";
                }
            }
        }


        /// <summary>
        /// Runs once per second while MainTimer is enabled. Its body is empty.
        /// </summary>
        private void MainTimer_Tick(object sender, EventArgs e)
		{
		}

		private void updateTouches()
		{
		}

		private void writePidVidToFile(bool seconddev)
		{
			// Builds the folder path under the machine-wide common application data folder.
			String OutPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Brightfield Labs" + "\\SelsaTia GUI";
			// The preferences file name has no extension.
			String filenameString = OutPath + "\\my_preferences";
			// Overwrites the preferences file with two lines, PID and then VID. The folder must
			// already exist.
			StreamWriter myOutputStream = new StreamWriter(filenameString);

			myOutputStream.WriteLine(m_SelsatiaDevice.m_Parameters.getMyUsbPid());
			myOutputStream.WriteLine(m_SelsatiaDevice.m_Parameters.getMyUsbVid());
            
			myOutputStream.Close();
		}

		/// <summary>
		/// Returns the result of rx_usb. CheckDeviceConnect calls this between opening and closing
		/// the debug interface and stores the result in DeviceBootReady.
		/// </summary>
		private bool updateMainForm()
		{
			bool ret = false;
            // The arrays are resized only after a successful USB read. A failed read leaves them
            // as they were.
            if (m_SelsatiaDevice.rx_usb())
			{
				m_SelsatiaDevice.ResizeArrays();
				ret = true;
			} else
                ret = false;
			return ret;
		}
		/// <summary>
		/// Wired to the form's Deactivate event.
		/// </summary>
		private void MainForm_Deactivate(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Wired to SizeChanged. The form's minimum and maximum sizes are equal, so the size itself
		/// does not change.
		/// </summary>
		private void MainForm_Resize(object sender, System.EventArgs e)
		{

		}

        // Wait communication mode
        public event EventHandler EventStartPToolMode;

        /// <summary>
        /// Same local-copy pattern as the other raise helpers. Handlers run synchronously on the
        /// caller's thread.
        /// </summary>
        protected void raise_EventStartPToolMode(object sender, EventArgs e)
        {
            EventHandler threadSafeFunctions = EventStartPToolMode;
            if (!(threadSafeFunctions == null))
            {
                threadSafeFunctions(sender, e);
            }
        }

        // Release wait communication mode
        public event EventHandler EventStopPToolMode;

        protected void raise_EventStopPToolMode(object sender, EventArgs e)
        {
            EventHandler threadSafeFunctions = EventStopPToolMode;
            if (!(threadSafeFunctions == null))
            {
                threadSafeFunctions(sender, e);
            }
        }

        //Api enter wait communication mode
        public void CatchStartPToolRun(object Sender, EventArgs e)
        {
            // The timer is paused for the whole PTool wait and started again by CatchStopPToolRun.
            MainTimer.Enabled = false;
            // The form, not the original sender, is passed on to the PTool mode handlers.
            raise_EventStartPToolMode(this, EventArgs.Empty);
        }

        //Api release wait communication mode
        public void CatchStopPToolRun(object Sender, EventArgs e)
        {
            // The timer is restarted before the stop event is raised, so it is already running
            // when the handlers run.
            MainTimer.Enabled = true;
            raise_EventStopPToolMode(this, EventArgs.Empty);
        }
        
        
        /// <summary>
        /// Locks the controls, checks the device hash, runs the test synchronously, shows pass or
        /// fail, and unlocks the controls. The same lock and unlock order appears in
        /// button_Golden_Click.
        /// </summary>
        private void button_Start_Click(object sender, System.EventArgs e)
        {
            bool bret = true;

            m_SelsatiaDevice.RebootDevice = 0;
            // While this flag is set, updateModelStatus leaves Start and Golden disabled even if a
            // reconnect happens during the run.
            Module1.g_ProcessGoing = true;
            StartAlgo.Enabled = false;
            button_Start.Enabled = false;
            button_Config.Enabled = false;
            button_Golden.Enabled = false;
            button1.Enabled = false;
            
            // true keeps the Advance button visible over the advanced controls, so a run always
            // ends with them covered.
            showAdvance(true);
            // Status 9 shows the running picture.
            refreshWindow(9);
            // Copies the "continue on fail" choice into the global flag that Execute reads.
            if (checkBox_Continue.Checked == bret)
            {
                Module1.p_RunBatch_NoStop = true;
            }
            else
            {
                Module1.p_RunBatch_NoStop = false;
            }
            checkBox_Continue.Enabled = false;
            checkBox_AutoRun.Enabled = false;
            // The device is woken before the hash check, which reads from it.
            m_SelsatiaDevice.m_HidTouch.WakeUp_Device();
            
            // Setting test program, first
            if (m_SelsatiaDevice.Vnd_Check_HashCode() != 1)
            {
                richTextBox_Console.Clear();
                richTextBox_Console.Text = ("You have connected an unkown device, please plug in the selsatia device. Thank you.");
                // An unknown device shows the fail picture, and the test program is not touched.
                refreshWindow(1);
            }
            else
            {
                // m_CleanLogBeforeTest is read as a static member of TestProgram, so the choice
                // applies to every run.
                if (TestProgram.m_CleanLogBeforeTest == true)
                {
                    m_TestProgram.CleanLog();
                }

                m_TestProgram.PrepareEnv(panel1, this, m_FullScreen, ScreenWidth, ScreenHeight);
                m_TestProgram.DefProgress(progressBar_Main, richTextBox_Console);
                // The lot is started with an empty name.
                m_TestProgram.StartLot("");

                // Runs the test synchronously on the UI thread. CatchExecute calls Execute
                // directly when no invoke is needed.
                ThreadRun();
                function_GetXMLID();
                
                // Only PS_StatePass shows the pass picture. Every other state, including an
                // unfinished run, shows fail.
                if (m_TestProgram.getState() == tPState.PS_StatePass)
                {
                    refreshWindow(0);
                }
                else
                {
                    refreshWindow(1);
                }
            }

            StartAlgo.Enabled = true;

            // Start is re-enabled only when the execution lock is not set. The Golden handler
            // re-enables it without this check.
            if (!m_SelsatiaDevice.Status_Execution_Button_Lock)
            {
                button_Start.Enabled = true;
            }
            
            button_Config.Enabled = true;
            button_Golden.Enabled = true;
            button1.Enabled = true;
            checkBox_Continue.Enabled = true;
            checkBox_AutoRun.Enabled = true;
            // The flag is cleared only after the controls are unlocked. A reconnect before this
            // point still keeps Start and Golden disabled.
            Module1.g_ProcessGoing = false;
            // BringToFront and DoEvents bring the window back forward after the run and let queued
            // messages repaint it.
            this.BringToFront();
            Application.DoEvents();
        }

        public int touchWindowWidth;
        public int touchWindowHeight;
        public int touchPanelWidth;
        public int touchPanelHeight;
        int marginTouchWindow;
        int marginExtWindow;
        /// <summary>
        /// Passed to PrepareEnv together with m_FullScreen.
        /// </summary>
        private int ScreenWidth;
        private int ScreenHeight;

        /// <summary>
        /// Makes the golden reference file. It follows the same control lock, wake-up and hash
        /// check as button_Start_Click, but calls SaveGoldenFile instead of running the test.
        /// </summary>
        private void button_Golden_Click(object sender, System.EventArgs e)
        {
            m_SelsatiaDevice.RebootDevice = 0;
            Module1.g_ProcessGoing = true;
            StartAlgo.Enabled = false;
            button_Start.Enabled = false;
            button_Config.Enabled = false;
            button_Golden.Enabled = false;
            button1.Enabled = false;
            checkBox_Continue.Enabled = false;
            checkBox_AutoRun.Enabled = false;
            richTextBox_Console.Clear();
            progressBar_Main.Value = 0;
            refreshWindow(9);
            m_SelsatiaDevice.m_HidTouch.WakeUp_Device();
            
            if (m_SelsatiaDevice.Vnd_Check_HashCode() != 1)
            {
                richTextBox_Console.Clear();
                richTextBox_Console.Text = ("You have connected an unkown device, please plug in the selsatia device. Thank you.");
                refreshWindow(1);
            }
            else
            {
                // The test program is reset before the golden file is saved, so earlier run state
                // does not carry into it.
                m_TestProgram.Reset();
                bool bret = true;
                if (bret)
                {
                    m_TestProgram.SaveGoldenFile();
                    // The console box is replaced with the test program's console text.
                    richTextBox_Console.Text = m_TestProgram.getConsole();
                    refreshWindow(0);
                }
                else
                {
                    refreshWindow(1);
                }
            }

            StartAlgo.Enabled = true;
            button_Start.Enabled = true;
            
            button_Config.Enabled = true;
            button_Golden.Enabled = true;
            button1.Enabled = true;
            checkBox_Continue.Enabled = true;
            checkBox_AutoRun.Enabled = true;
            Module1.g_ProcessGoing = false;
            this.BringToFront();
            Application.DoEvents();
        }

        /// <summary>
        /// Status codes: 0 is the unloaded state, 1 is closing, and 2 is opening. Any value of 3 or
        /// more reads the device. A negative value clears no text, but it still falls into the
        /// status &lt; 3 branch and disables Start and Golden.
        /// </summary>
        private void updateModelStatus(int status)
        {
            // Update Model , SN and Status 
            string tmpstr;
            string type;
            uint uIDindex;
            
            if (status == 1)
            {
                textBox_Model.Text = "";
                textBox_SN.Text = "";
                textBox_HWID.Text = "";
                textBox_XmlID1.Text = "";
                textBox_XmlID2.Text = "";
                textBox_ICSerialNumber.Text = "";
                textBox_Status.Text = "Closing ...";
            }
            else if (status == 2)
            {
                textBox_Model.Text = "";
                textBox_SN.Text = "";
                textBox_HWID.Text = "";
                textBox_XmlID1.Text = "";
                textBox_XmlID2.Text = "";
                textBox_ICSerialNumber.Text = "";
                textBox_Status.Text = "Opening ...";
            }
            else if (status == 0)
            {
                textBox_Model.Text = "";
                textBox_SN.Text = "";
                textBox_HWID.Text = "";
                textBox_XmlID1.Text = "";
                textBox_XmlID2.Text = "";
                textBox_ICSerialNumber.Text = "";
                textBox_Status.Text = "Unload device !";
            }
            

            // Status 0, 1 and 2 clear the device fields and disable Start and Golden. Any value of
            // 3 or more re-reads the chip model and firmware string.
            if (status < 3)
            {
                textBox_Model.Refresh();
                textBox_SN.Refresh();
                textBox_HWID.Refresh();
                textBox_XmlID1.Refresh();
                textBox_XmlID2.Refresh();
                textBox_ICSerialNumber.Refresh();
                textBox_Status.Refresh();
                button_Start.Enabled = false;
                button_Golden.Enabled = false;
                button_Start.Refresh();
                button_Golden.Refresh();
            }
            else
            {
                // GetChipModel calls get_fwIdString itself, and the line after calls it again.
                // Both calls derive from the same firmwareId, so they give the same string.
                uIDindex = GetChipModel();               
                string StreamString = "";
                tmpstr = get_fwIdString();
                switch (uIDindex)
                {
                    case (uint)chipsID.CC_DUT:
                    case (uint)chipsID.TC_1783_0_DUT:
                    case (uint)chipsID.TC_1783_1_DUT:
                    case (uint)chipsID.TC_1783_2_DUT:
                    case (uint)chipsID.TC_1783_3_DUT:
                    case (uint)chipsID.TC_1783_4_DUT:
                    // unknown, the ISP "I" prefix case, is shown like a connected device with its
                    // firmware string.
                    case (uint)chipsID.unknown:
                        {
                            StreamString = "F/W ID : ";
                            StreamString += tmpstr;

                            if (uIDindex == (uint)chipsID.TC_1783_3_DUT)
                            {
                                if (m_SelsatiaDevice.revisionId > 0)
                                {
                                    // Revision and build suffixes are shown only for
                                    // TC_1783_3_DUT, and only when they are non-zero.
                                    ushort revisionId = m_SelsatiaDevice.revisionId;
                                    StreamString += " R" + revisionId;
                                }
                                if (m_SelsatiaDevice.build_no > 0)
                                {
                                    ushort build_no = m_SelsatiaDevice.build_no;
                                    StreamString += "-B" + build_no;
                                }
                            }                         
                            // The casts keep the low 16 bits of each id for the hex display.
                            ushort int1 = (ushort)m_SelsatiaDevice.m_Parameters.getMyUsbPid();
                            ushort int4 = (ushort)m_SelsatiaDevice.m_Parameters.getMyUsbVid();
                            // VID and PID are shown as four upper-case hex digits. For example,
                            // PID 0x1A2B shows as "PID=0x1A2B".
                            type = "DUT (VID=0x" + int4.ToString("X4") + ", PID=0x" + int1.ToString("X4") + ") is connected !";            
                            break;
                        }

                    // Reached for NONE and for any chip id not listed above.
                    default: // fw unknown or < T.2.0.1536
                        StreamString = "Not Support";
                        type = "UnKnow device !";
                        break;
                }
                
                // Start and Golden stay disabled for NONE and for any id ordered below
                // TC_1783_0_DUT. Otherwise they are enabled only while no test or golden run is in
                // progress.
                if (uIDindex == (uint)chipsID.NONE || uIDindex < (uint)chipsID.TC_1783_0_DUT)
                {
                    button_Start.Enabled = false;
                    button_Golden.Enabled = false;
                }
                else if (!Module1.g_ProcessGoing)
                {
                    // The execution lock can keep Start disabled while Golden is still enabled.
                    if (!m_SelsatiaDevice.Status_Execution_Button_Lock)
                    {
                        button_Start.Enabled = true;
                    }
                    button_Golden.Enabled = true;
                }

                button_Start.Refresh();
                button_Golden.Refresh();
                // The text boxes are updated after the buttons and then repainted right away,
                // because the caller may keep the UI thread busy.
                textBox_Model.Text = StreamString;
                textBox_Status.Text = type;
                textBox_Model.Refresh();
                textBox_Status.Refresh();
            }
        }


        /// <summary>
        /// Gets a chip model = chk(chip version)+chk(chip sub-number)
        /// </summary>
        /// <returns>uint value</returns>
        private uint GetChipModel()
        {
            string ChipDec;
            uint uIDindex;
            string tmpStr;

            ChipDec = "";
            uIDindex = 0;

            // An empty string here means firmwareId is 0, and the fallback below then decides the
            // model.
            tmpStr = get_fwIdString();

            if (tmpStr.Length > 0)
            {
                // Expects the "(rN)" suffix added by get_fwIdString. If there were no '(', pos
                // would be -1 and Substring would throw.
                int pos = tmpStr.IndexOf('(');
                ChipDec = tmpStr.Substring(0, pos).Trim().ToUpper();
                // The tests run in order and only look for the letter anywhere in the text before
                // '('. The prefix letter is the only letter there, because the rest is hex digits
                // of the first four positions and dots. Hex digits can hold letters like 'A'-'F',
                // but not T, R, X, S, U or I.
                if (ChipDec.IndexOf("T") >= 0 && ChipDec.IndexOf(".") >= 0)
                {
                    uIDindex = (uint)chipsID.TC_1783_0_DUT;
                }
                else if (ChipDec.IndexOf("R") >= 0 && ChipDec.IndexOf(".") >= 0)
                {
                    uIDindex = (uint)chipsID.TC_1783_1_DUT;
                }
                else if (ChipDec.IndexOf("X") >= 0 && ChipDec.IndexOf(".") >= 0)
                {
                    uIDindex = (uint)chipsID.TC_1783_2_DUT;
                }
                else if (ChipDec.IndexOf("S") >= 0 && ChipDec.IndexOf(".") >= 0)
                {
                    // Example: firmwareId 0x00012345 gives "S0.0.01 (r837)". ChipDec is then
                    // "S0.0.01", and this fourth test picks TC_1783_3_DUT.
                    uIDindex = (uint)chipsID.TC_1783_3_DUT;
                }
                else if (ChipDec.IndexOf("U") >= 0 && ChipDec.IndexOf(".") >= 0)
                {
                    uIDindex = (uint)chipsID.TC_1783_4_DUT;
                }
                else if (ChipDec.IndexOf("I") >= 0 && ChipDec.IndexOf(".") >= 0) 
                {
                    // The ISP prefix maps here. updateModelStatus shows it like a connected
                    // device.
                    uIDindex = (uint)chipsID.unknown;
                }
            }

            // Without a recognised firmware string, the device counts as CC_DUT only when a HID
            // interface is attached and its VID/PID equal the ones defined in the test program.
            // Otherwise it stays NONE.
            if (uIDindex == (uint)chipsID.NONE)
            {
                ushort int1 = (ushort)m_SelsatiaDevice.m_Parameters.getMyUsbPid();
                ushort int4 = (ushort)m_SelsatiaDevice.m_Parameters.getMyUsbVid();
                // Either HID interface being attached is enough for the VID/PID comparison below.
                if ((m_SelsatiaDevice.m_HidCustom.isDeviceAttached()) || (m_SelsatiaDevice.m_HidTouch.isDeviceAttached()))
                {
                    // Both values must match the test program's defined ids. A device with the
                    // right VID but another PID stays NONE.
                    if ((int4 == m_TestProgram.m_DefinedVID) && (int1 == m_TestProgram.m_DefinedPID))
                    {
                        uIDindex = (uint)chipsID.CC_DUT;
                    }
                }
            }

            // Returns 0, the NONE value the check above compares against, when neither the string
            // nor the VID/PID check matched.
            return uIDindex;
        }

        /// <summary>
        /// Gets the firmware id string
        /// </summary>
        /// <returns>string value</returns>
        private string get_fwIdString()
        {
            bool BoolAns = true;
            string tmpStr = "";
            string fwIdString = "";

            // A zero firmwareId returns the empty string, and GetChipModel then falls back to the
            // VID/PID check.
            if (m_SelsatiaDevice.firmwareId == 0)
            {
                // no firmware id: empty string
            }
            else
            {
                fwIdString = ""; tmpStr = "";
                uint firmwareId = m_SelsatiaDevice.firmwareId;
                // X8 always gives exactly eight upper-case hex digits with leading zeros, so index
                // 4 and indexes 0 to 3 below always exist. For 0x00012345 the text is "00012345",
                // index 4 is '2', and the letter is "S".
                tmpStr = firmwareId.ToString("X8");

                // Character 4 of the 8-digit hex firmware id chooses the prefix letter. For
                // example, 0x1203A5F0 gives "1203A5F0", whose character 4 is 'A', so the prefix is
                // "X".
                if (tmpStr[4].CompareTo('1') == 0)
                {
                    fwIdString = "T";
                }
                else if (tmpStr[4].CompareTo('2') == 0)
                {
                    fwIdString = "S";
                }
                else if (tmpStr[4].CompareTo('3') == 0)
                {
                    fwIdString = "U";
                }
                else if (tmpStr[4].CompareTo('8') == 0)
                {
                    fwIdString = "S";
                }
                else
                {
                    // Any other value at index 4, meaning 0, 4 to 7, 9 or A to F, falls to "X".
                    fwIdString = "X";
                }

                // ISP mode overrides the letter chosen from the id with "I", and GetChipModel then
                // maps that to chipsID.unknown.
                if (m_SelsatiaDevice.IsISPMode == BoolAns)
                {
                    fwIdString = "I";
                }

                // Builds "<letter><d0>.<d1>.<d2><d3>" from the first four hex digits. For example,
                // "1203A5F0" with prefix X gives "X1.203", and adding the build gives "X1.203
                // (r1520)".
                fwIdString = fwIdString + tmpStr[0];
                // For 0x00012345, digits 0 to 3 are '0', '0', '0' and '1', so the text becomes
                // "S0.0.01". Digit 4 only chose the letter, and digits 5 to 7 form the build
                // number.
                fwIdString = fwIdString + "." + tmpStr[1];
                fwIdString = fwIdString + "." + tmpStr[2];
                fwIdString = fwIdString + tmpStr[3];

                // The build number is the low 12 bits of firmwareId. For example, 0x1203A5F0 gives
                // 0x5F0, which is 1520.
                uint argbuild_no = (m_SelsatiaDevice.firmwareId & 0xfff);
                // The build is written in decimal. 0x345 is 837, so the full result for 0x00012345
                // is "S0.0.01 (r837)".
                fwIdString = fwIdString + " (r" + argbuild_no + ")";
            }

            return fwIdString;     
        }

        #region advanced test for SelsaTia
        /// <summary>
        /// Enter pass word
        /// </summary>
        /// <param name="sender"> default</param>
        /// <param name="e"> default</param>
        private void button1_Click(object sender, System.EventArgs e)
        {
            int i;
            string p_oldpassword = "";
            PasswordForm myPEntry = null;

            // Status 99 hides the result pictures and clears the console before the dialog opens.
            refreshWindow(99);

            /* initialize something */
            p_oldpassword = "";
            // The stored password is exactly 8 bytes, and each byte is read back as one char.
            for (i = 0; i < 8; i++)
            {
                // Each stored byte goes through sbyte, so a byte of 128 or more becomes negative,
                // and Convert.ToChar then throws OverflowException.
                p_oldpassword = p_oldpassword + Convert.ToChar((sbyte)m_SelsatiaDevice.m_DefinedPSW[i]);
            }
            
            // The dialog gets a prompt, an empty initial text and false. The old password is
            // handed over through setOldPassword.
            myPEntry = new PasswordForm("Please enter new password", "", false);
            myPEntry.setOldPassword(p_oldpassword);
            // Modal, so the rest of the handler waits until the dialog closes.
            DialogResult dlgret = myPEntry.ShowDialog();
            this.BringToFront();
            Application.DoEvents();

            if (dlgret == DialogResult.OK)
            { //doing password change subject
                // step 1, renew memory
                m_SelsatiaDevice.m_DefinedPSW = null;
                m_SelsatiaDevice.m_DefinedPSW = new byte[8];
                

                // step 2, get device keyed password string
                p_oldpassword = myPEntry.getPasswordText();
                // ToCharArray(0, 8) throws if the entered text is shorter than 8 characters.
                // Characters beyond 8 are dropped, and each char is cut to one byte.
                char[] mychars = p_oldpassword.ToCharArray(0, 8);

                //step 3, write the keyed password to memory buffer
                for (i = 0; i < 8; i++)
                {
                    // The byte cast keeps only the low 8 bits of each char. 'A' (0x41) is stored
                    // as 0x41, and a char above 0xFF loses its high byte.
                    m_SelsatiaDevice.m_DefinedPSW[i] = (byte)mychars[i];
                }

                //step 4, popup msgbox to remind user [Important !!]
                MessageBox.Show("Change Password Successfully !!", "PASS", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // After a change the Advance button is shown again, so the advanced controls need
                // a new password entry.
                showAdvance(true);
            }
            else
            {
                MessageBox.Show("Warning: Fail change password !!", "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Enter AdvanceUsage
        /// </summary>
        /// <param name="sender"> deafult argument</param>
        /// <param name="e"> default</param>
        private void button_Advance_Click(object sender, System.EventArgs e)
        {
            int i;
            string p_password;

            PasswordForm myAEntry = new PasswordForm();
            // The 8 passed with the title matches the 8-character length of the stored password.
            myAEntry.setTitle("Enter PASSWORD ...", 8);
            DialogResult dlgret = myAEntry.ShowDialog();
            this.BringToFront();
            Application.DoEvents();
            if (dlgret == DialogResult.OK)
            {
                p_password = "";
                // Rebuilds the stored password the same way button1_Click does, one char per byte.
                // The same overflow rule applies to bytes of 128 or more.
                for (i = 0; i < 8; i++)
                {
                    p_password = p_password + Convert.ToChar((sbyte)m_SelsatiaDevice.m_DefinedPSW[i]);
                }

                // Advanced controls are revealed only when the entry matches the stored
                // 8-character password. Cancel or a mismatch hides them.
                if (p_password == myAEntry.getPasswordText())
                {
                    // The return skips the showAdvance(true) below, which handles cancel and wrong
                    // entries.
                    showAdvance(false);
                    return;
                }
            }
            showAdvance(true);
        }

        /// <summary>
        /// Note the inverted meaning: true shows the Advance button, which covers the advanced
        /// controls, and false hides it.
        /// </summary>
        private void showAdvance(bool status)
        {
            Point temploc = new Point();
            temploc.X = button_Golden.Location.X;
            // The button moves to the Golden button's X (14) and keeps its own Y (8). With width
            // 525 it then spans x 14 to 539 across the Golden, Configuration and Change Password
            // buttons. It was added to Controls before them, so it draws in front of them.
            temploc.Y = button_Advance.Location.Y;
            button_Advance.Location = temploc;
            button_Advance.Visible = status;
            button_Advance.Refresh();
        }

        #endregion

        ///<summary>
        /// change window image
        /// </summary>
        ///<param name="status">passing parameter, 1 is fail(default)</param>
        private void refreshWindow(int status)
        {
            // All three pictures are hidden first, so at most one is visible after the switch.
            pictureBox_run.Visible = false;
            pictureBox_pass.Visible = false;
            pictureBox_fail.Visible = false;
            switch (status)
            {
                case 0:
                    pictureBox_pass.Visible = true;
                    break;

                case 1:
                    pictureBox_fail.Visible = true;
                    break;

                case 9:
                    pictureBox_run.Visible = true;
                    break;

                // Any other status hides the pictures and also clears the console and the progress
                // bar.
                default:
                    richTextBox_Console.Clear();
                    progressBar_Main.Value = 0;
                    break;
            }
            // DoEvents repaints the pictures right away, because callers go on with long work on
            // the UI thread.
            this.BringToFront();
            Application.DoEvents();
        }
		
        /// <summary>
        /// Returns true only after the full interface setup has run. On failure it returns false
        /// and leaves RebootDevice unchanged.
        /// </summary>
        public bool CheckDeviceConnect()
		{
            // The result of connepelreVan(false) alone decides between the connected and stopped
            // states.
            if (connepelreVan(false))
            {
                m_SelsatiaDevice.DSP_Stopped = false;
                StartAlgo.Text = "CLOSE";
                // Status 3 reads the chip model and firmware string, then enables Start and Golden
                // as updateModelStatus allows.
                updateModelStatus(3);
            }
            else
            {
                m_SelsatiaDevice.DSP_Stopped = true;
                // Status 0 clears the device fields and disables Start and Golden.
                updateModelStatus(0);
                StartAlgo.Text = "OPEN";
            }

            // The order matters here. Register the window handle for the touch interface, send the
            // command, and for T/R controllers enable streaming. Then open the debug interface,
            // read the USB state through updateMainForm, and close the debug interface again. S
            // controllers use the _WD variants for both open and close.
            if (!m_SelsatiaDevice.DSP_Stopped)
            {
                // Reading Handle creates the window handle if the form does not have one yet.
                IntPtr argHookHandler = this.Handle;
                m_SelsatiaDevice.m_HidTouch.RegisterIF0(argHookHandler);
                // Sends command 0 with 255. DeviceDisconnect sends command 1 with 255 to the same
                // interface.
                m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 0, 255);
                Module1.Sleep(20);
                if ((m_SelsatiaDevice.ControllerType == "T") || (m_SelsatiaDevice.ControllerType == "R"))
                {
                    Module1.Sleep(100);
                    m_SelsatiaDevice.m_HidCustom.enableStreaming();
                }
                Module1.Sleep(20);
                // DebugInterfaceOpen is reset before the start call, so whatever the start call
                // records begins from false.
                m_SelsatiaDevice.DebugInterfaceOpen = false;
                if ("S" == m_SelsatiaDevice.ControllerType)
                {
                    m_SelsatiaDevice.ControllerStartDebugInterface_WD();
                }
                else
                {
                    m_SelsatiaDevice.ControllerStartDebugInterface();
                }
                m_SelsatiaDevice.DeviceBootReady = updateMainForm();

                if ("S" == m_SelsatiaDevice.ControllerType)
                {
                    m_SelsatiaDevice.ControllerStopDebugInterface_WD();
                }
                else
                {
                    m_SelsatiaDevice.ControllerStopDebugInterface();
                }
                // The XML ids are read after the debug interface is closed again.
                function_GetXMLID();
                // RebootDevice = 22 marks the device as checked. CatchMonitorReset tests this
                // value and skips reconnecting.
                m_SelsatiaDevice.RebootDevice = 22; //because this device is checked OK, no use to reboot device
                return true;
            }
            else
            {
                return false;
            }
		}

		/// <summary>
		/// Sends the stop command, clears the configuration, stops and detaches the HID interfaces,
		/// and zeroes the ids and flags. updateModelStatus and get_fwIdString then report no
		/// device.
		/// </summary>
		public void DeviceDisconnect()
		{
            // Status 1 shows "Closing ..." while the interfaces are torn down. Status 0 at the end
            // shows the unloaded state.
            updateModelStatus(1);

            // The command goes out before DSP_Stopped is set and before the HID threads are
            // stopped and detached, so it uses the touch interface while it is still attached.
            m_SelsatiaDevice.ControllerSendCommand(m_SelsatiaDevice.m_HidTouch, 1, 255);
			Module1.Sleep(20);
			m_SelsatiaDevice.DSP_Stopped=true;
            // Cleared here as well, so a later connect does not build an "I" prefix from the old
            // state.
            m_SelsatiaDevice.IsISPMode = false;
            // Empties the device parameters, the temporary parameters and the headed parameter
            // list.
            DestroyConfig();
            m_XMLConfigPath = "";
			if (m_SelsatiaDevice.m_HidCustom != null){
				m_SelsatiaDevice.m_HidCustom.AbordThread();
				m_SelsatiaDevice.m_HidCustom.detachUsbDevice();
			}
			// The random-access parameter file is closed only on this branch, so it stays open if
			// the touch interface is null.
			if (m_SelsatiaDevice.m_HidTouch != null)
			{
                // close file that will be random accessed.
                m_SelsatiaDevice.closeRandomAccessParameters();
                
                m_SelsatiaDevice.m_HidTouch.AbordThread();
				m_SelsatiaDevice.m_HidTouch.detachUsbDevice();
			}
			if (m_SelsatiaDevice.m_HidParams != null)
			{
				// The parameter interface is only detached. It has no AbordThread call as the
				// other two interfaces have.
				m_SelsatiaDevice.m_HidParams.detachUsbDevice();
			}

            // Zeroing firmwareId makes get_fwIdString return empty until the next connect.
            m_SelsatiaDevice.firmwareId = 0;
            m_SelsatiaDevice.hardwareId = 0;
            m_SelsatiaDevice.serialNo = 0;
            
            // The flash mode flags return to false for the next device.
            m_SelsatiaDevice.m_Flash.isLegacy = false;
            m_SelsatiaDevice.m_Flash.is16not32 = false;
			
			m_SelsatiaDevice.DebugInterfaceOpen = false;
			// With ProtocolVersion 0, LoadXML returns early unless the firmware id is 0 and the
			// touch interface is detached.
			m_SelsatiaDevice.ProtocolVersion = 0;

			StartAlgo.Text = "OPEN";
            // Status 0 leaves "Unload device !" in the status box and disables Start and Golden.
            updateModelStatus(0);
		}

		private void LoadXML(MemoryStream p_XMLStream)
		{
			XmlDocument XMLDoc;
			XmlElement RootElement;
			XmlNode TheNode;
			int parameterOffset;
			bool BuildNotUpdate = false;

			// A null stream is ignored. Any other failure comes out as one wrapped exception that
			// carries the inner message, and the stream is closed on both paths.
			if (p_XMLStream == null){
				return;
			}
			else // Load the information
			{
				// This default is replaced by the branch below before any parameter is loaded.
				BuildNotUpdate = true;

				XMLDoc = new XmlDocument();
				// The resolver is null, so no external entities or DTDs are fetched while loading.
				XMLDoc.XmlResolver = null;
				try{
					// An unreadable stream shows a message and falls back to the default
					// configuration instead of throwing.
					if(p_XMLStream.CanRead){
						try{
							// Rewinds first, so a stream that was just written is loaded from its
							// start.
							p_XMLStream.Seek(0, SeekOrigin.Begin);
							XMLDoc.Load(p_XMLStream);
						}catch(System.Exception){
							// The parser's own message is dropped here. The outer catch then wraps
							// "Corrupted file" in its own message.
							throw(new System.Exception("Corrupted file"));
						}

						RootElement = XMLDoc.DocumentElement;
						// The header is the root's first child, and its own children are the
						// firmware fields checked below.
						TheNode = RootElement.FirstChild;
						// The first child of the first element under the root must be
						// FirmwareName. Otherwise the file is rejected.
						if(String.Compare(TheNode.ChildNodes[0].Name, "FirmwareName") != 0){
							// The stream is closed here and again in the outer catch. Closing a
							// MemoryStream twice does not throw.
							p_XMLStream.Close();
							throw(new System.Exception("FirmwareName not defined"));
						}
						bool notWellAlignedFW = false;
						// With no firmware id and no touch interface attached, the parameters are
						// built from the file. With protocol version 1 and parameters already
						// present, the existing ones are updated. Any other protocol version
						// returns without loading.
						if (m_SelsatiaDevice.firmwareId == 0 && !m_SelsatiaDevice.m_HidTouch.isDeviceAttached())
						{
							notWellAlignedFW = true;
							BuildNotUpdate = true;
						}
						else if (m_SelsatiaDevice.ProtocolVersion == 1)
						{
							if (!m_SelsatiaDevice.m_Parameters.isEmpty())
							{
								BuildNotUpdate = false;
							}
						}
						else
						{
							return;
						}
						// The optional header nodes are matched in a fixed order: MoreInfo, Hash,
						// GUIVersion, AuthenticationHash. parameterOffset only advances past the
						// ones that are present.
						parameterOffset= 1;
						// Example: the header children FirmwareName, Hash, GUIVersion. MoreInfo is
						// missing, so a message is shown and the offset stays 1. Hash at 1 moves
						// it to 2, and GUIVersion at 2 moves it to 3.
						if(TheNode.ChildNodes.Count != 1)
						{
                            if (String.Compare(TheNode.ChildNodes[parameterOffset].Name, "MoreInfo") == 0)
                            {
                                if (BuildNotUpdate)
                                    m_SelsatiaDevice.FW_MoreInfo = TheNode.ChildNodes[parameterOffset].InnerText;
                                parameterOffset++;
                            }
                            else
                            {
                                MessageBox.Show("No more info about firmware");
                            }
                            if (TheNode.ChildNodes.Count > parameterOffset && String.Compare(TheNode.ChildNodes[parameterOffset].Name, "Hash") == 0)
                            {
                                // The hash is upper-cased so later comparisons do not depend on
                                // letter case.
                                m_HashFromXML = TheNode.ChildNodes[parameterOffset].InnerText.ToUpper();
                                parameterOffset++;
                            }
                            else
                            {
                                // When building, a missing Hash clears the stored hash. When
                                // updating, the previous hash is kept.
                                if (BuildNotUpdate)
                                    m_HashFromXML = "";
                            }

                            if (TheNode.ChildNodes.Count > parameterOffset && String.Compare(TheNode.ChildNodes[parameterOffset].Name, "GUIVersion") == 0)
                            {
                                parameterOffset++;
                            }
                            if (TheNode.ChildNodes.Count > parameterOffset)
                            {
                                if (TheNode.ChildNodes[parameterOffset].Name == "AuthenticationHash")
                                parameterOffset++;
                            }
						}						
						// Receives the build or update choice and the not-well-aligned flag worked
						// out above.
						LoadXML_Parameters(RootElement, BuildNotUpdate, notWellAlignedFW);
                        // Random-access parameters load under protocol 1, or when no touch
                        // interface is attached.
                        if (m_SelsatiaDevice.ProtocolVersion == 1 || !m_SelsatiaDevice.m_HidTouch.isDeviceAttached())
						{
                            LoadXML_RandomAccessParameters(RootElement, BuildNotUpdate);
						}
					}else{
						System.Windows.Forms.MessageBox.Show("File not found");
						// The defaults are created only on this unreadable-stream path, and no
						// exception is raised for it.
						m_SelsatiaDevice.m_Parameters.create_default_config();
					}
					p_XMLStream.Close();
				}catch(Exception e){
					p_XMLStream.Close();
					// The original exception is kept as InnerException, and its message is
					// appended after " -> ".
					throw(new Exception("Ooops, an error occured. Please try again."+Environment.NewLine+"LoadXML() has thrown an exception."+Environment.NewLine+" -> "+e.Message, e));
				}
			}
		}
        
        /// <summary>
        /// Copies a managed string into the native object through a temporary ANSI buffer. The
        /// HGlobal block is freed right after Module1.assign returns, so assign must copy the bytes and
        /// not keep the pointer.
        /// </summary>
        private unsafe void MarshalString(string s, std.basic_string *os)
        {
            // The text is converted with the system ANSI code page, so characters that code page
            // lacks do not arrive unchanged. A null string gives a zero pointer.
            IntPtr p = Marshal.StringToHGlobalAnsi(s);
            sbyte* sp = (sbyte*)p.ToPointer();
            Module1.assign(os, sp);
            // Rebuilds the same address as p, so the block that is freed is the one that was
            // allocated.
            IntPtr a = new IntPtr(sp);
            Marshal.FreeHGlobal(a);
        }
        
        /// <summary>
		/// load RandomAccessParameter
		/// </summary>
		/// <param name="RootElement"> usually it is the root tag</param>
		/// <param name="BuildNotUpdate">if it needs to update the parameter</param>
		private void LoadXML_RandomAccessParameters(XmlElement RootElement, bool BuildNotUpdate)
		{
            uint type;
            ushort RawSize;
			int RandomAccessParametersSize = 0;
			XmlNode Node;
			object Value = null;
            XmlNodeList RandomAccessParameterNodeSet = null;
            
            bool isRandomAccessParametersExisting = false;
            try
            {
                // A missing RandomAccessParameters element makes the indexer return null. The
                // resulting NullReferenceException is used as the "not present" test.
                RandomAccessParameterNodeSet = RootElement["RandomAccessParameters"].ChildNodes;
                // Counts the entries written so far, both when building and when updating. It
                // doubles as the next array index.
                RandomAccessParametersSize = 0;
                isRandomAccessParametersExisting = true;
                
            }
            catch (NullReferenceException)
            {
                isRandomAccessParametersExisting = false;
            }
            
            if(isRandomAccessParametersExisting) 
            {            
                // Existing parameters are always updated in place. A new array is sized only under
                // protocol 1, by counting nodes that have a Group other than interfaces, general
                // or tcop. Those are the same nodes the loop below keeps.
                if (m_SelsatiaDevice.RandomAccessParameters != null && m_SelsatiaDevice.RandomAccessParameters.Length > 0)
                {
                    // When an array already exists, the caller's BuildNotUpdate value is
                    // overridden. In every branch here it is recomputed, so building only ever
                    // fills the array counted just below.
                    BuildNotUpdate = false;
                }
                else if (m_SelsatiaDevice.ProtocolVersion == 1)
                {
                    BuildNotUpdate = true;

                    // count the parameters to be built
                    int parameterCount = 0;
                    for (int i = 0; i < RandomAccessParameterNodeSet.Count; i++)
                    {
                        Node = RandomAccessParameterNodeSet.Item(i);
                        // Nodes whose first child is not Group are not counted, and the main loop
                        // skips them too.
                        if (String.Compare(Node.ChildNodes[0].Name, "Group") == 0)
                        {
                            string countGroup = Node.ChildNodes[0].InnerText;
                            if (countGroup.ToLower() == "interfaces" || countGroup.ToLower() == "general" || countGroup.ToLower() == "tcop")
                            {
                                continue;
                            }
                            parameterCount++;
                        }
                    }
                    // Example: five nodes, one in group general and one type 1 with NbBytes 3. The
                    // array gets length 4, three slots are filled, and the last stays null.
                    m_SelsatiaDevice.RandomAccessParameters = new RandomAccessParameter[parameterCount];
                }
                else
                {
                    // Under this branch the update path below writes nothing, because it requires
                    // protocol 1.
                    BuildNotUpdate = false;
                }

                string group;
                string UserPrompt, ParameterName, Comment;
                string DefaultValue, ListOfBranches;
                uint numFlashType;
				for (int i = 0; i < RandomAccessParameterNodeSet.Count; i++)
				{
					Node = RandomAccessParameterNodeSet.Item(i);

					if (String.Compare(Node.ChildNodes[0].Name, "Group")==0)
					{
						group = Node.ChildNodes[0].InnerText;
						if(group.ToLower() == "interfaces" || group.ToLower() == "general" || group.ToLower() == "tcop")
						{
							continue;
						}
					}
					else
					{
                        // The message appears once for each node without a Group, and that node is
                        // then skipped.
                        MessageBox.Show("Corrupted XML! Group is not defined for at least one of the parameters.","Warning: Corrupted file",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
						continue;
					}
					// Child index 4 is the type, and child 6 holds the value. Types 0, 1, 2, 4 and
					// 7 keep the text as is. Type 3 reads an integer from character 4 onward, with
					// 0 meaning "False" and anything else "True". Type 5 parses hex after a
					// two-character prefix. Type 6 stays as text under protocol 1, and otherwise
					// is Base64 turned into "0x" plus hex bytes.
					type = (UInt32)Convert.ToInt32(Node.ChildNodes[4].InnerText);  
					switch (type)
					{
						case 0:
						case 1:
						case 2:
						case 4:
						case 7:
							Value = Node.ChildNodes[6].InnerText;
							break;
						default:
							if(type == 3)
							{
								// Example: "0x000000" becomes "0000" after the first four
								// characters are dropped. That parses to 0, so the value is
								// "False".
								if( Convert.ToInt32(Node.ChildNodes[6].InnerText.Substring(4)) == 0)
									Value = "False";
								else
									Value = "True";
							}
							else if(type == 5)
							{
								// Example: "0x7FFF" gives 32767. Base-16 parsing treats "FFFF" as
								// -1, because the bits are read as a signed 16-bit value.
								Value = Convert.ToInt16(Node.ChildNodes[6].InnerText.Substring(2),16);
							}
							else if(type == 6)
							{
                                if (m_SelsatiaDevice.ProtocolVersion == 1)
								{
									Value = Node.ChildNodes[6].InnerText;
								}
								else
								{
                                    // Example: "AQI=" decodes to the bytes 01 and 02, so the value
                                    // becomes "0x0102".
                                    byte[] DefaultValueByte = Convert.FromBase64String(Node.ChildNodes[6].InnerText);
									Value = "0x";
									foreach (byte byteObj in DefaultValueByte)
									{
										Value = Value+byteObj.ToString("X2");
									}
								}
							}
							break;
					}
                    if (BuildNotUpdate)
                    {
                        ParameterName = Node.ChildNodes[0].InnerText;
                        UserPrompt = Node.ChildNodes[1].InnerText;
                        Comment = Node.ChildNodes[2].InnerText.Trim();
                        DefaultValue = Node.ChildNodes[3].InnerText;
                        // The first two characters of child 5 are dropped before the hex parse. If
                        // the parse fails, numFlashType is 0.
                        UInt32.TryParse(Node.ChildNodes[5].InnerText.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out numFlashType);
                        ListOfBranches = Node.ChildNodes[6].InnerText;
                        // If NbBytes does not parse, RawSize is 0. A string is then discarded as
                        // shorter than 8, while types 0 and 1 pass the even test.
                        UInt16.TryParse(Node.ChildNodes[7].InnerText, out RawSize);

                        if (type == 1 || type == 0)
                        {
                            // Types 0 and 1 with an odd byte count are discarded, and no array
                            // slot is used for them.
                            if (RawSize % 2 == 1)
                            {
                                MessageBox.Show("Parameter '" + Comment + "' is an Hex. Its 'NbBytes' must be even, not odd.", "SelsaTia Warning: Parameter discarded", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                continue;
                            }
                        }

                        // Strings shorter than 8 bytes are only reported and are left out of the
                        // array. Because of this, the array can end with unused null slots.
                        if (type == 4 && RawSize < 8)
                        {
                            MessageBox.Show("Parameter '" + Comment + "' is a String. Its 'NbBytes' must be at least 8", "SelsaTia Warning: Parameter discarded", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        }
                        else
                        {
                            // The index stays inside the array, because the counting loop and this
                            // branch count the same kept nodes, minus the ones discarded here.
                            m_SelsatiaDevice.RandomAccessParameters[RandomAccessParametersSize] = new RandomAccessParameter(Comment, DefaultValue, ParameterName, UserPrompt, numFlashType, (ushort)type, RawSize, ListOfBranches);
                            RandomAccessParametersSize++;

                            if (Node.ChildNodes[2].InnerText == "CustomerPasswordHash")
                            {
                                // The hash is the value with its first two characters, the "0x"
                                // prefix, removed and upper-cased.
                                m_HashFromXML = Value.ToString().ToUpper().Substring(2, Value.ToString().Length - 2);
                            }
                        }
                    }
                    else
                    {
                        if (Node.ChildNodes[2].InnerText == "CustomerPasswordHash")
                        {
                            // Example: a protocol-1 value "0xab12" becomes "AB12".
                            m_HashFromXML = Value.ToString().ToUpper().Substring(2, Value.ToString().Length - 2);
                        }

                        // When updating, the values are matched to the existing entries by
                        // position, not by name, so the nodes the build discarded are skipped
                        // here too. The bound check stops extra nodes from going past the array.
                        UInt16.TryParse(Node.ChildNodes[7].InnerText, out RawSize);
                        if (((type == 1 || type == 0) && RawSize % 2 == 1) || (type == 4 && RawSize < 8)) continue;
                        if (m_SelsatiaDevice.ProtocolVersion == 1 && RandomAccessParametersSize < m_SelsatiaDevice.RandomAccessParameters.Length)
                        {
                            // The value is stored as text, and UpToDate is cleared on each entry
                            // that gets a new value.
                            m_SelsatiaDevice.RandomAccessParameters[RandomAccessParametersSize].Value = Value.ToString();
                            m_SelsatiaDevice.RandomAccessParameters[RandomAccessParametersSize].UpToDate = false;
                            RandomAccessParametersSize++;
                        }
                    }
				}
			}
		}

		private void DestroyConfig()
		{
			// The device's parameter store is cleared first, and then the temporary copy if it has
			// entries.
			m_SelsatiaDevice.clearParameters();			
			if(!m_ParametersTemp.isEmpty())
				m_ParametersTemp.clear();
            // The headed parameter list is cleared only when it has entries.
            if (m_SelsatiaDevice.m_HeadedParameters.m_Parameters.Count > 0)
                m_SelsatiaDevice.m_HeadedParameters.m_Parameters.Clear();
		}

        #region Read Config.ini

        /// <summary>
        /// Returns true only when config.ini exists next to the program and [Test]
        /// ShowGUIInBatchMode reads as "T". A read exception is shown in a message box and gives
        /// false.
        /// </summary>
        private bool GetShowGUIInBatchModeValue() //[Important !!!]
        {
            bool ret;
            StringBuilder pbuffer = null;
            string path = null;
            System.Exception ex = null;

            ret = false;
            path = Module1.GetCurrentPath() + "\\config.ini";
            if (false == File.Exists(path))
            {
                ret = false;
            }
            else
            {
                try
			    {
                    pbuffer = new StringBuilder(1024);

                    int ntmp;
                    uint iret;
                    // Reads up to 1024 characters with "" as the default, so a missing key leaves
                    // the buffer empty and the result false.
                    ntmp = Module1.MyGetPrivateProfileString("Test", "ShowGUIInBatchMode", "", pbuffer, 1024, path);
				    iret = Module1.GetLastError();
                    // Error 2 (file not found) counts as false. Otherwise only the value "T", in
                    // any case, counts as true, and a read error is shown and returns false.
                    if(iret == 2) // ERROR_FILE_NOT_FOUND
                    {
                        ret = false;
                    }
                    else
                    {
                        // The value is upper-cased before the comparison, so "t" counts as true,
                        // but "true" becomes "TRUE" and does not.
                        if (0 == pbuffer.ToString().ToUpper().CompareTo("T"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }	
				}
				catch (System.Exception e)
				{
					ex = e;
                    MessageBox.Show(ex.Message, "Read ini fail", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
				}
            }
			
			return ret;
        }

        private void checkBox_AutoRun_CheckedChanged(object sender, EventArgs e)
        {
            // Only the field follows the checkbox here. The ini file is written in CleanUp through
            // SavePluggedInAndRunValue.
            m_AutoRun = checkBox_AutoRun.Checked;
        }

        private void SavePluggedInAndRunValue()
        {
            string pbuffer;
            string path;
            System.Exception ex;

            path = null;
            pbuffer = null;
            ex = null;
            try
            {
                // The path is the same config.ini that the two read methods use.
                path = Module1.GetCurrentPath() + "\\config.ini";
                pbuffer = "";
                if (checkBox_AutoRun.Checked)
                {
                    pbuffer = "T";
                }
                else
                {
                    pbuffer = "F";
                }
                // Writes "T" or "F" under [Test] PluggedInAndRun, the same key that
                // GetPluggedInAndRunValue reads back.
                Module1.MyWritePrivateProfileString("Test", "PluggedInAndRun", pbuffer, path);
            }
            catch (Exception e)
            {
                ex = e;
                // A write failure is shown and swallowed, so CleanUp goes on to dispose the
                // components.
                MessageBox.Show(ex.Message, "Store ini parameter fail", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Same rules as GetShowGUIInBatchModeValue, but for the PluggedInAndRun key that
        /// SavePluggedInAndRunValue writes.
        /// </summary>
        private bool GetPluggedInAndRunValue() //[Important !!!]
        {
            bool ret;
            StringBuilder pbuffer = null;
            string path = null;
            System.Exception ex = null;

            ret = false;
            path = Module1.GetCurrentPath() + "\\config.ini";
            if (false == File.Exists(path))
            {
                ret = false;
            }
            else
            {
                try
                {
                    pbuffer = new StringBuilder(1024);

                    int ntmp;
                    uint iret;
                    // The read fills at most 1024 characters, with an empty default when the key
                    // is missing.
                    ntmp = Module1.MyGetPrivateProfileString("Test", "PluggedInAndRun", "", pbuffer, 1024, path);
                    iret = Module1.GetLastError();
                    // The same rule as ShowGUIInBatchMode: only "T", in any case, counts as true.
                    if (iret == 2) // ERROR_FILE_NOT_FOUND
                    {
                        ret = false;
                    }
                    else
                    {
                        if (0 == pbuffer.ToString().ToUpper().CompareTo("T"))
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    ex = e;
                    MessageBox.Show(ex.Message, "Read ini fail", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }

            return ret;
        }

        #endregion



        /// <summary>
        /// CleanUp deletes this file when the path is non-empty, and pauses when the path is not
        /// null.
        /// </summary>
        public string p_FilePath;
        public string ProBatchFile;

        private Button button1;
        public bool ProVersion;
        private Panel panel1;

        public bool exit_loop;

        //Pro version value
        short rotation;
        bool m_UseVersionMask;

        private Button button_Config;
        private Button button_Start;
        private Button button_Golden;
        private ProgressBar progressBar_Main;

        /// <summary>
        /// CleanUp runs only on an explicit dispose, and base.Dispose still runs if it throws.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				try {
					CleanUp();
				} finally {
					base.Dispose(true);
				}
				return;
			}
			// With false, as from a finalizer, CleanUp is skipped and no managed member is
			// touched.
			base.Dispose(false);
		}

		#region Define variable
		private ToolTip toolTip1;
		/// <summary>
		/// Device state that every handler reads and writes: DSP_Stopped, RebootDevice, firmwareId,
		/// IsISPMode, and the HID interfaces.
		/// </summary>
		SelsatiaDevice m_SelsatiaDevice;
		private RichTextBox richTextBox_Console;
		/// <summary>
		/// Cleared by DeviceDisconnect.
		/// </summary>
		private string m_XMLConfigPath;
		
		private TextBox textBox_Status;
        private TextBox textBox_Model;
        private PictureBox pictureBox_pass;
        private PictureBox pictureBox_fail;
        private PictureBox pictureBox_run;
        private Button button2;
        private Button button3;
        private TextBox textBox_SN;
        private TextBox textBox_HWID;
        private Label label1;
        private Label label2;
        private CheckBox checkBox_Continue;

		PointF[,] prevCoords;

		int NPOINTS_HISTORY=40;

		bool paintMode;
		int kr;
		Image trackedTouchesImg;
		Graphics trackedTouchesGfx;
		Graphics trackedTouchesGfxCopy;
		SolidBrush myBrush;

		Brush[] myColors;
		Brush[] myBasicColors;
		Brush[] myLum75Colors;
		Brush[] myFluoColors;
		Brush[] myVivaciousColors;

		
		String m_SerialNumber;
		int    m_HardwareId;
		
		TouchesContainer m_Touches;
		TouchesContainer m_prevTouches;
		int r,c,idx,radius;
		int ximage,yimage,zimage;

		private PTool_Params PTool_Params_wnd;
		
		/// <summary>
		/// Upper-case hash taken from the Hash header node or from the CustomerPasswordHash
		/// parameter. It is cleared when building without a Hash node.
		/// </summary>
		string m_HashFromXML;
		
        /// <summary>
        /// Emptied by DestroyConfig on each disconnect.
        /// </summary>
        parameters.Parameters m_ParametersTemp;

        private Button button_Advance;
		bool connect_first_time;
		
		#endregion
		
		private System.Windows.Forms.OpenFileDialog i_OpenFileDialog;
		
		//========================================
		// Main
		bool m_AutoRun;


        private Label label3;
        private TextBox textBox_XmlID2;
        private Label label4;
        private TextBox textBox_XmlID1;
        private FullScreen m_FullScreen;

        /// <summary>
        /// Runs the tests and golden saves. Its three events are detached in CleanUp.
        /// </summary>
        TestProgram m_TestProgram;

        #region PToolEvent

        public string ProBatchFlag;

        private Label label_ICSerialNumber;
        private TextBox textBox_ICSerialNumber;

        private CheckBox checkBox_AutoRun;
        public string ProBatchFlag2;
        

        #endregion

        /// <summary>
        /// These delegates match the handler signature, so Invoke and BeginInvoke can call the
        /// handlers again on the UI thread.
        /// </summary>
        private delegate void dCatchChangeRichTextBoxColor(object Sender, EventArgs e);
        private delegate void dCatchClickConDisconButton(object Sender, EventArgs e);
        private delegate void dCatchExecute(object Sender, EventArgs e);
        public delegate void dCatchMonitorReset(object Sender, EventArgs e);
    }
}
