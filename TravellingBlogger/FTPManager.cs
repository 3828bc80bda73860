/*
 * Window listing saved FTP site configurations, one row per site with its name and remote host,
 * each row carrying its configuration in Tag. Activating a row shows the single FTPClient window
 * held by this form and points it at that site. New and Edit configuration open an FTPEditor, and
 * the list is reloaded from FTPConfiguration.LoadAll whenever an editor closes. Layout follows the
 * form size and the soft input panel, and a user close only hides the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using TravellingBlogger.API;

namespace TravellingBlogger
{
	public class FTPManager : Form
	{
		#region Private fields
		/// <summary>
		/// Index of the single icon added to ctlImages, used for every row.
		/// </summary>
		private const int IMAGE_DEFAULT = 0;

		/// <summary>
		/// One client window for the form's lifetime, reused for every site opened from the list.
		/// </summary>
		private FTPClient _client = new FTPClient();
		#endregion

		#region Designer code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FTPManager));
			this.ctlMainMenu = new System.Windows.Forms.MainMenu();
			this.mnuNew = new System.Windows.Forms.MenuItem();
			this.ctlFTPMenu = new System.Windows.Forms.ContextMenu();
			this.mnuEditConfig = new System.Windows.Forms.MenuItem();
			this.ctlImages = new System.Windows.Forms.ImageList();
			this.ctlContainer = new System.Windows.Forms.Panel();
			this.ctlFTPList = new System.Windows.Forms.ListView();
			this.ctlNameCol = new System.Windows.Forms.ColumnHeader();
			this.ctlHostHeader = new System.Windows.Forms.ColumnHeader();
			this.ctlInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.ctlContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctlMainMenu
			// 
			this.ctlMainMenu.MenuItems.Add(this.mnuNew);
			// 
			// mnuNew
			// 
			this.mnuNew.Text = "New";
			this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
			// 
			// ctlFTPMenu
			// 
			this.ctlFTPMenu.MenuItems.Add(this.mnuEditConfig);
			// 
			// mnuEditConfig
			// 
			this.mnuEditConfig.Text = "Edit configuration";
			this.mnuEditConfig.Click += new System.EventHandler(this.mnuEditConfig_Click);
			// 
			// ctlImages
			// 
			this.ctlImages.Images.Clear();
			this.ctlImages.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
			// 
			// ctlContainer
			// 
			this.ctlContainer.AutoScroll = true;
			this.ctlContainer.Controls.Add(this.ctlFTPList);
			this.ctlContainer.Location = new System.Drawing.Point(4, 4);
			this.ctlContainer.Name = "ctlContainer";
			this.ctlContainer.Size = new System.Drawing.Size(233, 261);
			// 
			// ctlFTPList
			// 
			this.ctlFTPList.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.ctlFTPList.Columns.Add(this.ctlNameCol);
			this.ctlFTPList.Columns.Add(this.ctlHostHeader);
			this.ctlFTPList.ContextMenu = this.ctlFTPMenu;
			this.ctlFTPList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlFTPList.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.ctlFTPList.FullRowSelect = true;
			this.ctlFTPList.Location = new System.Drawing.Point(0, 0);
			this.ctlFTPList.Name = "ctlFTPList";
			this.ctlFTPList.Size = new System.Drawing.Size(233, 261);
			this.ctlFTPList.SmallImageList = this.ctlImages;
			this.ctlFTPList.TabIndex = 1;
			this.ctlFTPList.View = System.Windows.Forms.View.Details;
			this.ctlFTPList.ItemActivate += new System.EventHandler(this.ctlFTPList_ItemActivate);
			// 
			// ctlNameCol
			// 
			this.ctlNameCol.Text = "Name";
			this.ctlNameCol.Width = 120;
			// 
			// ctlHostHeader
			// 
			this.ctlHostHeader.Text = "Remote host";
			this.ctlHostHeader.Width = 120;
			// 
			// ctlInputPanel
			// 
			this.ctlInputPanel.EnabledChanged += new System.EventHandler(this.ctlInputPanel_EnabledChanged);
			// 
			// FTPManager
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.ctlContainer);
			this.Menu = this.ctlMainMenu;
			this.Name = "FTPManager";
			this.Text = "TBlogger";
			this.ctlContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.MainMenu ctlMainMenu;
		private System.Windows.Forms.MenuItem mnuNew;
		private System.Windows.Forms.ContextMenu ctlFTPMenu;
		private System.Windows.Forms.MenuItem mnuEditConfig;
		private System.Windows.Forms.ImageList ctlImages;
		private System.Windows.Forms.Panel ctlContainer;
		private System.Windows.Forms.ListView ctlFTPList;
		private System.Windows.Forms.ColumnHeader ctlNameCol;
		private System.Windows.Forms.ColumnHeader ctlHostHeader;
		private Microsoft.WindowsCE.Forms.InputPanel ctlInputPanel;

		#endregion

		#endregion

		/// <summary>
		/// The list is filled at construction, so stored sites show as soon as the form exists.
		/// </summary>
		public FTPManager()
		{
			InitializeComponent();
			LoadConfigs();
		}

		private void mnuNew_Click(object sender, EventArgs e)
		{
			// Starts from an empty configuration; the list shows it only after the editor closes
			// and LoadConfigs reads the stored sites again.
			FTPConfiguration config = new FTPConfiguration();
			FTPEditor editor = new FTPEditor();
			editor.Config = config;
			editor.Closed += new EventHandler(Editor_Closed);
			editor.Show();
		}

		public void LoadConfigs()
		{
			// Cleared first so each reload replaces the rows rather than adding duplicates.
			ctlFTPList.Items.Clear();
			List<FTPConfiguration> configs = FTPConfiguration.LoadAll();

			ListViewItem item;
			foreach (FTPConfiguration config in configs)
			{
				item = new ListViewItem(new string[] { config.Name, config.RemoteHost });
				item.Tag = config;
				item.ImageIndex = IMAGE_DEFAULT;
				ctlFTPList.Items.Add(item);
			}
		}

		#region Event handlers

		private void Editor_Closed(object sender, EventArgs e)
		{
			LoadConfigs();
		}

		private void ctlFTPList_ItemActivate(object sender, EventArgs e)
		{
			// The row's highlight is cleared, and the client is shown before it receives the
			// site's configuration.
			FTPConfiguration config = (FTPConfiguration)ctlFTPList.FocusedItem.Tag;
			ctlFTPList.FocusedItem.Selected = false;
			_client.Show();
			_client.Config = config;
		}

		private void mnuEditConfig_Click(object sender, EventArgs e)
		{
			// With no row focused, as in an empty list, there is no site to edit.
			if (ctlFTPList.FocusedItem == null)
				return;
			FTPConfiguration config = (FTPConfiguration)ctlFTPList.FocusedItem.Tag;
			FTPEditor editor = new FTPEditor();
			editor.Config = config;
			editor.Closed += new EventHandler(Editor_Closed);
			editor.Show();
			ctlFTPList.FocusedItem.Selected = false;
			// The client's configuration is cleared whenever a site is opened for editing.
			_client.Config = null;
		}
		#endregion

		/// <summary>
		/// The window is kept and shown again, so closing it by hand only hides it.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Each column takes half the list width less 2 pixels, with integer division: a
			// 233-pixel list gives two 114-pixel columns.
			ctlFTPList.Columns[0].Width = ctlFTPList.Width / 2 - 2;
			ctlFTPList.Columns[1].Width = ctlFTPList.Width / 2 - 2;
			DoSize();
		}

		private void ctlInputPanel_EnabledChanged(object sender, EventArgs e)
		{
			DoSize();
		}

		/// <summary>
		/// The container fills the client area, less the input panel's height while the panel is
		/// enabled; disposal errors from events arriving after the controls are disposed are
		/// ignored.
		/// </summary>
		private void DoSize()
		{
			try
			{
				ctlContainer.Top = 0;
				ctlContainer.Left = 0;
				ctlContainer.Width = this.ClientSize.Width;

				if (ctlInputPanel.Enabled)
				{
					ctlContainer.Height = this.ClientSize.Height - ctlInputPanel.Bounds.Height;
				}
				else
				{
					ctlContainer.Height = this.ClientSize.Height;
				}
			}
			catch (ObjectDisposedException)
			{ }
		}
	}
}
