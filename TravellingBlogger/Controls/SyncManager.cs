/*
 * Pushes locally edited blog content to a remote blog through an IBlogAPI engine and logs each
 * step as a timestamped, icon-tagged row in a list view. Synchronise drives the run. It connects
 * and asks for a password when the config does not store one. It then uploads new categories, then
 * posts, then pages. Last, it re-reads the category list and, on a full run, downloads the whole
 * blog. For each post, UploadPosts calls UploadMedia to swap image placeholders for uploaded URLs
 * before sending, then deletes the local files of items that were sent. Engine must be set before
 * Synchronise is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using TravellingBlogger.API;

namespace TravellingBlogger.Controls
{
	public class SyncManager : UserControl
	{
        /// <summary>
        /// Indexes into ctlImageList that match the order the three images are added in
        /// InitializeComponent, so reordering those Add calls changes which icon each message type
        /// shows.
        /// </summary>
        private const int IMAGE_INFO = 0;
        private const int IMAGE_WARNING = 1;
        private const int IMAGE_ERROR = 2;

        public enum MessageType { Information, Warning, Error }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView ctlMessageList;
        private System.Windows.Forms.ColumnHeader ctlColTime;
        private System.Windows.Forms.ColumnHeader ctlColMessage;
        private System.Windows.Forms.ImageList ctlImageList;

        /// <summary>
        /// Trimmed, lowercased paths of post and page files that must stay on disk because their
        /// upload failed. It is created anew at the start of each Synchronise, so UploadPosts
        /// relies on that having happened first.
        /// </summary>
        private List<string> _retainFilePaths;
        private IBlogAPI _engine;

		public SyncManager()
		{
			this.InitializeComponent();
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncManager));
            this.ctlMessageList = new System.Windows.Forms.ListView();
            this.ctlColTime = new System.Windows.Forms.ColumnHeader();
            this.ctlColMessage = new System.Windows.Forms.ColumnHeader();
            this.ctlImageList = new System.Windows.Forms.ImageList();
            this.SuspendLayout();

            // Message list
            this.ctlMessageList.Columns.Add(this.ctlColTime);
            this.ctlMessageList.Columns.Add(this.ctlColMessage);
            this.ctlMessageList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctlMessageList.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.ctlMessageList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.ctlMessageList.Location = new System.Drawing.Point(0, 0);
            this.ctlMessageList.Name = "ctlMessageList";
            this.ctlMessageList.Size = new System.Drawing.Size(312, 348);
            this.ctlMessageList.SmallImageList = this.ctlImageList;
            this.ctlMessageList.TabIndex = 0;
            this.ctlMessageList.View = System.Windows.Forms.View.Details;

            // Columns
            this.ctlColTime.Text = "Time";
            this.ctlColTime.Width = 80;
            this.ctlColMessage.Text = "Message";
            this.ctlColMessage.Width = 600;

            // Image list
            this.ctlImageList.Images.Clear();
            this.ctlImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource"));
            this.ctlImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource1"));
            this.ctlImageList.Images.Add((System.Drawing.Image)resources.GetObject("resource2"));

            // Control
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.ctlMessageList);
            this.Name = "SyncManager";
            this.Size = new System.Drawing.Size(312, 348);
            this.ResumeLayout(false);
        }

        public IBlogAPI Engine
        {
            get { return _engine; }
            set { _engine = value; }
        }

        /// <summary>
        /// A handy method to add messages to the list view.
        /// </summary>
        /// <param name="type">The message type.</param>
        /// <param name="message">The message.</param>
        private void AddMessage(MessageType type, string message)
        {
            // The first subitem is the short time of day and the second is the text, matching the
            // Time and Message columns in that order.
            ListViewItem i = new ListViewItem(new string[] { DateTime.Now.ToShortTimeString(), message });

            switch (type)
            {
                case MessageType.Information:
                    i.ImageIndex = IMAGE_INFO;
                    break;
                case MessageType.Warning:
                    i.ImageIndex = IMAGE_WARNING;
                    break;
                case MessageType.Error:
                    i.ImageIndex = IMAGE_ERROR;
                    break;
            }

            ctlMessageList.Items.Add(i);
        }

        /// <summary>
        /// Uploads any categories created locally.
        /// </summary>
        private void UploadCategories()
        {
            // Only categories flagged IsNew are sent. A failure is logged and the loop goes on, so
            // one bad category does not stop the rest.
            List<Category> categories = BlogManager.LoadCategories(_engine);

            foreach (Category category in categories)
	        {
                if (category.IsNew)
                {
                    try
                    {
                        _engine.CreateCategory(category);
                        AddMessage(MessageType.Information, "Created category: " + category.Name);
                    }
                    catch(Exception ex)
                    {
                        AddMessage(MessageType.Error, "Failed to create category: " + category.Name + ": " + Utilities.FormatMessage(ex));
                    }
                }
	        }
        }

        /// <summary>
        /// Uploads any media files for the posts.
        /// </summary>
        /// <param name="media">The comma-separated list of media files.</param>
        /// <param name="post">The post.</param>
        /// <returns>True if the files were uploaded; otherwise false</returns>
        private bool UploadMedia(string media, Post post)
        {
            // Placeholders are numbered by position in the comma-separated list. For
            // "a.jpg,b.png", the first upload replaces {img:0} and the second replaces {img:1} in
            // Description, Excerpt and TextMore.
            string[] sources = media.Split(',');
            int count = 0;
            string tag = "";

            foreach (string source in sources)
            {
                try
                {
                    tag = "{img:" + count.ToString() + "}";
                    NewMediaInfo info = _engine.UploadNewMedia(source);

                    // Replace the placeholders for the of the image in the post with the actual media file URL.
                    post.Description = post.Description.Replace(tag, info.Url);
                    post.Excerpt = post.Excerpt.Replace(tag, info.Url);
                    post.TextMore = post.TextMore.Replace(tag, info.Url);

                    AddMessage(MessageType.Information, "Created media item: " + Path.GetFileName(source));
                }
                catch(Exception ex)
                {
                    AddMessage(MessageType.Error, "Failed to create media item: " + Path.GetFileName(source) + ": " + Utilities.FormatMessage(ex));
                    // The first failed upload ends the loop and returns false. Placeholders for
                    // earlier files have already been replaced in the post object, and later ones
                    // remain as tags.
                    return false;
                }

                // The counter advances only after a successful upload, and a failure returns, so
                // each tag number always equals the file's position in the list.
                count++;
            }

            return true;
        }

        /// <summary>
        /// Chooses the action for each item by EditStatus. Published and Draft items are created or
        /// edited, Deleted items are removed remotely, and any other status is left alone with its
        /// file kept. An exception for one item logs an error, adds its file to _retainFilePaths
        /// and moves on to the next item.
        /// </summary>
        private void UploadPosts(IList<Post> posts, bool quick)
        {
            bool keepLocal;

            foreach (Post post in posts)
            {
                string id = post.PostId;
                // Reset for every item, so a file is only removed when this item's own remote call
                // succeeded.
                keepLocal = true;

                try
                {
                    if (post.EditStatus == Post.EditStatusCodes.Published || post.EditStatus == Post.EditStatusCodes.Draft)
                    {
                        bool uploadedMedia = true;
                        // Cleared before the upload; set back to true below if the media could not
                        // be sent.
                        keepLocal = false;

                        if (!string.IsNullOrEmpty(post.MediaFiles))
                        {
                            // Our media ended up as tags, need to rewrite with real images.
                            uploadedMedia = this.UploadMedia(post.MediaFiles, post);
                        }

                        if (uploadedMedia)
                        {
                            // New items take their id from the create call. Edited items keep
                            // their local PostId, and the quick refresh below fetches the item
                            // back by that id.
                            if (post.IsNew)
                            {
                                if (post.IsPage)
                                {
                                    // The flag is metaWeblog's publish: true only for a post marked
                                    // Published, so publish and draft share one call.
                                    id = _engine.CreatePage(post, post.EditStatus == Post.EditStatusCodes.Published);
                                    AddMessage(MessageType.Information, "Created page: " + post.Title);
                                }
                                else
                                {
                                    id = _engine.CreatePost(post, post.EditStatus == Post.EditStatusCodes.Published);
                                    AddMessage(MessageType.Information, "Created post: " + post.Title);
                                }
                            }
                            else
                            {
                                if (post.IsPage)
                                {
                                    _engine.EditPage(post, post.EditStatus == Post.EditStatusCodes.Published);
                                    AddMessage(MessageType.Information, "Edited page: " + post.Title);
                                }
                                else
                                {
                                    _engine.EditPost(post, post.EditStatus == Post.EditStatusCodes.Published);
                                    AddMessage(MessageType.Information, "Edited post: " + post.Title);
                                }
                            }
                        }
                        else
                        {
                            AddMessage(MessageType.Warning, "Ignored post: " + post.Title + " because media could not be uploaded.");

                            // Rescue the files
                            _retainFilePaths.Add(post.FileName.Trim().ToLower());
                            // The post is not sent and its file stays on disk. The path added
                            // above keeps a full download from replacing it.
                            keepLocal = true;
                        }
                    }
                    else if (post.EditStatus == Post.EditStatusCodes.Deleted)
                    {
                        keepLocal = false;

                        if (post.IsPage)
                        {
                            _engine.DeletePage(post);
                            AddMessage(MessageType.Information, "Deleted page: " + post.Title);
                        }
                        else
                        {
                            _engine.DeletePost(post);
                            AddMessage(MessageType.Information, "Deleted post: " + post.Title);
                        }
                    }

                    // Reached only after the remote call returned, since any exception jumps
                    // straight to the catch. The item file and its ".orig" copy are then removed.
                    if (!keepLocal)
                    {
                        // Force delete
                        File.Delete(post.FileName);

                        string rollback = post.FileName + ".orig";

                        if (File.Exists(rollback))
                        {
                            File.Delete(rollback);
                        }

                        // Download the new version of the post so we have the latest version of the media tags.
                        if (quick && post.EditStatus != Post.EditStatusCodes.Deleted)
                        {
                            Post newPost;
                            string newFileName;

                            if (post.IsPage)
                            {
                                newPost = _engine.GetPage(id);
                                newFileName = BlogManager.GetSpecialPath(_engine.Config, FolderType.Pages) + "\\" + id + ".xml";
                            }
                            else
                            {
                                newPost = _engine.GetPost(id);
                                newFileName = BlogManager.GetSpecialPath(_engine.Config, FolderType.Posts) + "\\" + id + ".xml";
                            }

                            _engine.SavePostToFile(newPost, newFileName);

                            // Delete the original file when the refreshed copy was saved under another name.
                            if (post.FileName != newFileName)
                            {
                                File.Delete(post.FileName);
                            }

                            AddMessage(MessageType.Information, "Refreshed: " + newPost.Title);
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Rescue the files
                    _retainFilePaths.Add(post.FileName.Trim().ToLower());
                    // The id shown is the local PostId, or the new id if a create call succeeded
                    // before a later step failed.
                    AddMessage(MessageType.Error, "Failed to create or amend item: " + post.Title + "(" + id + "): " + Utilities.FormatMessage(ex));
                }
            }
        }

        /// <summary>
        /// Synchronises with the remote blog and downloads any changes.
        /// </summary>
        /// <param name="quick">Set to false to refresh the contents of the remote blog locally (slow)</param>
        public void Synchronise(bool quick)
        {
            // One try covers the whole run, so unexpected exceptions are logged rather than passed
            // to the caller. The finally block requests a disconnect and restores the cursor on
            // every exit, including after a cancelled password prompt.
            try
            {
                ConnectionManager.Instance.Connect();

                // The typed password is stored only on the engine's Config. A cancel returns
                // before the message list is cleared, so the previous run's messages stay visible
                // under "Cancelled".
                if (!_engine.Config.SavePassword)
                {
                    using (GetPassword dlg = new GetPassword())
                    {
                        dlg.Username = _engine.Config.UserName;

                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            _engine.Config.Password = dlg.Password;
                        }
                        else
                        {
                            this.AddMessage(MessageType.Information, "Cancelled");
                            return;
                        }
                    }
                }

                Cursor.Current = Cursors.WaitCursor;
                // Reset before any upload because UploadPosts adds to it. The message list is
                // cleared at the same point, so each run shows only its own messages.
                _retainFilePaths = new List<string>();
                ctlMessageList.Items.Clear();

                // First, categories. We need to know what categories exist.
                if (_engine.CanCreateCategory)
                {
                    this.UploadCategories();
                }

                // Post the posts...
                SortedList<Post, Post> posts = BlogManager.GetFiles(_engine, FolderType.Posts, false);

                // GetFiles may return null or an empty list; either case skips the upload for that
                // folder.
                if (posts != null && posts.Count > 0)
                {
                    this.UploadPosts(posts.Values, quick);
                }

                SortedList<Post, Post> pages = BlogManager.GetFiles(_engine, FolderType.Pages, true);

                if (pages != null && pages.Count > 0)
                {
                    this.UploadPosts(pages.Values, quick);
                }

                // Download any categories we may not have.
                try
                {
                    // Failing to re-read categories is only a warning, and the run continues.
                    BlogManager.SaveCategories(_engine);
                    this.AddMessage(MessageType.Information, "Categories downloaded");
                }
                catch(Exception ex)
                {
                    AddMessage(MessageType.Warning, "Failed to get new category list: " + Utilities.FormatMessage(ex));
                }

                // Finally, download the lot!
                if (!quick)
                {
                    try
                    {
                        // The full download receives the paths of files that failed to upload in
                        // this run.
                        BlogManager.DownloadBlog(_engine, _retainFilePaths);
                        this.AddMessage(MessageType.Information, "Pages and posts refreshed");
                    }
                    catch(Exception ex)
                    {
                        this.AddMessage(MessageType.Error, "Failed to refresh pages and posts: " + Utilities.FormatMessage(ex));
                    }
                }

                // Logged even when single items failed, because those failures are caught inside
                // the upload methods.
                this.AddMessage(MessageType.Information, "Finished");
            }
            catch(Exception ex)
            {
                AddMessage(MessageType.Error, "Unexpected failure: " + Utilities.FormatMessage(ex));
            }
            finally
            {
                ConnectionManager.Instance.RequestDisconnect();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Clears any messages in the list.
        /// </summary>
        public void Clear()
        {
            // Empties only the visible list; _retainFilePaths is left as it is.
            ctlMessageList.Items.Clear();
        }
	}
}
