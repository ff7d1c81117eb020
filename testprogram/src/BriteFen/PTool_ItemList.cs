/*
 * Shows a fixed catalogue of test steps and inserts the chosen one into a test program at a preset
 * position. Both constructors build the same ordered list of sample items and bind it to the list
 * box, which shows each item's Type and holds its Description as the value. Picking an entry fills
 * the details box and enables Insert. Insert, or a double-click, reads the position from the
 * hidden up-down control, maps the selected index to a constructor call, and passes the new item
 * to addBeforeTestItem. It then raises m_UpdateStatus and closes. Callers use the constructor that
 * takes the program and call setPosition before showing the dialog.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace BriteFen
{
    /// <summary>
    /// Dialog that lists the test steps that can be added and inserts the chosen one into the given
    /// TestProgram. The caller sets the insert position with setPosition before showing the dialog.
    /// </summary>
    public class PTool_ItemList : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button button_add;
		private System.Windows.Forms.Button button_cancel;
		/// <summary>
		/// Bound to sourceList in the constructors. Its SelectedIndex is the only thing
		/// button_add_Click uses to choose which step to create.
		/// </summary>
		private System.Windows.Forms.ListBox listBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.GroupBox groupBox1;
		/// <summary>
		/// Read-only. It shows the Description of the selected entry and is emptied whenever the
		/// selection changes.
		/// </summary>
		private System.Windows.Forms.RichTextBox richTextBox_details;
		/// <summary>
		/// Stores the insert position. It is hidden and disabled, so the user cannot edit it.
		/// setPosition writes it and button_add_Click reads it. Its range is 0 to int.MaxValue.
		/// </summary>
		private System.Windows.Forms.NumericUpDown numericUpDown_position;
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The program that receives the new step and whose m_UpdateStatus both button handlers
		/// set. Only the constructor that takes a TestProgram assigns it. The parameterless
		/// constructor leaves it null.
		/// </summary>
		private testprogram.TestProgram m_TestProgram;
		/// <summary>
		/// Builds the catalogue and binds it to the list, then keeps the given program as the
		/// target for Insert.
		/// </summary>
		public PTool_ItemList(testprogram.TestProgram p_TestProgram)
		{
			// Any exception while building the form disposes it and rethrows, so the caller never
			// receives a partly built dialog.
			try
			{
				//
				// Required for Windows Form Designer support
				//
				this.InitializeComponent();
				// The order of these entries sets the list indexes that button_add_Click switches
				// on, 0 to 40. Keep it in step with that switch and with the other constructor.
				ArrayList sourceList = new ArrayList();

				// The list entries are built with a single argument and are used only to show
				// their Type and Description. Insert never adds these objects. It creates a fresh
				// item with the same first argument inside the switch.
				sourceList.Add(new testprogram.testitem.ConnepelreVan(2));
				sourceList.Add(new testprogram.testitem.DeviceInfo(15));
				sourceList.Add(new testprogram.testitem.DeviceInfo(107));
				sourceList.Add(new testprogram.testitem.DeviceInfo(16));
				// The ShortCheck entries take indexes 4 to 11 with arguments 0, 1, 2, 3, 5, 6, 7
				// and 8. From index 8 onward the index no longer equals argument + 4, so index 8
				// maps to ShortCheck(5).
				sourceList.Add(new testprogram.testitem.ShortCheck(0));
				sourceList.Add(new testprogram.testitem.ShortCheck(1));
				sourceList.Add(new testprogram.testitem.ShortCheck(2));
				sourceList.Add(new testprogram.testitem.ShortCheck(3));
				sourceList.Add(new testprogram.testitem.ShortCheck(5));
				sourceList.Add(new testprogram.testitem.ShortCheck(6));
				sourceList.Add(new testprogram.testitem.ShortCheck(7));
				sourceList.Add(new testprogram.testitem.ShortCheck(8));
				
				// Indexes 12 to 27: OpenShort, NoiseTest, ProgFlash, SetupConfig and DrawBar, in
				// that order.
				sourceList.Add(new testprogram.testitem.OpenShort(0));
				sourceList.Add(new testprogram.testitem.OpenShort(20));
				sourceList.Add(new testprogram.testitem.NoiseTest(0));
				sourceList.Add(new testprogram.testitem.NoiseTest(1));
				sourceList.Add(new testprogram.testitem.ProgFlash(0));
				sourceList.Add(new testprogram.testitem.ProgFlash(1));
				sourceList.Add(new testprogram.testitem.ProgFlash(2));
				sourceList.Add(new testprogram.testitem.ProgFlash(3));
				sourceList.Add(new testprogram.testitem.SetupConfig(0));
				sourceList.Add(new testprogram.testitem.SetupConfig(1));
				sourceList.Add(new testprogram.testitem.DrawBar(0));
				sourceList.Add(new testprogram.testitem.DrawBar(1));
				sourceList.Add(new testprogram.testitem.DrawBar(2));
				sourceList.Add(new testprogram.testitem.DrawBar(3));
				sourceList.Add(new testprogram.testitem.DrawBar(4));
				sourceList.Add(new testprogram.testitem.DrawBar(5));

				// The TouchPanel entries take indexes 28 to 35 with arguments 0, 1, 3, 6, 7, 8, 9
				// and 11. For example, index 30 is TouchPanel(3), and case 30 must build
				// TouchPanel(3) too.
				sourceList.Add(new testprogram.testitem.TouchPanel(0));
				sourceList.Add(new testprogram.testitem.TouchPanel(1));
				sourceList.Add(new testprogram.testitem.TouchPanel(3));
				sourceList.Add(new testprogram.testitem.TouchPanel(6));
				sourceList.Add(new testprogram.testitem.TouchPanel(7));
				sourceList.Add(new testprogram.testitem.TouchPanel(8));
				sourceList.Add(new testprogram.testitem.TouchPanel(9));
				sourceList.Add(new testprogram.testitem.TouchPanel(11));
				sourceList.Add(new testprogram.testitem.PanelShift(0));
				sourceList.Add(new testprogram.testitem.PanelShift(1));
				sourceList.Add(new testprogram.testitem.PanelShift(2));
				sourceList.Add(new testprogram.testitem.BarCodeInfo(0));
				// This is the last entry, at index 40, so the list holds 41 entries and matches
				// cases 0 to 40 in button_add_Click.
				sourceList.Add(new testprogram.testitem.LineToLine(0));

				// Add the collection to the ListBox control.
				this.listBox1.DataSource = sourceList;
				// Each entry shows its Type in the list, and SelectedValue returns its
				// Description, which is what the details box displays.
				this.listBox1.DisplayMember = "Type";
				this.listBox1.ValueMember ="Description";

				richTextBox_details.Text = "";
				this.listBox1.Refresh();

				// Binding a DataSource selects the first entry. Clearing the selection here keeps
				// Insert disabled until the user picks an item.
				this.listBox1.SelectedIndex = -1;
				// The test program is stored only after the list is bound, so an exception above
				// never leaves a half-built dialog holding it.
				m_TestProgram = p_TestProgram;
			}
			catch
			{
				// Dispose runs before the bare throw, which rethrows the original exception with
				// its stack trace intact.
				this.Dispose();
				throw;
			}
		}
		/// <summary>
		/// Builds the same list as the other constructor but leaves m_TestProgram unset and keeps
		/// the first entry selected.
		/// </summary>
		public PTool_ItemList()
		{
			// Same cleanup rule as the other constructor: dispose the form, then rethrow.
			try
			{
				//
				// Required for Windows Form Designer support
				//
				this.InitializeComponent();
				// Must list the same entries in the same order as the other constructor, since
				// both feed the same index switch.
				ArrayList sourceList = new ArrayList();

				sourceList.Add(new testprogram.testitem.ConnepelreVan(2));
				sourceList.Add(new testprogram.testitem.DeviceInfo(15));
				sourceList.Add(new testprogram.testitem.DeviceInfo(107));
				sourceList.Add(new testprogram.testitem.DeviceInfo(16));
				sourceList.Add(new testprogram.testitem.ShortCheck(0));
				sourceList.Add(new testprogram.testitem.ShortCheck(1));
				sourceList.Add(new testprogram.testitem.ShortCheck(2));
				sourceList.Add(new testprogram.testitem.ShortCheck(3));
				sourceList.Add(new testprogram.testitem.ShortCheck(5));
				sourceList.Add(new testprogram.testitem.ShortCheck(6));
				sourceList.Add(new testprogram.testitem.ShortCheck(7));
				sourceList.Add(new testprogram.testitem.ShortCheck(8));
				sourceList.Add(new testprogram.testitem.OpenShort(0));
				sourceList.Add(new testprogram.testitem.OpenShort(20));
				sourceList.Add(new testprogram.testitem.NoiseTest(0));
				sourceList.Add(new testprogram.testitem.NoiseTest(1));
				sourceList.Add(new testprogram.testitem.ProgFlash(0));
				sourceList.Add(new testprogram.testitem.ProgFlash(1));
				sourceList.Add(new testprogram.testitem.ProgFlash(2));
				sourceList.Add(new testprogram.testitem.ProgFlash(3));
				sourceList.Add(new testprogram.testitem.SetupConfig(0));
				sourceList.Add(new testprogram.testitem.SetupConfig(1));
				sourceList.Add(new testprogram.testitem.DrawBar(0));
				sourceList.Add(new testprogram.testitem.DrawBar(1));
				sourceList.Add(new testprogram.testitem.DrawBar(2));
				sourceList.Add(new testprogram.testitem.DrawBar(3));
				sourceList.Add(new testprogram.testitem.DrawBar(4));
				sourceList.Add(new testprogram.testitem.DrawBar(5));

				sourceList.Add(new testprogram.testitem.TouchPanel(0));
				sourceList.Add(new testprogram.testitem.TouchPanel(1));
				sourceList.Add(new testprogram.testitem.TouchPanel(3));
				sourceList.Add(new testprogram.testitem.TouchPanel(6));
				sourceList.Add(new testprogram.testitem.TouchPanel(7));
				sourceList.Add(new testprogram.testitem.TouchPanel(8));
				sourceList.Add(new testprogram.testitem.TouchPanel(9));
				sourceList.Add(new testprogram.testitem.TouchPanel(11));
				sourceList.Add(new testprogram.testitem.PanelShift(0));
				sourceList.Add(new testprogram.testitem.PanelShift(1));
				sourceList.Add(new testprogram.testitem.PanelShift(2));
				sourceList.Add(new testprogram.testitem.BarCodeInfo(0));
				sourceList.Add(new testprogram.testitem.LineToLine(0));

				// Add the collection to the ListBox control.
				this.listBox1.DataSource = sourceList;
				this.listBox1.DisplayMember = "Type";
				this.listBox1.ValueMember ="Description";

				// This runs after binding. Any text the bound selection put in the details box is
				// cleared, so the box starts empty even though an entry stays selected.
				richTextBox_details.Text = "";
			}
			catch
			{
				this.Dispose();
				throw;
			}
		}
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Both branches pass the call to the base form. Only the disposing path also releases
            // the designer components.
            if (disposing)
            {
                // InitializeComponent never assigns components, so it stays null here unless other
                // code sets it. The check keeps Dispose from touching a missing container.
                if (components != null)
                {
                    components.Dispose();
                }
                // The base form's Dispose releases the child controls and the window handle.
                base.Dispose(disposing);
            }
			else
			{
				// Finalizer path. Only the base form is told to dispose, and managed components
				// are left alone.
				base.Dispose(disposing);
			}
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PTool_ItemList));
            this.button_add = new System.Windows.Forms.Button();
            this.button_cancel = new System.Windows.Forms.Button();
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.richTextBox_details = new System.Windows.Forms.RichTextBox();
            this.numericUpDown_position = new System.Windows.Forms.NumericUpDown();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_position)).BeginInit();
            this.SuspendLayout();
            // 
            // button_add
            // 
            this.button_add.Enabled = false;
            this.button_add.Location = new System.Drawing.Point(52, 309);
            this.button_add.Name = "button_add";
            this.button_add.Size = new System.Drawing.Size(75, 23);
            this.button_add.TabIndex = 0;
            this.button_add.Text = "Insert";
            this.button_add.UseVisualStyleBackColor = true;
            this.button_add.Click += new System.EventHandler(this.button_add_Click);
            // 
            // button_cancel
            // 
            this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button_cancel.Location = new System.Drawing.Point(215, 309);
            this.button_cancel.Name = "button_cancel";
            this.button_cancel.Size = new System.Drawing.Size(75, 23);
            this.button_cancel.TabIndex = 0;
            this.button_cancel.Text = "Cancel";
            this.button_cancel.UseVisualStyleBackColor = true;
            this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
            // 
            // listBox1
            // 
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(12, 35);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(313, 147);
            this.listBox1.TabIndex = 1;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            this.listBox1.DoubleClick += new System.EventHandler(this.listBox1_DoubleClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(115, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Pick one item in the list";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.richTextBox_details);
            this.groupBox1.Location = new System.Drawing.Point(14, 197);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(311, 93);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Details";
            // 
            // richTextBox_details
            // 
            this.richTextBox_details.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBox_details.Location = new System.Drawing.Point(6, 19);
            this.richTextBox_details.Name = "richTextBox_details";
            this.richTextBox_details.ReadOnly = true;
            this.richTextBox_details.Size = new System.Drawing.Size(228, 68);
            this.richTextBox_details.TabIndex = 0;
            this.richTextBox_details.Text = "";
            // 
            // numericUpDown_position
            // 
            this.numericUpDown_position.Enabled = false;
            this.numericUpDown_position.Location = new System.Drawing.Point(202, 7);
            this.numericUpDown_position.Maximum = int.MaxValue;
            this.numericUpDown_position.Name = "numericUpDown_position";
            this.numericUpDown_position.ReadOnly = true;
            this.numericUpDown_position.Size = new System.Drawing.Size(55, 20);
            this.numericUpDown_position.TabIndex = 4;
            this.numericUpDown_position.Visible = false;
            // 
            // PTool_ItemList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button_cancel;
            this.ClientSize = new System.Drawing.Size(337, 344);
            this.Controls.Add(this.numericUpDown_position);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listBox1);
            this.Controls.Add(this.button_cancel);
            this.Controls.Add(this.button_add);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PTool_ItemList";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "P-Tool - Item List";
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_position)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

		/// <summary>
		/// Keeps the details box and the Insert button in step with the list selection. It runs on
		/// every selection change, including the one caused by binding the DataSource.
		/// </summary>
		private void listBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			richTextBox_details.Text = "";
			// SelectedIndex is -1 when the selection is cleared. The details box is emptied first
			// so it never shows text from a previous selection.
			if (this.listBox1.SelectedIndex != -1)
			{
				// Because ValueMember is "Description", SelectedValue here is the selected entry's
				// Description. For example, picking index 2 shows the Description of
				// DeviceInfo(107).
				richTextBox_details.Text = listBox1.SelectedValue.ToString();
				// The button is only ever enabled here. It stays enabled even after the selection
				// is cleared later.
				this.button_add.Enabled = true;
			}
		}

		/// <summary>
		/// button_cancel is the form's CancelButton, so pressing Escape also runs this handler. Its
		/// DialogResult of Cancel is what a ShowDialog caller receives.
		/// </summary>
		private void button_cancel_Click(object sender, System.EventArgs e)
		{
			// Marks the program for an update even though nothing was inserted.
			this.m_TestProgram.m_UpdateStatus = true;
			// Nothing is added to the program on this path. Only the update flag changes.
			this.Close();
		}

		/// <summary>
		/// Turns the selected list index into a newly built test item at the stored position. It
		/// inserts the item through addBeforeTestItem, then flags the program and closes. The
		/// double-click handler also calls it.
		/// </summary>
		private void button_add_Click(object sender, System.EventArgs e)
		{
			// The position comes from the hidden, disabled up-down control, so only setPosition
			// can change it. The new item is built with this position and added before it.
			int position = Decimal.ToInt32(numericUpDown_position.Value);
			// A double-click on an empty part of the list can arrive here with nothing selected.
			// Returning leaves the dialog open and the test program unchanged.
			if (this.listBox1.SelectedItem == null)
			{
				return;
			}

			// Each case number must equal the index of the matching entry in sourceList, built in
			// both constructors. Adding, removing or reordering a list entry means renumbering
			// these cases, or the wrong step is inserted with no error. The first constructor
			// argument in each case repeats the one used for the list entry at that index.
			switch (this.listBox1.SelectedIndex)
			{
				// Index 0. The third constructor argument is the label for the new step. Only this
				// switch supplies it, not the list entry.
				case 0:
				{
					testprogram.testitem.ConnepelreVan connepelreVan = new testprogram.testitem.ConnepelreVan(2, position, "Reset Device");
					this.m_TestProgram.addBeforeTestItem(position, connepelreVan);
					break;
				}
				case 1:
				{
					// Indexes 1 to 3 are all DeviceInfo but with different codes: 15, 107 and 16,
					// in list order. The code is not ascending here, so index 2 is 107, not 16.
					testprogram.testitem.DeviceInfo DeviceInfo = new testprogram.testitem.DeviceInfo(15, position, "Check FWID");
					this.m_TestProgram.addBeforeTestItem(position, DeviceInfo);
					break;
				}
				case 2:
				{
					testprogram.testitem.DeviceInfo DeviceInfo = new testprogram.testitem.DeviceInfo(107, position, "Get HW/SN/FW");
					this.m_TestProgram.addBeforeTestItem(position, DeviceInfo);
					break;
				}
				case 3:
				{
					testprogram.testitem.DeviceInfo DeviceInfo = new testprogram.testitem.DeviceInfo(16, position, "Check External Library");
					this.m_TestProgram.addBeforeTestItem(position, DeviceInfo);
					break;
				}
				case 4:
				{
					testprogram.testitem.ShortCheck ShortCheck = new testprogram.testitem.ShortCheck(0, position, "Short Check - Std");
					this.m_TestProgram.addBeforeTestItem(position, ShortCheck);
					break;
				}
				case 5:
				{
					testprogram.testitem.ShortCheck ShortCheck = new testprogram.testitem.ShortCheck(1, position, "Short Check - CD");
					this.m_TestProgram.addBeforeTestItem(position, ShortCheck);
					break;
				}
				case 6:
				{
					testprogram.testitem.ShortCheck ShortCheck = new testprogram.testitem.ShortCheck(2, position, "Short Test - CD use Disable Pin");
					this.m_TestProgram.addBeforeTestItem(position, ShortCheck);
					break;
				}
				case 7:
				{
					testprogram.testitem.ShortCheck ShortCheck = new testprogram.testitem.ShortCheck(3, position, "Short Test - CS use Disable Pin(Ratio)");
					this.m_TestProgram.addBeforeTestItem(position, ShortCheck);
					break;
				}
				case 8:
				{
					// Index 8 takes code 5. Neither list has a ShortCheck with code 4, so each
					// case from here to 11 uses the index minus 3.
					testprogram.testitem.ShortCheck ShortCheck = new testprogram.testitem.ShortCheck(5, position, "Short Test - CD use Disable Pin Merge");
					this.m_TestProgram.addBeforeTestItem(position, ShortCheck);
					break;
				}
				case 9:
				{
					testprogram.testitem.ShortCheck ShortCheck = new testprogram.testitem.ShortCheck(6, position, "Short Test - Check Totem for CI2.1S");
					this.m_TestProgram.addBeforeTestItem(position, ShortCheck);
					break;
				}
				case 10:
				{
					testprogram.testitem.ShortCheck ShortCheck = new testprogram.testitem.ShortCheck(7, position, "Short Test - Check Totem for TM1.75");
					this.m_TestProgram.addBeforeTestItem(position, ShortCheck);
					break;
				}
				case 11:
				{
					testprogram.testitem.ShortCheck ShortCheck = new testprogram.testitem.ShortCheck(8, position, "Short Test - Check Totem for TM1.8");
					this.m_TestProgram.addBeforeTestItem(position, ShortCheck);
					break;
				}
				case 12:
				{
					testprogram.testitem.OpenShort OpenShort = new testprogram.testitem.OpenShort(0, position, "Open Short - Avg");
					this.m_TestProgram.addBeforeTestItem(position, OpenShort);
					break;
				}
				case 13:
				{
					// Index 13 uses OpenShort code 20, which repeats the second OpenShort entry in
					// the list.
					testprogram.testitem.OpenShort OpenShort = new testprogram.testitem.OpenShort(20, position, "Open Short_Cell - Avg");
					this.m_TestProgram.addBeforeTestItem(position, OpenShort);
					break;
				}
				case 14:
				{
					testprogram.testitem.NoiseTest NoiseTest = new testprogram.testitem.NoiseTest(0, position, "Noise Test - Min");
					this.m_TestProgram.addBeforeTestItem(position, NoiseTest);
					break;
				}
				case 15:
				{
					testprogram.testitem.NoiseTest NoiseTest = new testprogram.testitem.NoiseTest(1, position, "Noise Test - Max");
					this.m_TestProgram.addBeforeTestItem(position, NoiseTest);
					break;
				}
				case 16:
				{
					testprogram.testitem.ProgFlash ProgFlash = new testprogram.testitem.ProgFlash(0, position, "Program Firmware");
					this.m_TestProgram.addBeforeTestItem(position, ProgFlash);
					break;
				}
				case 17:
				{
					testprogram.testitem.ProgFlash ProgFlash = new testprogram.testitem.ProgFlash(1, position, "Compare Firmware");
					this.m_TestProgram.addBeforeTestItem(position, ProgFlash);
					break;
				}
				case 18:
				{
					testprogram.testitem.ProgFlash ProgFlash = new testprogram.testitem.ProgFlash(2, position, "Update Wif");
					this.m_TestProgram.addBeforeTestItem(position, ProgFlash);
					break;
				}
				case 19:
				{
					testprogram.testitem.ProgFlash ProgFlash = new testprogram.testitem.ProgFlash(3, position, "Check Recovery Firmware Exist");
					this.m_TestProgram.addBeforeTestItem(position, ProgFlash);
					break;
				}
				case 20:
				{
					testprogram.testitem.SetupConfig SetupConfig = new testprogram.testitem.SetupConfig(0, position, "Program Flash (XMLS)");
					this.m_TestProgram.addBeforeTestItem(position, SetupConfig);
					break;
				}
				case 21:
				{
					testprogram.testitem.SetupConfig SetupConfig = new testprogram.testitem.SetupConfig(1, position, "Compare Flash (XMLS)");
					this.m_TestProgram.addBeforeTestItem(position, SetupConfig);
					break;
				}
				case 22:
				{
					testprogram.testitem.DrawBar DrawBar = new testprogram.testitem.DrawBar(0, position, "Draw Test");
					this.m_TestProgram.addBeforeTestItem(position, DrawBar);
					break;
				}
				case 23:
				{
					testprogram.testitem.DrawBar DrawBar = new testprogram.testitem.DrawBar(1, position, "Draw Frame/Cross Advanced Test");
					this.m_TestProgram.addBeforeTestItem(position, DrawBar);
					break;
				}
				case 24:
				{
					testprogram.testitem.DrawBar DrawBar = new testprogram.testitem.DrawBar(2, position, "Draw Frame/Cross Simple Test");
					this.m_TestProgram.addBeforeTestItem(position, DrawBar);
					break;
				}
				case 25:
				{
					testprogram.testitem.DrawBar DrawBar = new testprogram.testitem.DrawBar(3, position, "Four Points Test");
					this.m_TestProgram.addBeforeTestItem(position, DrawBar);
					break;
				}
				case 26:
				{
					testprogram.testitem.DrawBar DrawBar = new testprogram.testitem.DrawBar(4, position, "Ten Touches Test");
					this.m_TestProgram.addBeforeTestItem(position, DrawBar);
					break;
				}
				case 27:
				{
					testprogram.testitem.DrawBar DrawBar = new testprogram.testitem.DrawBar(5, position, "Independent Draw Test");
					this.m_TestProgram.addBeforeTestItem(position, DrawBar);
					break;
				}
				case 28:
				{
					testprogram.testitem.TouchPanel TouchPanel = new testprogram.testitem.TouchPanel(0, position, "Calibration");
					this.m_TestProgram.addBeforeTestItem(position, TouchPanel);
					break;
				}
				case 29:
				{
					testprogram.testitem.TouchPanel TouchPanel = new testprogram.testitem.TouchPanel(1, position, "Show Touch Data");
					this.m_TestProgram.addBeforeTestItem(position, TouchPanel);
					break;
				}
				case 30:
				{
					// Index 30 maps to TouchPanel code 3, because codes 2, 4 and 5 do not appear
					// in the list.
					testprogram.testitem.TouchPanel TouchPanel = new testprogram.testitem.TouchPanel(3, position, "Show Gaussian");
					this.m_TestProgram.addBeforeTestItem(position, TouchPanel);
					break;
				}
				case 31:
				{
					testprogram.testitem.TouchPanel TouchPanel = new testprogram.testitem.TouchPanel(6, position, "Save Raw Data");
					this.m_TestProgram.addBeforeTestItem(position, TouchPanel);
					break;
				}
				case 32:
				{
					testprogram.testitem.TouchPanel TouchPanel = new testprogram.testitem.TouchPanel(7, position, "Local Min Check");
					this.m_TestProgram.addBeforeTestItem(position, TouchPanel);
					break;
				}
				case 33:
				{
					testprogram.testitem.TouchPanel TouchPanel = new testprogram.testitem.TouchPanel(8, position, "Remove Mask");
					this.m_TestProgram.addBeforeTestItem(position, TouchPanel);
					break;
				}
				case 34:
				{
					testprogram.testitem.TouchPanel TouchPanel = new testprogram.testitem.TouchPanel(9, position, "Set Mask");
					this.m_TestProgram.addBeforeTestItem(position, TouchPanel);
					break;
				}
				case 35:
				{
					testprogram.testitem.TouchPanel TouchPanel = new testprogram.testitem.TouchPanel(11, position, "Use Global Reference Image");
					this.m_TestProgram.addBeforeTestItem(position, TouchPanel);
					break;
				}
				case 36:
				{
					testprogram.testitem.PanelShift PanelShift = new testprogram.testitem.PanelShift(0, position, "Measure Spots");
					this.m_TestProgram.addBeforeTestItem(position, PanelShift);
					break;
				}
				case 37:
				{
					testprogram.testitem.PanelShift PanelShift = new testprogram.testitem.PanelShift(1, position, "Measure Edge Corner");
					this.m_TestProgram.addBeforeTestItem(position, PanelShift);
					break;
				}
				case 38:
				{
					testprogram.testitem.PanelShift PanelShift = new testprogram.testitem.PanelShift(2, position, "Inverse Edge Corner");
					this.m_TestProgram.addBeforeTestItem(position, PanelShift);
					break;
				}
				case 39:
				{
					// Index 39 is the only BarCodeInfo entry. Like the other cases, it takes the
					// position both in its constructor and as the insert point.
					testprogram.testitem.BarCodeInfo barCodeInfo = new testprogram.testitem.BarCodeInfo(0, position, "Get BarCode");
					this.m_TestProgram.addBeforeTestItem(position, barCodeInfo);
					break;
				}
				case 40:
				{
					// Index 40 is the last case and matches the final list entry. Any entry added
					// to the list after it falls through to the default branch.
					testprogram.testitem.LineToLine LineToLine = new testprogram.testitem.LineToLine(0, position, "LineToLine - CD average diff");
					this.m_TestProgram.addBeforeTestItem(position, LineToLine);
					break;
				}
				// Reached only when the list holds more entries than there are cases here. The
				// dialog still sets m_UpdateStatus and closes afterwards.
				default:
				{
					// The message box is modal, so the dialog closes only after the user dismisses
					// it.
					MessageBox.Show("Warning: The selected items can't be created.","P-Tool: Error", 
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				}

			}

			// The flag is raised on both Insert and Cancel, so the owner refreshes after the
			// dialog closes either way.
			this.m_TestProgram.m_UpdateStatus = true;
			// Closing ends the dialog after every path except an empty selection, which returned
			// earlier.
			this.Close();
		}

		/// <summary>
		/// Sets the index used as the insert point for the next Insert. If it is never called, the
		/// control keeps its default value of 0. For example, setPosition(3) followed by Insert
		/// builds the item with position 3 and calls addBeforeTestItem(3, item).
		/// </summary>
		public void setPosition(int p_Position)
		{
			// NumericUpDown throws ArgumentOutOfRangeException when Value falls outside
			// Minimum..Maximum. The control's range is 0 to int.MaxValue, so only positions below
			// 0 fail here.
			Decimal tempPos = p_Position;

			// An int converts to Decimal without loss, so the stored value is exactly p_Position.
			// Decimal.ToInt32 in button_add_Click reads it back unchanged.
			numericUpDown_position.Value = tempPos;
		}

		/// <summary>
		/// A double-click acts like pressing Insert, with the same null check and the same
		/// position.
		/// </summary>
		private void listBox1_DoubleClick(object sender, System.EventArgs e)
		{
			// Reuses the Insert handler, which ignores sender and e. A double-click with no entry
			// selected returns there without closing.
			this.button_add_Click(sender,e);	
		}
   }

	/// <summary>
	/// An immutable pair of strings, set once by the constructor and exposed through read-only
	/// properties. Its property names are TestType and NameAndDescription, not the Type and
	/// Description names that the list box binds to.
	/// </summary>
	public class TestItemListElt
	{
		private String m_TestType;
		private String m_NameAndDescription;
		public TestItemListElt(String p_TestType, String p_NameAndDescription)
		{
			m_TestType = p_TestType;
			m_NameAndDescription = p_NameAndDescription;
		}
		/// <summary>
		/// Returns the first constructor argument exactly as passed.
		/// </summary>
		public String TestType
		{
			get{return m_TestType;}
		}
		/// <summary>
		/// Returns the second constructor argument exactly as passed.
		/// </summary>
		public String NameAndDescription
		{
			get{return m_NameAndDescription;}
		}
	}
}
