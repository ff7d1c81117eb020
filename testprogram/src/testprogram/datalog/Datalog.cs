/*
 * Writes ASCII text lines to a log file. The file name comes from the constructor or setFileName.
 * Open creates an appending writer, Write adds lines, and Close or Dispose releases the writer,
 * after which Open can be called again.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.Timers;

using pelrevan;
using BriteFen;


namespace testprogram.datalog
{
	public class Datalog : IDisposable
	{
		private StreamWriter m_DlogWriter;
		private string m_FileName;
		public Datalog(string p_FileName)
		{
			this.m_FileName = p_FileName;
		}
		public Datalog()
		{
		}
		private void DisposeManagedResources()
		{
			this.Close();
		}
		public void setFileName(string p_FileName)
		{
			this.m_FileName = p_FileName;
		}
		/// <summary>
		/// The file is opened in append mode, so existing text is kept. On failure the exception
		/// text is shown in a message box, false is returned and the writer stays null.
		/// </summary>
		public bool Open()
		{
			try
			{
				this.m_DlogWriter = new StreamWriter(this.m_FileName, true, Encoding.ASCII);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "P-Tool: Error in opening datalog file", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			return true;
		}
		/// <summary>Appends one line to the opened datalog.</summary>
		public void Write(string p_Text)
		{
			// Needs a successful Open first; with a null writer this throws
			// NullReferenceException.
			this.m_DlogWriter.WriteLine(p_Text);
		}
		/// <summary>Flushes and closes the datalog; a second call does nothing.</summary>
		public void Close()
		{
			if (this.m_DlogWriter != null)
			{
				this.m_DlogWriter.Close();
				this.m_DlogWriter = null;
			}
		}
		public string FileName
		{
			get
			{
				return this.m_FileName;
			}
		}
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.DisposeManagedResources();
			}
		}
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
