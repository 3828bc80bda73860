/*
 * Runs the main window of a Windows CE blogging app. It lists saved blog configurations, opens one
 * in a shared viewer, and opens an editor for a new or existing blog. It also opens the FTP
 * manager. The constructor shows the license dialog, checks the blog folder, then fills the list.
 * Each editor's Closed event calls LoadConfigs again, so saved changes show up. OnResize and the
 * input panel's EnabledChanged event both end in DoSize, which shrinks the container while the
 * soft keyboard is enabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TravellingBlogger.API;
using System.Collections.Generic;
using Microsoft.WindowsCE.Forms;

namespace TravellingBlogger
{
	public class Desktop : System.Windows.Forms.Form
	{
        /// <summary>
        /// Index into ctlImages, which holds the single image added in InitializeComponent.
        /// </summary>
        private const int IMAGE_DEFAULT = 0;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu ctlMainMenu;
		private System.Windows.Forms.MenuItem mnuBlogger;
		private System.Windows.Forms.MenuItem mnuFTPManager;
		private System.Windows.Forms.ImageList ctlImages;
		private System.Windows.Forms.MenuItem mnuNew;
		private System.Windows.Forms.ContextMenu ctlBlogMenu;
		private System.Windows.Forms.MenuItem mnuEditConfig;
		private System.Windows.Forms.Panel ctlContainer;
		private System.Windows.Forms.ListView ctlBlogList;
		private System.Windows.Forms.ColumnHeader ctlNameCol;
		private Microsoft.WindowsCE.Forms.InputPanel ctlInputPanel;
		private System.Windows.Forms.MenuItem mnuAbout;
		private System.Windows.Forms.Panel ctlHeader;
		private System.Windows.Forms.LinkLabel lnkNew;
		private System.Windows.Forms.Label lblTitle;
		private System.Windows.Forms.PictureBox imgLogo;
		/// <summary>
		/// Both forms are created once with this window and reused on every opening; only their
		/// Config or list is refreshed.
		/// </summary>
		private FTPManager _manager = new FTPManager();
        private BlogViewer _viewer = new BlogViewer();

        /// <summary>
        /// The license dialog is modal, so the folder check and list load wait until it is
        /// dismissed; any end of it but Agree ends the process, since Application.Exit inside a
        /// modal dialog ends only that dialog on some hosts.
        /// </summary>
        public Desktop()
		{
			License license = new License();
            InitializeComponent();
            if (license.ShowDialog() != DialogResult.OK)
            {
                Environment.Exit(0);
            }
            if (!BlogManager.CheckBlogFolder())
            {
                MessageBox.Show("TBlog home folder could not be found or created. Application will now close.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                Application.Exit();
            }
            LoadConfigs();
        }

		private void mnuFTPManager_Click(object sender, System.EventArgs e)
		{
            _manager.Show();
            // The manager's list is reloaded on each opening because the same instance stays alive
            // between uses.
            _manager.LoadConfigs();
        }

        private void NewBlog()
        {
            // A new editor gets an empty configuration; the Closed handler rebuilds the list once
            // the editor goes away.
            BlogConfiguration config = new BlogConfiguration();
            BlogEditor editor = new BlogEditor();
            editor.Config = config;
            editor.Closed += new EventHandler(Editor_Closed);
            editor.Show();
        }

        private void mnuNew_Click(object sender, System.EventArgs e)
        {
            NewBlog();
        }

        public void LoadConfigs()
        {
            // The list is cleared first, so repeated calls replace the items rather than add
            // duplicates.
            ctlBlogList.Items.Clear();
            List<BlogConfiguration> all = BlogConfiguration.LoadAll();
            ListViewItem li;
            foreach (BlogConfiguration config in all)
            {
                li = new ListViewItem(config.Name);
                // The configuration rides in Tag, and both ItemActivate and the edit menu read it
                // back from the focused item.
                li.Tag = config;
                li.ImageIndex = IMAGE_DEFAULT;
                ctlBlogList.Items.Add(li);
            }
        }

        private void Editor_Closed(object sender, EventArgs e)
        {
            LoadConfigs();
        }

        private void ctlBlogList_ItemActivate(object sender, System.EventArgs e)
        {
            // With one-click activation, a single tap lands here; the tapped item is deselected
            // and its configuration is handed to the shared viewer before it is shown.
            BlogConfiguration config = (BlogConfiguration)ctlBlogList.FocusedItem.Tag;
            ctlBlogList.FocusedItem.Selected = false;
            _viewer.Config = config;
            _viewer.Show();
        }

        private void mnuEditConfig_Click(object sender, System.EventArgs e)
        {
            // The context menu does nothing when no item has focus.
            if (ctlBlogList.FocusedItem == null)
            {
                return;
            }
            BlogConfiguration config = (BlogConfiguration)ctlBlogList.FocusedItem.Tag;
            BlogEditor editor = new BlogEditor();
            editor.Config = config;
            editor.Closed += new EventHandler(Editor_Closed);
            editor.Show();
            ctlBlogList.FocusedItem.Selected = false;
        }
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The column is sized from the container, the width the list is given below.
            ctlBlogList.Columns[0].Width = ctlContainer.Width - 2;
            ctlBlogList.Width = ctlContainer.Width;
            // With the designer sizes, 261 for the container minus 51 for the header leaves 210
            // for the list.
            ctlBlogList.Height = ctlContainer.Height - ctlHeader.Height;
            DoSize();
        }

        private void ctlInputPanel_EnabledChanged(object sender, System.EventArgs e)
        {
            DoSize();
        }

        private void DoSize()
        {
            try
            {
                // The container is pinned to the top-left corner and takes the full client width.
                ctlContainer.Top = 0;
                ctlContainer.Left = 0;
                ctlContainer.Width = this.ClientSize.Width;
                if (ctlInputPanel.Enabled)
                {
                    // For example, a client height of 268 with an 80-pixel input panel gives the
                    // container 188.
                    ctlContainer.Height = this.ClientSize.Height - ctlInputPanel.Bounds.Height;
                }
                else
                {
                    ctlContainer.Height = this.ClientSize.Height;
                }
            }
            catch (System.ObjectDisposedException)
            { }
        }

        private void mnuAbout_Click(object sender, System.EventArgs e)
        {
            // The version shown comes from the running assembly's own metadata.
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            MessageBox.Show("Travelling Blogger\n(c) Sample Writer\nblogtool.example\nVersion: "+version, "About", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
        }

        private void lnkNew_Click(object sender, System.EventArgs e)
        {
            NewBlog();
        }
		#region Windows Form Designer generated code
        protected override void Dispose(bool disposing)
		{
			// The components container is released only on an explicit dispose, not from a
			// finalizer.
			if (disposing)
			{
                if (components != null)
                {
                    components.Dispose();
                }
            }
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Desktop));
			this.ctlMainMenu = new System.Windows.Forms.MainMenu();
			this.mnuNew = new System.Windows.Forms.MenuItem();
			this.mnuBlogger = new System.Windows.Forms.MenuItem();
			this.mnuAbout = new System.Windows.Forms.MenuItem();
			this.mnuFTPManager = new System.Windows.Forms.MenuItem();
			this.ctlBlogMenu = new System.Windows.Forms.ContextMenu();
			this.mnuEditConfig = new System.Windows.Forms.MenuItem();
			this.ctlImages = new System.Windows.Forms.ImageList();
			this.ctlContainer = new System.Windows.Forms.Panel();
			this.ctlHeader = new System.Windows.Forms.Panel();
			this.lnkNew = new System.Windows.Forms.LinkLabel();
			this.lblTitle = new System.Windows.Forms.Label();
			this.imgLogo = new System.Windows.Forms.PictureBox();
			this.ctlBlogList = new System.Windows.Forms.ListView();
			this.ctlNameCol = new System.Windows.Forms.ColumnHeader();
			this.ctlInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.ctlContainer.SuspendLayout();
			this.ctlHeader.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctlMainMenu
			// 
			this.ctlMainMenu.MenuItems.Add(this.mnuNew);
			this.ctlMainMenu.MenuItems.Add(this.mnuBlogger);
			// 
			// mnuNew
			// 
			this.mnuNew.Text = "New blog";
			this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
			// 
			// mnuBlogger
			// 
			this.mnuBlogger.MenuItems.Add(this.mnuAbout);
			this.mnuBlogger.MenuItems.Add(this.mnuFTPManager);
			this.mnuBlogger.Text = "Menu";
			// 
			// mnuAbout
			// 
			this.mnuAbout.Text = "About";
			this.mnuAbout.Click += new System.EventHandler(this.mnuAbout_Click);
			// 
			// mnuFTPManager
			// 
			this.mnuFTPManager.Text = "FTP Manager";
			this.mnuFTPManager.Click += new System.EventHandler(this.mnuFTPManager_Click);
			// 
			// ctlBlogMenu
			// 
			this.ctlBlogMenu.MenuItems.Add(this.mnuEditConfig);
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
			this.ctlContainer.Controls.Add(this.ctlHeader);
			this.ctlContainer.Controls.Add(this.ctlBlogList);
			this.ctlContainer.Location = new System.Drawing.Point(4, 4);
			this.ctlContainer.Name = "ctlContainer";
			this.ctlContainer.Size = new System.Drawing.Size(233, 261);
			// 
			// ctlHeader
			// 
			this.ctlHeader.BackColor = System.Drawing.Color.White;
			this.ctlHeader.Controls.Add(this.lnkNew);
			this.ctlHeader.Controls.Add(this.lblTitle);
			this.ctlHeader.Controls.Add(this.imgLogo);
			this.ctlHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.ctlHeader.Location = new System.Drawing.Point(0, 0);
			this.ctlHeader.Name = "ctlHeader";
			this.ctlHeader.Size = new System.Drawing.Size(220, 51);
			// 
			// lnkNew
			// 
			this.lnkNew.Location = new System.Drawing.Point(42, 27);
			this.lnkNew.Name = "lnkNew";
			this.lnkNew.Size = new System.Drawing.Size(138, 20);
			this.lnkNew.TabIndex = 2;
			this.lnkNew.Text = "Click here to add a blog";
			this.lnkNew.Click += new System.EventHandler(this.lnkNew_Click);
			// 
			// lblTitle
			// 
			this.lblTitle.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold);
			this.lblTitle.Location = new System.Drawing.Point(42, 3);
			this.lblTitle.Name = "lblTitle";
			this.lblTitle.Size = new System.Drawing.Size(110, 24);
			this.lblTitle.Text = "My blogs";
			// 
			// imgLogo
			// 
			this.imgLogo.Image = ((System.Drawing.Image)(resources.GetObject("imgLogo.Image")));
			this.imgLogo.Location = new System.Drawing.Point(3, 3);
			this.imgLogo.Name = "imgLogo";
			this.imgLogo.Size = new System.Drawing.Size(33, 34);
			// 
			// ctlBlogList
			// 
			this.ctlBlogList.Activation = System.Windows.Forms.ItemActivation.OneClick;
			this.ctlBlogList.Columns.Add(this.ctlNameCol);
			this.ctlBlogList.ContextMenu = this.ctlBlogMenu;
			this.ctlBlogList.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.ctlBlogList.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
			this.ctlBlogList.FullRowSelect = true;
			this.ctlBlogList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.ctlBlogList.Location = new System.Drawing.Point(0, 51);
			this.ctlBlogList.Name = "ctlBlogList";
			this.ctlBlogList.Size = new System.Drawing.Size(220, 211);
			this.ctlBlogList.SmallImageList = this.ctlImages;
			this.ctlBlogList.TabIndex = 2;
			this.ctlBlogList.View = System.Windows.Forms.View.Details;
			this.ctlBlogList.ItemActivate += new System.EventHandler(this.ctlBlogList_ItemActivate);
			// 
			// ctlNameCol
			// 
			this.ctlNameCol.Text = "Click to open a blog";
			this.ctlNameCol.Width = 230;
			// 
			// ctlInputPanel
			// 
			this.ctlInputPanel.EnabledChanged += new System.EventHandler(this.ctlInputPanel_EnabledChanged);
			// 
			// Desktop
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.ctlContainer);
			this.Menu = this.ctlMainMenu;
			this.Name = "Desktop";
			this.Text = "TBlogger";
			this.ctlContainer.ResumeLayout(false);
			this.ctlHeader.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

    }
}
