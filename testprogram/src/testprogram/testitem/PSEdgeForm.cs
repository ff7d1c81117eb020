/*
 * Shows eight numeric boxes, DX and DY for each of the four corners, prefilled from the first
 * eight numbers found in a text file. OK copies the boxes into the public DX/DY fields, while any
 * other way of closing sets m_PressEsc.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace testprogram.testitem
{
    /// <summary>
    /// Asks for the four edge corners' shifts DX0..DX3, DY0..DY3 in mm (corners 0 top-left, 1
    /// top-right, 2 bottom-right, 3 bottom-left), starting from the values of the point file
    /// (eight numbers in that order). Cancel or Esc leaves m_PressEsc set.
    /// </summary>
    public class PSEdgeForm : Form
    {
        private readonly NumericUpDown[] m_Boxes = new NumericUpDown[8];
        public bool m_PressEsc;
        public float DX0, DY0, DX1, DY1, DX2, DY2, DX3, DY3;

        public PSEdgeForm(string p_PointTxtFile)
        {
            Text = "Edge Corner (mm)";
            ClientSize = new System.Drawing.Size(300, 200);
            StartPosition = FormStartPosition.CenterScreen;
            float[] values = new float[8];
            if (File.Exists(p_PointTxtFile))
            {
                // The separators plus RemoveEmptyEntries let "1, 2" and "1 2" both give two words;
                // words after the eighth are ignored.
                string[] words = File.ReadAllText(p_PointTxtFile).Split(new[] { ' ', ',', ';', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < words.Length && i < 8; i++)
                {
                    // On a failed parse TryParse writes 0, so a bad or missing word leaves that
                    // corner at 0; the invariant culture means a dot is the decimal separator.
                    float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]);
                }
            }
            string[] names = { "DX0", "DY0", "DX1", "DY1", "DX2", "DY2", "DX3", "DY3" };
            for (int i = 0; i < 8; i++)
            {
                // i % 2 picks the column (DX left, DY right) and i / 2 the row: DY2 (i = 5) gets
                // its label at left 155, top 76.
                Controls.Add(new Label { Text = names[i], Left = 10 + (i % 2) * 145, Top = 12 + (i / 2) * 32, Width = 35 });
                m_Boxes[i] = new NumericUpDown { Name = names[i], Left = 50 + (i % 2) * 145, Top = 10 + (i / 2) * 32, Width = 80, DecimalPlaces = 2, Minimum = -100, Maximum = 100, Increment = 0.1m, Value = (decimal)values[i] };
                Controls.Add(m_Boxes[i]);
            }
            Button ok = new Button { Text = "OK", Left = 60, Top = 160, DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", Left = 160, Top = 160, DialogResult = DialogResult.Cancel };
            ok.Click += new EventHandler(Accept);
            cancel.Click += delegate { m_PressEsc = true; };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
            // Covers Esc and the title-bar close as well as Cancel; only an OK close leaves
            // m_PressEsc false.
            FormClosing += delegate { if (DialogResult != DialogResult.OK) m_PressEsc = true; };
        }

        private void Accept(object sender, EventArgs e)
        {
            float[] v = new float[8];
            for (int i = 0; i < 8; i++)
            {
                v[i] = (float)m_Boxes[i].Value;
            }
            // The DX/DY fields are written only here, so they stay 0 unless OK was clicked.
            DX0 = v[0]; DY0 = v[1]; DX1 = v[2]; DY1 = v[3]; DX2 = v[4]; DY2 = v[5]; DX3 = v[6]; DY3 = v[7];
        }
    }
}
