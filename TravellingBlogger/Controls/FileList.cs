/*
 * Shows a folder of blog posts in a sortable list and lets the user change each post's status from
 * a context menu. RefreshList asks BlogManager for the posts selected by Engine, Type and
 * IsPageList and keeps them in _files. LoadList then turns each post into a row whose Tag holds
 * the Post and whose icon shows its status. Menu actions read the focused row's Tag, change the
 * post's status, local file or server copy, and write it back through the engine. The Popup
 * handler decides which actions are offered, and column clicks re-sort by rebuilding _files with
 * its own comparer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using TravellingBlogger.API;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TravellingBlogger.Controls
{
	public class FileList : UserControl
	{
		/// <summary>
		/// These are indexes into ctlImageList and match the order in which the four images are
		/// added in InitializeComponent, so reordering either one mislabels the status icons.
		/// </summary>
		private const int IMAGE_DEFAULT = 0;
		private const int IMAGE_DELETED = 1;
		private const int IMAGE_EDIT = 2;
		private const int IMAGE_PUB = 3;
		
		private IContainer components;
		private ListView ctlFileList;
		private ColumnHeader colPostId;
		private ColumnHeader colTitle;
		private ColumnHeader colDate;
		private ImageList ctlImageList;
		private ContextMenu mnuPosts;
		private MenuItem mnuDelete;
		private MenuItem mnuDeleteLocal;
		private MenuItem mnuPublish;
		private MenuItem mnuEdit;
		private MenuItem mnuRevert;
		private MenuItem mnuRefresh;
		
		/// <summary>
		/// These three values are passed straight to BlogManager.GetFiles, so set them before
		/// calling RefreshList.
		/// </summary>
		private FolderType _type;
		private bool _isPageList;
		private IBlogAPI _engine;
		
		public FolderType Type {
			get { return _type; }
			set { _type = value; }
		}
		public IBlogAPI Engine {
			get { return _engine; }
			set { _engine = value; }
		}
		public bool IsPageList {
			get { return _isPageList; }
			set { _isPageList = value; }
		}
		
		/// <summary>
		/// Each post is both key and value, and the list's comparer fixes the row order that
		/// LoadList walks. The list is null until RefreshList or Clear fills it.
		/// </summary>
		private SortedList<Post, Post> _files;
		
		public FileList() : base()
		{
			InitializeComponent();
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(FileList));
			this.ctlFileList = new ListView();
			this.colPostId = new ColumnHeader();
			this.colTitle = new ColumnHeader();
			this.colDate = new ColumnHeader();
			this.ctlImageList = new ImageList();
			this.mnuPosts = new ContextMenu();
			this.mnuDelete = new MenuItem();
			this.mnuDeleteLocal = new MenuItem();
			this.mnuPublish = new MenuItem();
			this.mnuEdit = new MenuItem();
			this.mnuRevert = new MenuItem();
			this.mnuRefresh = new MenuItem();
			this.SuspendLayout();
			// 
			// ctlFileList
			// 
			this.ctlFileList.Activation = ItemActivation.OneClick;
			this.ctlFileList.Columns.Add(this.colPostId);
			this.ctlFileList.Columns.Add(this.colTitle);
			this.ctlFileList.Columns.Add(this.colDate);
			this.ctlFileList.ContextMenu = this.mnuPosts;
			this.ctlFileList.Dock = DockStyle.Fill;
			this.ctlFileList.Font = new Font("Tahoma", 8F, FontStyle.Regular);
			this.ctlFileList.FullRowSelect = true;
			this.ctlFileList.Location = new Point(0, 0);
			this.ctlFileList.Name = "ctlFileList";
			this.ctlFileList.Size = new Size(231, 241);
			this.ctlFileList.SmallImageList = this.ctlImageList;
			this.ctlFileList.TabIndex = 0;
			this.ctlFileList.View = View.Details;
			this.ctlFileList.ColumnClick += new ColumnClickEventHandler(this.ctlFileList_ColumnClick);
			// 
			// colPostId
			// 
			this.colPostId.Text = "ID";
			this.colPostId.Width = 50;
			// 
			// colTitle
			// 
			this.colTitle.Text = "Title";
			this.colTitle.Width = 130;
			// 
			// colDate
			// 
			this.colDate.Text = "Date";
			this.colDate.Width = 80;
			// 
			// ctlImageList
			// 
			this.ctlImageList.Images.Clear();
			this.ctlImageList.Images.Add((Image)resources.GetObject("resource"));
			this.ctlImageList.Images.Add((Image)resources.GetObject("resource1"));
			this.ctlImageList.Images.Add((Image)resources.GetObject("resource2"));
			this.ctlImageList.Images.Add((Image)resources.GetObject("resource3"));
			// 
			// mnuPosts
			// 
			this.mnuPosts.MenuItems.Add(this.mnuDelete);
			this.mnuPosts.MenuItems.Add(this.mnuDeleteLocal);
			this.mnuPosts.MenuItems.Add(this.mnuPublish);
			this.mnuPosts.MenuItems.Add(this.mnuEdit);
			this.mnuPosts.MenuItems.Add(this.mnuRevert);
			this.mnuPosts.MenuItems.Add(this.mnuRefresh);
			this.mnuPosts.Popup += new EventHandler(this.mnuPosts_Popup);
			// 
			// mnuDelete
			// 
			this.mnuDelete.Text = "Delete";
			this.mnuDelete.Click += new EventHandler(this.mnuDelete_Click);
			// 
			// mnuDeleteLocal
			// 
			this.mnuDeleteLocal.Text = "Delete local";
			this.mnuDeleteLocal.Click += new EventHandler(this.mnuDeleteLocal_Click);
			// 
			// mnuPublish
			// 
			this.mnuPublish.Text = "Publish";
			this.mnuPublish.Click += new EventHandler(this.mnuPublish_Click);
			// 
			// mnuEdit
			// 
			this.mnuEdit.Text = "Edit";
			this.mnuEdit.Click += new EventHandler(this.mnuEdit_Click);
			// 
			// mnuRevert
			// 
			this.mnuRevert.Text = "Revert to original";
			this.mnuRevert.Click += new EventHandler(this.mnuRevert_Click);
			// 
			// mnuRefresh
			// 
			this.mnuRefresh.Text = "Refresh from server";
			this.mnuRefresh.Click += new EventHandler(this.mnuRefresh_Click);
			// 
			// FileList
			// 
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.ctlFileList);
			this.Name = "FileList";
			this.Size = new Size(231, 241);
			this.ResumeLayout(false);
		}
		void ShowError(string message)
		{
			MessageBox.Show(message, "Error", 
				MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                MessageBoxDefaultButton.Button1);
		}
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Gives the title column whatever width the ID and date columns leave, less 2 pixels.
			// At the designer width of 231 that is 231 - 50 - 80 - 2 = 99.
			ctlFileList.Columns[1].Width = ctlFileList.Width - ctlFileList.Columns[0].Width - ctlFileList.Columns[2].Width - 2;
		}
		void LoadList()
		{
            // Rebuilds every row from _files. A status other than Draft, Deleted or Published gets
            // the default icon.
            ctlFileList.Items.Clear();
            foreach (KeyValuePair<Post, Post> kvp in _files)
            {
                Post p = kvp.Value;
                ListViewItem item = new ListViewItem(new string[] { p.PostId, p.Title, p.DateCreated.ToShortDateString() });
                item.Tag = p;
                switch (p.EditStatus)
                {
					case Post.EditStatusCodes.Draft:
                        item.ImageIndex = IMAGE_EDIT;
                        break;
						
					case Post.EditStatusCodes.Deleted:
                        item.ImageIndex = IMAGE_DELETED;
                        break;
						
					case Post.EditStatusCodes.Published:
                        item.ImageIndex = IMAGE_PUB;
                        break;
						
					default:
                        item.ImageIndex = IMAGE_DEFAULT;
                        break;
                }
                ctlFileList.Items.Add(item);
            }
		}
		public void RefreshList()
		{
			try {
				this.Enabled = false;
				Cursor.Current = Cursors.WaitCursor;
				// The control stays disabled with a wait cursor during the fetch. If GetFiles
				// throws, _files and the rows keep their previous contents and the error is shown.
				_files = BlogManager.GetFiles(_engine, _type, _isPageList);				
				LoadList();							
			} catch (Exception ex) {
				this.Enabled = true;
				ShowError("Could not load files:\n" + Utilities.FormatMessage(ex));
			}
			this.Enabled = true;
			Cursor.Current = Cursors.Default;				
		}
		void ctlFileList_ColumnClick(object sender, ColumnClickEventArgs e)
		{
			// A SortedList orders entries only as they are added, so after the shared comparer is
			// changed, every post is copied into a new list built on that comparer. Clicking the
			// current sort column flips Reverse, while another column switches SortType and leaves
			// Reverse as it was. If the comparer is not a PostComparer, as after Clear, the click
			// does nothing.
			PostComparer pc = _files.Comparer as PostComparer;
			SortedList<Post, Post> list = new SortedList<Post, Post>(pc);
			if (pc != null) {
				switch (e.Column) {
					case 0:
						if (pc.SortType == PostComparer.SortTypes.ID)
							pc.Reverse = !pc.Reverse;
						else
							pc.SortType = PostComparer.SortTypes.ID;
						break;
						
					case 1:
						if (pc.SortType == PostComparer.SortTypes.Name)
							pc.Reverse = !pc.Reverse;
						else
							pc.SortType = PostComparer.SortTypes.Name;
						break;
						
					case 2:
						if (pc.SortType == PostComparer.SortTypes.Date)
							pc.Reverse = !pc.Reverse;
						else
							pc.SortType = PostComparer.SortTypes.Date;
						break;
				}
				foreach (Post post in _files.Values) {
					list.Add(post, post);
				}
				_files = list;
				LoadList();
			}
		}		
		private void Editor_Closed(object sender, EventArgs e)
		{
			RefreshList();
		}
		public void OpenPostWithPath(Post p, string path)
		{
			PostEditor editor = new PostEditor();
			editor.Path = path;
			editor.Engine = _engine;
			// Subscribed before Show, so closing the editor reloads the list and picks up saved
			// changes.
			editor.Closed += Editor_Closed;
			editor.Post = p;
			editor.Show();
		}
		void mnuEdit_Click(object sender, EventArgs e)
		{
			// Opens the editor on the file the post was loaded from. Popup enables this item only
			// when a row is focused.
			Post p = (Post)ctlFileList.FocusedItem.Tag;
			string path = p.FileName;
			OpenPostWithPath(p, path);
		}
		void mnuDelete_Click(object sender, EventArgs e)
		{
			Post p = (Post)ctlFileList.FocusedItem.Tag;
			// Acts as a toggle. A post already marked Deleted goes back to Draft with no prompt,
			// while any other post is marked Deleted only when the user answers Yes; No and Cancel
			// both leave it unchanged.
			if (p.EditStatus == Post.EditStatusCodes.Deleted ||
			     	MessageBox.Show("Do you really want to mark this post for deletion?", "Delete", 
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                	MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                
                if (p.EditStatus == Post.EditStatusCodes.Deleted)
                {
                	p.EditStatus = Post.EditStatusCodes.Draft;
                    ctlFileList.FocusedItem.ImageIndex = IMAGE_EDIT;
                }
                else
                {
                    p.EditStatus = Post.EditStatusCodes.Deleted;
                    ctlFileList.FocusedItem.ImageIndex = IMAGE_DELETED;
                }
                
                try {
                	_engine.SavePostToFile(p, p.FileName);
                } catch (Exception ex) {
                    ShowError("Could not save post: " + Utilities.FormatMessage(ex));
                }
			}
		}
		void mnuDeleteLocal_Click(object sender, EventArgs e)
		{
			Post p = (Post)ctlFileList.FocusedItem.Tag;
			// Deletes only the local file. The row and the _files entry are removed after the
			// delete, so if it throws, the list is left as it was.
			if (MessageBox.Show("Do you really want to delete your local copy of this post?", "Delete", 
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                	MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                try {
                	System.IO.File.Delete(p.FileName);
                	ctlFileList.Items.Remove(ctlFileList.FocusedItem);
                	_files.RemoveAt(_files.IndexOfValue(p));
                } catch (Exception ex) {
                    ShowError("Could not delete post: " + Utilities.FormatMessage(ex));
                }
			}
		}
		void mnuPublish_Click(object sender, EventArgs e)
		{
			Post p = (Post)ctlFileList.FocusedItem.Tag;
			// Works the same way as the Delete toggle: a Published post returns to Draft without a
			// prompt, and any other status becomes Published after a Yes. Popup disables this item
			// for deleted posts.
			if (p.EditStatus == Post.EditStatusCodes.Published ||
			     	MessageBox.Show("Do you really want to publish this post?", "Publish", 
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                	MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                
                if (p.EditStatus == Post.EditStatusCodes.Published)
                {
                	p.EditStatus = Post.EditStatusCodes.Draft;
                    ctlFileList.FocusedItem.ImageIndex = IMAGE_EDIT;
                }
                else
                {
                    p.EditStatus = Post.EditStatusCodes.Published;
                    ctlFileList.FocusedItem.ImageIndex = IMAGE_PUB;
                }
                
                try {
                	_engine.SavePostToFile(p, p.FileName);
                } catch (Exception ex) {
                    ShowError("Could not save post: " + Utilities.FormatMessage(ex));
                }
			}
		}
		void mnuPosts_Popup(object sender, EventArgs e)
		{
			// With no row focused, as in an empty list, every item is disabled.
			foreach (MenuItem item in mnuPosts.MenuItems)
				item.Enabled = (ctlFileList.FocusedItem != null);
			if (ctlFileList.FocusedItem == null)
				return;
			Post current = (Post)ctlFileList.FocusedItem.Tag;
			// Labels and enabled states follow the focused post. Delete reads "Undelete" for a
			// deleted post, and Delete and Refresh are off for new posts. Publish is off for
			// deleted posts and reads "Revert to draft" unless the post is Draft or None. Revert
			// needs a FileName plus ".orig" file on disk.
			mnuDelete.Text = (current.EditStatus == Post.EditStatusCodes.Deleted) ? "Undelete" : "Delete";
			mnuDelete.Enabled = !current.IsNew;
			mnuPublish.Enabled = (current.EditStatus != Post.EditStatusCodes.Deleted);
			mnuPublish.Text = (current.EditStatus == Post.EditStatusCodes.Draft ||
				current.EditStatus == Post.EditStatusCodes.None) ? "Publish" : "Revert to draft";
			mnuRevert.Enabled = System.IO.File.Exists(current.FileName + ".orig");
			mnuRefresh.Enabled = !current.IsNew;
		}
		void mnuRevert_Click(object sender, EventArgs e)
		{
			Post p = (Post)ctlFileList.FocusedItem.Tag;
			if (MessageBox.Show("Do you really want to revert to the original version of this post? Your changes will be lost.", "Revert", 
					MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question,
                	MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                try {
                	// Overwrites the working file with the ".orig" copy, then reloads the list so
                	// the Post in Tag is the reverted one.
                	System.IO.File.Copy(p.FileName + ".orig", p.FileName, true);
                	RefreshList();
                } catch (Exception ex) {
                    ShowError("Could not revert post: " + Utilities.FormatMessage(ex));
                }
			}
		}		
		public void Clear()
		{
			// The new list uses the default comparer rather than a PostComparer, so column sorting
			// stays inactive until the next RefreshList.
			_files = new SortedList<Post, Post>();
			ctlFileList.Items.Clear();
		}
		void mnuRefresh_Click(object sender, EventArgs e)
		{
			Post p = (Post)ctlFileList.FocusedItem.Tag;
			try {
				// The path is kept because the fetched post replaces p. The server copy is saved
				// over the local file and given the old FileName so later menu actions find that
				// file. It is then stored in the row's Tag and shown with the default icon.
				string path = p.FileName;
				p = _engine.GetPost(p.PostId);
				_engine.SavePostToFile(p, path);
				p.FileName = path;
				ctlFileList.FocusedItem.Tag = p;
				ctlFileList.FocusedItem.ImageIndex = IMAGE_DEFAULT;
			} catch (Exception ex) {
                    ShowError("Could not refresh post: " + Utilities.FormatMessage(ex));
			}
		}
	}
}
