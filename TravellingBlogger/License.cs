/*
 * Shows the licence text, loaded from application resources, in a read-only multiline box on a
 * top-most form with no control box, so the menu is the only way to leave it. SetNormal turns the
 * form into a plain viewer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using TravellingBlogger.Properties;
using System.Windows.Forms;

namespace TravellingBlogger
{
	public class License : Form
	{
		private IContainer components;
		private MainMenu ctlMainMenu;
		private MenuItem mnuAgree;
		private MenuItem mnuDoNotAgree;
		private TextBox txtLicense;
		
		public License() : base()
		{
			InitializeComponent();
			txtLicense.Text = Resources.license;
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			this.ctlMainMenu = new MainMenu();
			this.mnuAgree = new MenuItem();
			this.mnuDoNotAgree = new MenuItem();
			this.txtLicense = new TextBox();
			this.SuspendLayout();
			// 
			// ctlMainMenu
			// 
			this.ctlMainMenu.MenuItems.Add(this.mnuAgree);
			this.ctlMainMenu.MenuItems.Add(this.mnuDoNotAgree);
			// 
			// mnuAgree
			// 
			this.mnuAgree.Text = "Agree";
			this.mnuAgree.Click += new EventHandler(this.mnuAgree_Click);
			// 
			// mnuDoNotAgree
			// 
			this.mnuDoNotAgree.Text = "Disagree";
			this.mnuDoNotAgree.Click += new EventHandler(this.mnuDoNotAgree_Click);
			// 
			// txtLicense
			// 
			this.txtLicense.Dock = DockStyle.Fill;
			this.txtLicense.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			this.txtLicense.Location = new Point(0, 0);
			this.txtLicense.Multiline = true;
			this.txtLicense.Name = "txtLicense";
			this.txtLicense.ReadOnly = true;
			this.txtLicense.ScrollBars = ScrollBars.Both;
			this.txtLicense.Size = new Size(240, 268);
			this.txtLicense.TabIndex = 0;
			// 
			// License
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new Size(240, 268);
			this.ControlBox = false;
			this.Controls.Add(this.txtLicense);
			this.Menu = this.ctlMainMenu;
			this.Name = "License";
			this.Text = "TBlogger";
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		void mnuAgree_Click(object sender, EventArgs e)
		{
			// Setting OK lets a caller that shows the form modally tell acceptance apart from
			// other ways the form closes.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
		
		/// <summary>
		/// Declining ends the whole application; agreeing just closes the form.
		/// </summary>
		void mnuDoNotAgree_Click(object sender, EventArgs e)
		{
			Application.Exit();
		}
		
		/// <summary>
		/// Shows the licence read-only: both menu choices are disabled, so the form is not used for
		/// acceptance.
		/// </summary>
		public void SetNormal()
		{
			this.WindowState = FormWindowState.Normal;
			mnuAgree.Enabled = false;
			mnuDoNotAgree.Enabled = false;
		}
	}
}
