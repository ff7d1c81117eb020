/*
 * Shows a modal password prompt and turns the typed password into a hex digest for the caller. The
 * three constructors share one designer layout, then hide the comment box and move the buttons and
 * link to fit their mode. After ShowDialog, the DialogResult tells the caller what happened. OK
 * means accepted, Abort means a wrong old password, and Yes means the change-password link was
 * clicked. The caller then reads getPassword for the digest, getPasswordText for the raw text, or
 * getComment.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace BriteFen
{
	public class PasswordForm : Form
	{
		private Label label1;

		private TextBox textBox1;

		private Label label2;

		private Button button_cancel;

		private Button button_ok;

		private Label label_comment;

		private TextBox textBox_comment;

		private Container components;

		private LinkLabel linkLabel1;

		private string m_EnteredPassword;

		public PasswordForm(string p_Label, string p_Comment, bool p_CommentReadOnly)
		{
			try
			{
				// If any setup step throws, the catch disposes the half-built form and rethrows,
				// so window handles are not left behind.
				this.InitializeComponent();
				this.label2.Text = p_Label;
				this.textBox_comment.ReadOnly = p_CommentReadOnly;
				this.textBox_comment.Text = p_Comment;
				this.linkLabel1.Hide();
				// This height keeps the comment box visible but clips the link at y=172, which is
				// hidden anyway.
				Size size = new Size(208, 204);
				this.Size = size;
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		public PasswordForm()
		{
			try
			{
				this.InitializeComponent();
				this.textBox_comment.Visible = false;
				this.label_comment.Visible = false;
				Size size = new Size(208, 154);
				this.Size = size;
				Point location = new Point(16, 66);
				this.button_cancel.Location = location;
				Point point = new Point(113, 66);
				this.button_ok.Location = point;
				Point point2 = new Point(16, 101);
				this.linkLabel1.Location = point2;
				this.linkLabel1.Hide();
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		public PasswordForm(string p_Label, bool p_PasswordModifiable)
		{
			try
			{
				this.InitializeComponent();
				this.label2.Text = p_Label;
				this.textBox_comment.Visible = false;
				this.label_comment.Visible = false;
				// When modifiable, the link moves up under the buttons at y=101 so the shorter
				// 154-high form still shows it. Otherwise the form shrinks to 130 and the link is
				// hidden.
				if (p_PasswordModifiable)
				{
					Size size = new Size(208, 154);
					this.Size = size;
					Point location = new Point(16, 66);
					this.button_cancel.Location = location;
					Point point = new Point(113, 66);
					this.button_ok.Location = point;
					Point point2 = new Point(16, 101);
					this.linkLabel1.Location = point2;
				}
				else
				{
					Size size = new Size(208, 130);
					this.Size = size;
					Point point = new Point(16, 66);
					this.button_cancel.Location = point;
					Point point2 = new Point(113, 66);
					this.button_ok.Location = point2;
					this.linkLabel1.Hide();
				}
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}

		private void DisposeManagedResources()
		{
			if (this.components != null)
			{
				this.components.Dispose();
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Only an explicit Dispose releases the designer container. Finalizer calls go
			// straight to the base.
			if (disposing)
			{
				try
				{
					this.DisposeManagedResources();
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

		private void InitializeComponent()
		{
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(PasswordForm));
			this.label1 = new Label();
			this.textBox1 = new TextBox();
			this.label2 = new Label();
			this.button_cancel = new Button();
			this.button_ok = new Button();
			this.label_comment = new Label();
			this.textBox_comment = new TextBox();
			this.linkLabel1 = new LinkLabel();
			this.SuspendLayout();
			this.label1.AutoSize = true;
			Point location = new Point(12, 31);
			this.label1.Location = location;
			this.label1.Name = "label1";
			Size size = new Size(56, 13);
			this.label1.Size = size;
			this.label1.TabIndex = 0;
			this.label1.Text = "Password:";
			location = new Point(74, 28);
			this.textBox1.Location = location;
			this.textBox1.Name = "textBox1";
			this.textBox1.PasswordChar = '*';
			size = new Size(114, 20);
			this.textBox1.Size = size;
			this.textBox1.TabIndex = 1;
			this.textBox1.UseSystemPasswordChar = true;
			this.label2.AutoSize = true;
			location = new Point(12, 7);
			this.label2.Location = location;
			this.label2.Name = "label2";
			size = new Size(114, 13);
			this.label2.Size = size;
			this.label2.TabIndex = 0;
			this.label2.Text = "Please enter password";
			this.button_cancel.DialogResult = DialogResult.Cancel;
			location = new Point(16, 137);
			this.button_cancel.Location = location;
			this.button_cancel.Name = "button_cancel";
			size = new Size(75, 23);
			this.button_cancel.Size = size;
			this.button_cancel.TabIndex = 4;
			this.button_cancel.Text = "Cancel";
			this.button_cancel.UseVisualStyleBackColor = true;
			this.button_cancel.Click += this.button_cancel_Click;
			this.button_ok.DialogResult = DialogResult.OK;
			location = new Point(113, 137);
			this.button_ok.Location = location;
			this.button_ok.Name = "button_ok";
			size = new Size(75, 23);
			this.button_ok.Size = size;
			this.button_ok.TabIndex = 3;
			this.button_ok.Text = "Ok";
			this.button_ok.UseVisualStyleBackColor = true;
			this.button_ok.Click += this.button_ok_Click;
			this.label_comment.AutoSize = true;
			location = new Point(12, 56);
			this.label_comment.Location = location;
			this.label_comment.Name = "label_comment";
			size = new Size(106, 13);
			this.label_comment.Size = size;
			this.label_comment.TabIndex = 0;
			this.label_comment.Text = "Comment (optionnal):";
			location = new Point(17, 72);
			this.textBox_comment.Location = location;
			this.textBox_comment.Multiline = true;
			this.textBox_comment.Name = "textBox_comment";
			this.textBox_comment.ScrollBars = ScrollBars.Vertical;
			size = new Size(170, 55);
			this.textBox_comment.Size = size;
			this.textBox_comment.TabIndex = 2;
			this.textBox_comment.Leave += this.textBox_comment_Leave;
			this.textBox_comment.Enter += this.textBox_comment_Enter;
			this.linkLabel1.AutoSize = true;
			location = new Point(16, 172);
			this.linkLabel1.Location = location;
			this.linkLabel1.Name = "linkLabel1";
			size = new Size(110, 13);
			this.linkLabel1.Size = size;
			this.linkLabel1.TabIndex = 5;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "Change the password";
			this.linkLabel1.LinkClicked += this.linkLabel1_LinkClicked;
			this.AcceptButton = this.button_ok;
			SizeF sizeF = new SizeF(6f, 13f);
			this.AutoScaleDimensions = sizeF;
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			base.CancelButton = this.button_cancel;
			size = new Size(202, 196);
			base.ClientSize = size;
			base.Controls.Add(this.linkLabel1);
			base.Controls.Add(this.textBox_comment);
			base.Controls.Add(this.label_comment);
			base.Controls.Add(this.button_ok);
			base.Controls.Add(this.button_cancel);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.textBox1);
			base.Controls.Add(this.label1);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "PasswordForm";
			base.StartPosition = FormStartPosition.CenterScreen;
			base.Text = "Password needed";
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			this.m_EnteredPassword = this.textBox1.Text;
			// In old-password mode, a comment text that differs from m_OldPassword replaces the OK
			// result with Abort. The raw password is still captured before that check.
			if (this.m_OldPassword != null && this.textBox_comment.Text != this.m_OldPassword)
			{
				this.DialogResult = DialogResult.Abort;
			}
		}

		private string m_OldPassword;

		/// <summary>
		/// For a password change: the comment box asks for the current password, and OK ends with
		/// DialogResult.Abort when it is not that one; the password box takes the new password.
		/// </summary>
		public void setOldPassword(string p_OldPassword)
		{
			this.m_OldPassword = p_OldPassword;
			this.label_comment.Text = "Old password:";
			this.textBox_comment.Multiline = false;
			this.textBox_comment.UseSystemPasswordChar = true;
		}

		private void button_cancel_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// The typed text is SHA-1 hashed and written as 40 lowercase hex characters. The salt is
		/// appended to that hex string and the result is hashed again, giving another 40 hex
		/// characters. Concatenating onto a null string starts from empty. An empty password still
		/// yields a 40-character digest.
		/// </summary>
		public string getPassword()
		{
			ASCIIEncoding ascii = new ASCIIEncoding();
			SHA1 sha = new SHA1CryptoServiceProvider();
			byte[] hash = sha.ComputeHash(ascii.GetBytes(this.textBox1.Text));
			string passwordHash = null;
			for (int i = 0; i < hash.Length; i++)
			{
				passwordHash += hash[i].ToString("x2");
			}
			string salt = "PASSWORD_SALT_PLACEHOLDER";
			hash = sha.ComputeHash(ascii.GetBytes(passwordHash + salt));
			sha.Dispose();
			string saltedHash = null;
			for (int i = 0; i < hash.Length; i++)
			{
				saltedHash += hash[i].ToString("x2");
			}
			return saltedHash;
		}

		public void clearPassword()
		{
			this.textBox1.Text = "";
		}

		public string getComment()
		{
			return this.textBox_comment.Text;
		}

		private void textBox_comment_Enter(object sender, EventArgs e)
		{
			// While an editable comment box has focus, clearing AcceptButton lets Enter add a line
			// instead of closing the form. Leave restores it.
			if (!this.textBox_comment.ReadOnly)
			{
				this.AcceptButton = null;
			}
		}

		private void textBox_comment_Leave(object sender, EventArgs e)
		{
			if (!this.textBox_comment.ReadOnly)
			{
				this.AcceptButton = this.button_ok;
			}
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// Yes is distinct from OK, Cancel and Abort, so the caller can tell a change-password
			// request apart.
			this.DialogResult = DialogResult.Yes;
			this.Close();
		}

		public string getPasswordText()
		{
			// This holds the text captured at the last OK click and is null if OK was never
			// clicked.
			return this.m_EnteredPassword;
		}

		public void setTitle(string Value, int Length)
		{
			this.label1.Visible = false;
			this.button_cancel.Visible = false;
			Point location = new Point(30, 36);
			this.textBox1.Location = location;
			Size size = new Size(140, 20);
			this.textBox1.Size = size;
			Point point = new Point(37, 9);
			this.label2.Location = point;
			Point point2 = new Point(63, 74);
			this.button_ok.Location = point2;
			base.Text = "Password";
			this.label2.Text = Value;
			// A Length of zero or less leaves the text box's existing MaxLength in place.
			if (Length > 0)
			{
				this.textBox1.MaxLength = Length;
			}
		}
	}
}
