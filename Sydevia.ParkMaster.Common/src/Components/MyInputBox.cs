/*
 * Shows a modal Windows Forms prompt with one text box. ShowBox sets the caption, centres the box
 * on the primary screen, blocks in ShowDialog, and returns the typed text on OK or "" otherwise,
 * so an empty entry and a cancel look the same to the caller. The OK button and F7 both store the
 * text in result before closing; the Cancel button, and F12 on an empty box, close with Cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Sydevia.ParkMaster.Common.Components
{
	public class MyInputBox : Form
	{
		private IContainer components = null;

		public string result = "";
		private MainMenu mainMenu1;
		private Button button1;
		private Button button2;
		public TextBox textBox1;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.textBox1 = new System.Windows.Forms.TextBox();
			base.SuspendLayout();
			this.button1.Location = new System.Drawing.Point(19, 77);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(190, 58);
			this.button1.TabIndex = 0;
			this.button1.Text = "Ок";
			this.button1.Click += new System.EventHandler(button1_Click);
			this.button2.Location = new System.Drawing.Point(232, 77);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(190, 58);
			this.button2.TabIndex = 1;
			this.button2.Text = "Отмена";
			this.button2.Click += new System.EventHandler(button2_Click);
			this.textBox1.Location = new System.Drawing.Point(56, 28);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(323, 23);
			this.textBox1.TabIndex = 0;
			this.textBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(textBox1_KeyPress);
			this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(textBox1_KeyDown);
			base.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			base.AutoScroll = true;
			base.ClientSize = new System.Drawing.Size(447, 150);
			base.Controls.Add(this.textBox1);
			base.Controls.Add(this.button2);
			base.Controls.Add(this.button1);
			base.Menu = this.mainMenu1;
			base.Name = "MyInputBox";
			this.Text = "MyInputBox";
			base.TopMost = true;
			base.ResumeLayout(false);
		}

		public MyInputBox()
		{
			InitializeComponent();
		}

		private void button2_Click(object sender, EventArgs e)
		{
			base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			Close();
		}

		private void button1_Click(object sender, EventArgs e)
		{
			base.DialogResult = System.Windows.Forms.DialogResult.OK;
			result = textBox1.Text;
			Close();
		}

		public static string ShowBox(string header)
		{
			using (MyInputBox myInputBox = new MyInputBox())
			{
				myInputBox.Text = header;
				// Centring uses the size set in InitializeComponent, so it runs before the dialog
				// is shown.
				myInputBox.Left = (Screen.PrimaryScreen.Bounds.Width - myInputBox.Width) / 2;
				myInputBox.Top = (Screen.PrimaryScreen.Bounds.Height - myInputBox.Height) / 2;
				// result is read inside the using block, before the form is disposed.
				if (myInputBox.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					return myInputBox.result;
				}
			}
			return "";
		}

		private void textBox1_KeyPress(object sender, KeyPressEventArgs e)
		{
		}

		private void textBox1_KeyDown(object sender, KeyEventArgs e)
		{
			try
			{
				// F12 works as a backspace that removes the last character, and it cancels the
				// dialog once the box is empty.
				if (e.KeyData == System.Windows.Forms.Keys.F12)
				{
					if (textBox1.Text.Length == 0)
					{
						base.DialogResult = System.Windows.Forms.DialogResult.Cancel;
						Close();
					}
					else
					{
						textBox1.Text = textBox1.Text.Substring(0, textBox1.Text.Length - 1);
					}
				}
				else if (e.KeyData == System.Windows.Forms.Keys.F7)
				{
					base.DialogResult = System.Windows.Forms.DialogResult.OK;
					result = textBox1.Text;
					Close();
				}
			}
			catch
			{
			}
		}
	}
}
