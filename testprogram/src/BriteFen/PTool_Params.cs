using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using testprogram;
using testprogram.testitem;

namespace BriteFen
{
    /// <summary>
    /// The test-program editor: the program's items in order, Insert (through PTool_ItemList),
    /// Delete, Up and Down, the selected item's name, limits, StrValue, log and console flags,
    /// Save (.clth, or encrypted .enc / .encp with the current password) and Open.
    /// </summary>
    public class PTool_Params : Form
    {
        private readonly TestProgram m_TestProgram;
        private readonly byte[] m_Password;
        private readonly ListBox listBox_Items = new ListBox();
        private readonly TextBox textBox_Name = new TextBox();
        private readonly TextBox textBox_LowLimit = new TextBox();
        private readonly TextBox textBox_HighLimit = new TextBox();
        private readonly TextBox textBox_StrValue = new TextBox();
        private readonly CheckBox checkBox_Log = new CheckBox();
        private readonly CheckBox checkBox_Console = new CheckBox();

        public PTool_Params(TestProgram p_TestProgram, byte[] p_Password)
        {
            m_TestProgram = p_TestProgram;
            m_Password = p_Password;
            Text = "Configuration - " + m_TestProgram.getProgramName();
            ClientSize = new System.Drawing.Size(560, 360);
            StartPosition = FormStartPosition.CenterParent;
            listBox_Items.SetBounds(10, 10, 300, 300);
            // This also fires when RefreshList sets SelectedIndex, so the edit boxes reload from
            // the item after every Apply, Insert, Delete or Move.
            listBox_Items.SelectedIndexChanged += delegate { ShowSelected(); };
            Controls.Add(listBox_Items);
            string[] labels = { "Name", "Low limit", "High limit", "StrValue" };
            TextBox[] boxes = { textBox_Name, textBox_LowLimit, textBox_HighLimit, textBox_StrValue };
            for (int i = 0; i < boxes.Length; i++)
            {
                Controls.Add(new Label { Text = labels[i], Left = 320, Top = 13 + i * 30, Width = 70 });
                boxes[i].SetBounds(395, 10 + i * 30, 155, 22);
                Controls.Add(boxes[i]);
            }
            checkBox_Log.SetBounds(320, 130, 110, 22);
            checkBox_Log.Text = "Enable log";
            checkBox_Console.SetBounds(440, 130, 120, 22);
            checkBox_Console.Text = "Enable console";
            Controls.Add(checkBox_Log);
            Controls.Add(checkBox_Console);
            AddButton("Apply", 320, 165, delegate { ApplyEdits(); });
            AddButton("Insert", 10, 320, delegate { Insert(); });
            AddButton("Delete", 85, 320, delegate { Delete(); });
            AddButton("Up", 160, 320, delegate { Move(true); });
            AddButton("Down", 235, 320, delegate { Move(false); });
            AddButton("Open", 320, 320, delegate { OpenWithDialog(); });
            AddButton("Save", 395, 320, delegate { SaveWithDialog(); });
            AddButton("Close", 470, 320, delegate { Close(); });
            RefreshList();
        }

        private void AddButton(string p_Text, int p_X, int p_Y, EventHandler p_Click)
        {
            Button button = new Button { Text = p_Text, Left = p_X, Top = p_Y, Width = 70 };
            button.Click += p_Click;
            Controls.Add(button);
        }

        public void RefreshList()
        {
            // The row index is kept across the rebuild, so the same row stays selected when the
            // list keeps its length.
            int selected = listBox_Items.SelectedIndex;
            listBox_Items.Items.Clear();
            foreach (TestItem item in m_TestProgram.getTestList())
            {
                listBox_Items.Items.Add(item.Position + ": " + item.XML_TestType + " - " + item.getTestName());
            }
            // When the list has shrunk, this clamps the selection to the last row. With an empty
            // list Count - 1 is -1, which clears the selection. A previous -1 also stays -1 and
            // leaves nothing selected.
            listBox_Items.SelectedIndex = Math.Min(selected, listBox_Items.Items.Count - 1);
        }

        private TestItem Selected
        {
            // Rows are built in getTestList order, so the row index is what gets passed to
            // getTestItem.
            get { return listBox_Items.SelectedIndex < 0 ? null : m_TestProgram.getTestItem(listBox_Items.SelectedIndex); }
        }

        public void Select(int p_Index)
        {
            listBox_Items.SelectedIndex = p_Index;
        }

        private void ShowSelected()
        {
            TestItem item = Selected;
            if (item == null)
            {
                return;
            }
            textBox_Name.Text = item.getTestName();
            textBox_LowLimit.Text = item.getLowLimit().ToString(CultureInfo.InvariantCulture);
            textBox_HighLimit.Text = item.getHighLimit().ToString(CultureInfo.InvariantCulture);
            textBox_StrValue.Text = item.getStrValue();
            checkBox_Log.Checked = item.enLog;
            checkBox_Console.Checked = item.enConsole;
        }

        /// <summary>Writes the edit boxes into the selected item; a limit that is not a number is left as it was.</summary>
        public void ApplyEdits()
        {
            TestItem item = Selected;
            if (item == null)
            {
                return;
            }
            double value;
            // The name is written straight into the field, and an empty name is taken as it is.
            item.m_TestName = textBox_Name.Text;
            if (double.TryParse(textBox_LowLimit.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                item.setLowLimit(value);
            }
            if (double.TryParse(textBox_HighLimit.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                item.setHighLimit(value);
            }
            item.setStrValue(textBox_StrValue.Text);
            item.setEnLog(checkBox_Log.Checked);
            item.setEnConsole(checkBox_Console.Checked);
            // Marks the program as changed. Every editing path here sets this flag.
            m_TestProgram.m_UpdateStatus = true;
            RefreshList();
        }

        public void SetEdits(string p_Name, string p_LowLimit, string p_HighLimit, string p_StrValue, bool p_Log, bool p_Console)
        {
            textBox_Name.Text = p_Name;
            textBox_LowLimit.Text = p_LowLimit;
            textBox_HighLimit.Text = p_HighLimit;
            textBox_StrValue.Text = p_StrValue;
            checkBox_Log.Checked = p_Log;
            checkBox_Console.Checked = p_Console;
        }

        /// <summary>Opens the item picker, which inserts its choice before the selected item.</summary>
        public void Insert()
        {
            using (PTool_ItemList picker = new PTool_ItemList(m_TestProgram))
            {
                // With nothing selected, the picker is given position 0.
                picker.setPosition(Math.Max(0, listBox_Items.SelectedIndex));
                picker.ShowDialog(this);
            }
            // Rebuilds the list so the item the picker added shows up. It runs even when the
            // picker was cancelled.
            RefreshList();
        }

        public void Delete()
        {
            if (listBox_Items.SelectedIndex < 0)
            {
                return;
            }
            m_TestProgram.removeTestItem(listBox_Items.SelectedIndex);
            // Renumbers Position after the removal, because the row text shows Position.
            m_TestProgram.updatePositions();
            m_TestProgram.m_UpdateStatus = true;
            RefreshList();
        }

        public void Move(bool p_Up)
        {
            TestItem item = Selected;
            if (item == null)
            {
                return;
            }
            bool moved = p_Up ? m_TestProgram.moveUpTestItem(item) : m_TestProgram.moveDownTestItem(item);
            m_TestProgram.updatePositions();
            m_TestProgram.m_UpdateStatus = true;
            RefreshList();
            // Re-selects the moved item by its new Position, so the selection follows the item and
            // not the row. Item.Position is used as the row index here.
            listBox_Items.SelectedIndex = item.Position;
        }

        /// <summary>
        /// Saves to a .clth file; a name ending in .enc or .encp gets the encrypted program
        /// (Module1.Encrypt_file, and Encrypt_PswFile with the current password for .encp).
        /// </summary>
        public unsafe void SaveTo(string p_FileName)
        {
            // The ".encp" ending does not end in ".enc", so at most one of these two flags is
            // true.
            bool enc = p_FileName.EndsWith(".enc", StringComparison.OrdinalIgnoreCase);
            bool encp = p_FileName.EndsWith(".encp", StringComparison.OrdinalIgnoreCase);
            // Encrypted saves first write the plain program to a uniquely named .clth file in the
            // temp folder. The encryption helpers derive their output names from their input name.
            string plain = (enc || encp) ? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".clth") : p_FileName;
            using (FileStream file = new FileStream(plain, FileMode.Create))
            {
                m_TestProgram.saveProgram(file);
            }
            if (enc || encp)
            {
                // Encrypt_file writes plain + ".enc" next to the temp file, and Encrypt_PswFile
                // turns that into plain + ".encp".
                Module1.Encrypt_file(plain);
                string result = plain + ".enc";
                if (encp)
                {
                    // Pins the password array so its address can be passed. Encrypt_PswFile reads
                    // its first 8 bytes, so m_Password must hold at least 8.
                    fixed (byte* password = m_Password)
                    {
                        Module1.Encrypt_PswFile(result, password);
                    }
                    // The intermediate .enc is removed once the .encp exists, which leaves only
                    // the result and the plain temp file.
                    File.Delete(result);
                    result = plain + ".encp";
                }
                // Overwrites any existing file of the chosen name. Both temp files are removed
                // afterwards.
                File.Copy(result, p_FileName, true);
                File.Delete(result);
                File.Delete(plain);
            }
        }

        /// <summary>Opens a .clth, .enc or .encp program in place of the current one.</summary>
        public bool OpenFrom(string p_FileName)
        {
            byte[] password;
            string temporary;
            string plain = Program.OpenProgramFile(p_FileName, out password, out temporary);
            // loadProgram is only called when OpenProgramFile produced a file to read.
            bool loaded = plain != null && m_TestProgram.loadProgram(plain);
            // A temporary file from decryption is removed whether or not the load succeeded.
            if (temporary != null)
            {
                File.Delete(temporary);
            }
            // The program is flagged as changed and the list is rebuilt even when the load failed.
            m_TestProgram.m_UpdateStatus = true;
            RefreshList();
            return loaded;
        }

        private void SaveWithDialog()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Test program (*.clth)|*.clth|Encrypted (*.enc)|*.enc|Encrypted with password (*.encp)|*.encp";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    SaveTo(dialog.FileName);
                }
            }
        }

        private void OpenWithDialog()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Test program (*.clth;*.cts;*.enc;*.encp)|*.clth;*.cts;*.enc;*.encp";
                // Because of the short-circuit, OpenFrom only runs after OK, and the message only
                // shows when it returns false.
                if (dialog.ShowDialog(this) == DialogResult.OK && !OpenFrom(dialog.FileName))
                {
                    MessageBox.Show("The test program could not be read.", "Open");
                }
            }
        }
    }
}
