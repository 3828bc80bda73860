/*
 * Window that browses one blog through three tabs: its posts, its pages and a synchronisation
 * view. Setting Config clears all three, then Reload asks BlogManager for an engine and hands it
 * to both file lists, so later actions work on that engine. The menu creates new posts or pages
 * under fresh XML file paths, or runs a full or quick sync that locks the lists, runs on the
 * Synchronise tab and reloads afterwards. Resizes and the soft input panel both go through DoSize,
 * and a user close only hides the form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using TravellingBlogger.API;

namespace TravellingBlogger
{
	public class BlogViewer : Form
	{
		#region Private fields
		/// <summary>
		/// Indexes of the tab pages in ctlTabs, matching the order they are added in
		/// InitializeComponent.
		/// </summary>
		private const int TAB_POSTS = 0;
		private const int TAB_PAGES = 1;
		private const int TAB_SYNC = 2;

		private BlogConfiguration _config;
		/// <summary>
		/// Assigned only in Reload, so it is null until Config is first set, and the menu handlers
		/// expect it to be set.
		/// </summary>
		private IBlogAPI _engine;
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
			this.ctlMainMenu = new System.Windows.Forms.MainMenu();
			this.mnuMenu = new System.Windows.Forms.MenuItem();
			this.mnuSynchronise = new System.Windows.Forms.MenuItem();
			this.mnuNew = new System.Windows.Forms.MenuItem();
			this.mnuNewPage = new System.Windows.Forms.MenuItem();
			this.ctlContainer = new System.Windows.Forms.Panel();
			this.ctlTabs = new System.Windows.Forms.TabControl();
			this.ctlTabPosts = new System.Windows.Forms.TabPage();
			this.ctlFLPosts = new TravellingBlogger.Controls.FileList();
			this.ctlTabPages = new System.Windows.Forms.TabPage();
			this.ctlFLPages = new TravellingBlogger.Controls.FileList();
			this.ctlTabSync = new System.Windows.Forms.TabPage();
			this.ctlSync = new TravellingBlogger.Controls.SyncManager();
			this.ctlInputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.mnuQuickSync = new System.Windows.Forms.MenuItem();
			this.ctlContainer.SuspendLayout();
			this.ctlTabs.SuspendLayout();
			this.ctlTabPosts.SuspendLayout();
			this.ctlTabPages.SuspendLayout();
			this.ctlTabSync.SuspendLayout();
			this.SuspendLayout();
			// 
			// ctlMainMenu
			// 
			this.ctlMainMenu.MenuItems.Add(this.mnuMenu);
			// 
			// mnuMenu
			// 
			this.mnuMenu.MenuItems.Add(this.mnuQuickSync);
			this.mnuMenu.MenuItems.Add(this.mnuSynchronise);
			this.mnuMenu.MenuItems.Add(this.mnuNew);
			this.mnuMenu.MenuItems.Add(this.mnuNewPage);
			this.mnuMenu.Text = "Menu";
			// 
			// mnuSynchronise
			// 
			this.mnuSynchronise.Text = "Full sync";
			this.mnuSynchronise.Click += new System.EventHandler(this.mnuSynchronise_Click);
			// 
			// mnuNew
			// 
			this.mnuNew.Text = "New post";
			this.mnuNew.Click += new System.EventHandler(this.mnuNew_Click);
			// 
			// mnuNewPage
			// 
			this.mnuNewPage.Text = "New page";
			this.mnuNewPage.Click += new System.EventHandler(this.mnuNewPage_Click);
			// 
			// ctlContainer
			// 
			this.ctlContainer.AutoScroll = true;
			this.ctlContainer.Controls.Add(this.ctlTabs);
			this.ctlContainer.Location = new System.Drawing.Point(4, 4);
			this.ctlContainer.Name = "ctlContainer";
			this.ctlContainer.Size = new System.Drawing.Size(233, 261);
			// 
			// ctlTabs
			// 
			this.ctlTabs.Controls.Add(this.ctlTabPosts);
			this.ctlTabs.Controls.Add(this.ctlTabPages);
			this.ctlTabs.Controls.Add(this.ctlTabSync);
			this.ctlTabs.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlTabs.Location = new System.Drawing.Point(0, 0);
			this.ctlTabs.Name = "ctlTabs";
			this.ctlTabs.SelectedIndex = 0;
			this.ctlTabs.Size = new System.Drawing.Size(233, 261);
			this.ctlTabs.TabIndex = 1;
			// 
			// ctlTabPosts
			// 
			this.ctlTabPosts.Controls.Add(this.ctlFLPosts);
			this.ctlTabPosts.Location = new System.Drawing.Point(0, 0);
			this.ctlTabPosts.Name = "ctlTabPosts";
			this.ctlTabPosts.Size = new System.Drawing.Size(233, 238);
			this.ctlTabPosts.Text = "Posts";
			// 
			// ctlFLPosts
			// 
			this.ctlFLPosts.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlFLPosts.Location = new System.Drawing.Point(0, 0);
			this.ctlFLPosts.Name = "ctlFLPosts";
			this.ctlFLPosts.Size = new System.Drawing.Size(233, 238);
			this.ctlFLPosts.TabIndex = 0;
			// 
			// ctlTabPages
			// 
			this.ctlTabPages.Controls.Add(this.ctlFLPages);
			this.ctlTabPages.Location = new System.Drawing.Point(0, 0);
			this.ctlTabPages.Name = "ctlTabPages";
			this.ctlTabPages.Size = new System.Drawing.Size(225, 235);
			this.ctlTabPages.Text = "Pages";
			// 
			// ctlFLPages
			// 
			this.ctlFLPages.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlFLPages.IsPageList = true;
			this.ctlFLPages.Location = new System.Drawing.Point(0, 0);
			this.ctlFLPages.Name = "ctlFLPages";
			this.ctlFLPages.Size = new System.Drawing.Size(225, 235);
			this.ctlFLPages.TabIndex = 0;
			// 
			// ctlTabSync
			// 
			this.ctlTabSync.Controls.Add(this.ctlSync);
			this.ctlTabSync.Location = new System.Drawing.Point(0, 0);
			this.ctlTabSync.Name = "ctlTabSync";
			this.ctlTabSync.Size = new System.Drawing.Size(225, 235);
			this.ctlTabSync.Text = "Synchronise";
			// 
			// ctlSync
			// 
			this.ctlSync.Dock = System.Windows.Forms.DockStyle.Fill;
			this.ctlSync.Location = new System.Drawing.Point(0, 0);
			this.ctlSync.Name = "ctlSync";
			this.ctlSync.Size = new System.Drawing.Size(225, 235);
			this.ctlSync.TabIndex = 0;
			// 
			// ctlInputPanel
			// 
			this.ctlInputPanel.EnabledChanged += new System.EventHandler(this.ctlInputPanel_EnabledChanged);
			// 
			// mnuQuickSync
			// 
			this.mnuQuickSync.Text = "Quick sync";
			this.mnuQuickSync.Click += new System.EventHandler(this.mnuQuickSync_Click);
			// 
			// BlogViewer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.ctlContainer);
			this.Menu = this.ctlMainMenu;
			this.Name = "BlogViewer";
			this.Text = "TBlogger";
			this.ctlContainer.ResumeLayout(false);
			this.ctlTabs.ResumeLayout(false);
			this.ctlTabPosts.ResumeLayout(false);
			this.ctlTabPages.ResumeLayout(false);
			this.ctlTabSync.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		private System.Windows.Forms.MainMenu ctlMainMenu;
		private System.Windows.Forms.Panel ctlContainer;
		private System.Windows.Forms.TabControl ctlTabs;
		private System.Windows.Forms.TabPage ctlTabPosts;
		private TravellingBlogger.Controls.FileList ctlFLPosts;
		private System.Windows.Forms.TabPage ctlTabPages;
		private TravellingBlogger.Controls.FileList ctlFLPages;
		private Microsoft.WindowsCE.Forms.InputPanel ctlInputPanel;
		private System.Windows.Forms.MenuItem mnuMenu;
		private System.Windows.Forms.MenuItem mnuSynchronise;
		private System.Windows.Forms.MenuItem mnuNew;
		private System.Windows.Forms.MenuItem mnuNewPage;
		private System.Windows.Forms.TabPage ctlTabSync;
		private TravellingBlogger.Controls.SyncManager ctlSync;
		private System.Windows.Forms.MenuItem mnuQuickSync;

		#endregion

		#endregion

		public BlogConfiguration Config
		{
			get { return _config; }
			// Setting a configuration, even the same one again, empties both lists and the sync
			// view before Reload fills them from a fresh engine.
			set
			{
				_config = value;
				ctlFLPages.Clear();
				ctlFLPosts.Clear();
				ctlSync.Clear();
				Reload();
			}
		}

		/// <summary>
		/// Posts are refreshed on every call; pages only when the engine supports them, and the
		/// same flag enables or greys out New page so pages can't be started for a blog without
		/// them.
		/// </summary>
		private void Reload()
		{
			_engine = BlogManager.GetEngine(_config);

			ctlFLPages.Engine = _engine;
			ctlFLPosts.Engine = _engine;

			ctlFLPages.Type = FolderType.Pages;
			ctlFLPosts.Type = FolderType.Posts;

			ctlFLPosts.RefreshList();
			if (_engine.SupportPages)
			{
				ctlFLPages.RefreshList();
			}

			mnuNewPage.Enabled = _engine.SupportPages;
		}

		public BlogViewer()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The window is kept and shown again, so closing it by hand only hides it.
		/// </summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			// Only user-initiated closes are cancelled; other close reasons let the form close
			// normally.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				Hide();
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			DoSize();
		}

		private void ctlInputPanel_EnabledChanged(object sender, EventArgs e)
		{
			DoSize();
		}

		/// <summary>
		/// The container fills the client area, less the input panel's height while the panel is
		/// enabled: with a 240x268 client and an 80-pixel panel it becomes 240x188.
		/// ObjectDisposedException is swallowed, so a resize or panel event arriving after the
		/// controls are disposed does nothing.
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

		private void mnuNew_Click(object sender, EventArgs e)
		{
			// Each new post gets its own GUID-named file in the posts folder, like <posts
			// folder>\<guid>.xml; the Post is flagged new and opened for editing through the posts
			// list.
			string path = BlogManager.GetSpecialPath(_engine.Config, FolderType.Posts) + "\\" + Guid.NewGuid().ToString() + ".xml";
			Post post = new Post(false);
			post.IsNew = true;
			ctlFLPosts.OpenPostWithPath(post, path);
		}

		private void mnuNewPage_Click(object sender, EventArgs e)
		{
			string path = BlogManager.GetSpecialPath(_engine.Config, FolderType.Pages) + "\\" + Guid.NewGuid().ToString() + ".xml";
			// Same as New post, but the Post is built with true and goes to the pages folder and
			// list.
			Post post = new Post(true);
			post.IsNew = true;
			ctlFLPages.OpenPostWithPath(post, path);
		}

		/// <summary>
		/// Nothing happens unless the user answers Yes. The menu and both lists are disabled while
		/// the sync view, brought to its own tab, runs with the current engine; Reload then
		/// rebuilds the lists before they are enabled again.
		/// </summary>
		private void Synchronise(bool quick)
		{
			DialogResult dr = MessageBox.Show("Are you sure that you're ready to synchronise?", "Synchronise",
				MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if (dr == DialogResult.Yes)
			{
				mnuMenu.Enabled = false;
				ctlFLPosts.Enabled = false;
				ctlFLPages.Enabled = false;
				ctlTabs.SelectedIndex = TAB_SYNC;
				ctlSync.Engine = _engine;
				ctlSync.Synchronise(quick);
				Reload();
				mnuMenu.Enabled = true;
				ctlFLPosts.Enabled = true;
				ctlFLPages.Enabled = true;
			}
		}

		private void mnuSynchronise_Click(object sender, EventArgs e)
		{
			Synchronise(false);
		}

		private void mnuQuickSync_Click(object sender, EventArgs e)
		{
			Synchronise(true);
		}
	}
}
