/*
 * Shows a small form that waits for one barcode typed or scanned into a text box and hands it back
 * through sBarCode once the form closes. Each constructor sets its fields before
 * InitializeComponent builds the controls. The Load handler may then start a one-second timer.
 * Either the key handler or the timer's last tick stops the timer and closes the form, so
 * whichever comes first decides the result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BriteFen
{
    /// <summary>
    /// Dialog that collects one barcode; on timeout sBarCode is left empty.
    /// </summary>
    public class BarCodeRead : Form
    {
        String sBarCodeText = "";
        /// <summary>
        /// The key handler compares the text length against this value. The parameterless
        /// constructor leaves it at 0, so there any key pressed on an empty box closes the dialog
        /// with an empty string.
        /// </summary>
        int m_BarCodeLength;
        int m_UseCountdown;
        const int m_iCountDown = 30;
        /// <summary>
        /// Counts timer ticks since Load. It is reset there only when the countdown is on.
        /// </summary>
        int time_count;

        /// <summary>
        /// The countdown starts only when pUseCountdown is exactly 1.
        /// </summary>
        public BarCodeRead(int pBarCodeLength, int pUseCountdown)
        {
            bool initialized = false;
            try
            {
                m_BarCodeLength = pBarCodeLength;
                m_UseCountdown = pUseCountdown;
                InitializeComponent();
                initialized = true;
            }
            finally
            {
                // If InitializeComponent throws, the half-built form is disposed before the
                // exception leaves the constructor.
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Leaves the expected length at 0 and the countdown off.
        /// </summary>
        public BarCodeRead()
        {
            bool initialized = false;
            try
            {
                InitializeComponent();
                initialized = true;
            }
            finally
            {
                if (!initialized)
                {
                    base.Dispose(true);
                }
            }
        }
        #region IDisposable Members
        /// <summary>
        /// The components container, which owns the timer, is disposed before the base form. The
        /// finally block still disposes the form if that step throws.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion

        void DisposeComponents()
        {

            if (components != null)
            {
                components.Dispose();
            }
        }

        public string sBarCode
        {
            get
            {
                return this.sBarCodeText;
            }
            set
            {
                this.sBarCodeText = value;
            }
        }
        private System.Windows.Forms.TextBox textBox_BarCode;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Timer timer_WaitBarCode;
        private System.Windows.Forms.Label label_CountDown;
        /// <summary>
        /// The timer is created inside components, so DisposeComponents also disposes it.
        /// </summary>
        public void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BarCodeRead));
            this.textBox_BarCode = new System.Windows.Forms.TextBox();
            this.components = new System.ComponentModel.Container();
            this.timer_WaitBarCode = new System.Windows.Forms.Timer(this.components);
            this.label_CountDown = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // textBox_BarCode
            // 
            this.textBox_BarCode.Location = new System.Drawing.Point(1, 50);
            this.textBox_BarCode.MaxLength = 50;
            this.textBox_BarCode.Name = "textBox_BarCode";
            this.textBox_BarCode.Size = new System.Drawing.Size(282, 22);
            this.textBox_BarCode.TabIndex = 0;
            this.textBox_BarCode.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_BarCode_KeyDown);
            // 
            // timer_WaitBarCode
            // 
            this.timer_WaitBarCode.Interval = 1000;
            this.timer_WaitBarCode.Tick += new System.EventHandler(this.timer_WaitBarCode_Tick);
            // 
            // label_CountDown
            // 
            this.label_CountDown.AutoSize = true;
            this.label_CountDown.Location = new System.Drawing.Point(2, 32);
            this.label_CountDown.Name = "label_CountDown";
            this.label_CountDown.Size = new System.Drawing.Size(0, 12);
            this.label_CountDown.TabIndex = 1;
            // 
            // BarCodeRead
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(284, 107);
            this.Controls.Add(this.label_CountDown);
            this.Controls.Add(this.textBox_BarCode);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BarCodeRead";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "BarCodeRead";
            this.Load += new System.EventHandler(this.BarCodeRead_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void textBox_BarCode_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyDown fires before the key's character reaches the text, so the length seen here
            // excludes this key. Enter with the wrong length clears the box and keeps the dialog
            // open. Once the text has the expected length, Enter or any other key closes it with
            // that text.
            if ((e.KeyCode == Keys.Enter) & (this.textBox_BarCode.Text.Length != m_BarCodeLength))
            {
                this.textBox_BarCode.Text = "";
            }
            else if ((e.KeyCode == Keys.Enter) | (this.textBox_BarCode.Text.Length == m_BarCodeLength))
            {
                // The text is copied out before the box is cleared and the form closed, so the
                // caller can still read it through sBarCode after closing.
                this.sBarCode = this.textBox_BarCode.Text;
                this.textBox_BarCode.Text = "";
                this.timer_WaitBarCode.Stop();
                this.Close();
            }
        }

        private void timer_WaitBarCode_Tick(object sender, EventArgs e)
        {
            time_count++;
            // After 5 ticks this shows 25 seconds; at the 1000 ms interval the dialog closes after
            // 30 ticks.
            int remained_time = m_iCountDown - time_count;
            // The label stays empty until the first tick, one second after Load.
            label_CountDown.Text = "Wait the barcode input : " + remained_time.ToString() + " seconds";

            if (time_count == m_iCountDown)
            {
                // Timing out clears sBarCode, so the caller gets an empty string rather than
                // partial input.
                this.sBarCode = "";
                this.textBox_BarCode.Text = "";
                this.timer_WaitBarCode.Stop();
                this.Close();
            }
        }

        /// <summary>
        /// Without the countdown, no timer runs, so the dialog stays open until the key handler
        /// closes it.
        /// </summary>
        private void BarCodeRead_Load(object sender, EventArgs e)
        {
            if (m_UseCountdown == 1)
            {
                time_count = 0;
                this.timer_WaitBarCode.Start();
            }
        }
    }
}
