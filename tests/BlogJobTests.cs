/*
 * Drives the blog features end to end. Each test builds a blog configuration through Hosts and
 * works the forms and controls by reaching their private fields and handlers by name with
 * Hosts.Field and Hosts.Call. Message boxes are answered through a Dialogs scope given the answers
 * in order, and its Captions list the dialogs that appeared. Local posts are written as files in
 * the blog's posts folder, sent with SyncManager, then checked on disk and on the server through
 * the same IBlogAPI engine. Titles and names carry a fresh Guid so tests sharing one server find
 * only their own posts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TravellingBlogger.API;
using TravellingBlogger.Controls;
using Xunit;

namespace TravellingBlogger.Tests
{
    /// <summary>
    /// The blog jobs, run through the program's forms and controls against the local WordPress.
    /// </summary>
    public class BlogJobTests
    {
        /// <summary>
        /// Reads the server's own post_status, such as publish, draft or trash, from the raw
        /// XML-RPC struct that GetPost keeps in Struct.Definition, rather than the local
        /// EditStatus. If the struct has no post_status member, SelectSingleNode returns null and
        /// the next line throws.
        /// </summary>
        private static string ServerStatus(IBlogAPI engine, string id)
        {
            XmlNode status = engine.GetPost(id).Struct.Definition.SelectSingleNode("struct/member[name='post_status']/value");
            return status.InnerText;
        }

        /// <summary>
        /// Saves a new local post as PostEditor does, marked with the given status.
        /// </summary>
        private static Post WriteLocalPost(IBlogAPI engine, string title, Post.EditStatusCodes status)
        {
            Post post = new Post(false);
            // Set as for a post written offline; the sync tests expect such a file to be created
            // on the server and then replaced by one named after the server's id.
            post.IsNew = true;
            post.Title = title;
            post.Description = "Written offline: " + title;
            post.EditStatus = status;
            // Named by a new Guid since the post has no server id yet, so repeated calls into one
            // folder never collide.
            post.FileName = BlogManager.GetSpecialPath(engine.Config, FolderType.Posts) + "\\" + Guid.NewGuid() + ".xml";
            // Runs before the save so the blog's folders are checked before a file is written into
            // the posts folder.
            BlogManager.CheckIndividualBlogFolder(engine.Config);
            engine.SavePostToFile(post, post.FileName);
            return post;
        }

        private static void QuickSync(IBlogAPI engine)
        {
            // A fresh SyncManager per call, bound only to the engine; callers check the server and
            // the files right after, so the run is over when Synchronise returns.
            SyncManager sync = new SyncManager();
            sync.Engine = engine;
            sync.Synchronise(true);
        }

        private static Post ServerPostTitled(IBlogAPI engine, string title)
        {
            // First throws when no post has the title, so a post that never reached the server
            // fails the test here; the Guid in each title keeps the match to one post.
            return engine.GetAllPosts().First(p => p.Title == title);
        }

        [Fact]
        public void StartShowsTheLicenceThenListsSavedBlogs()
        {
            // Saved before Desktop is built, since the blog list is read straight after
            // construction with no other call.
            BlogConfiguration config = Hosts.Blog();
            config.SaveToRegistry();
            Desktop desktop;
            using (Dialogs dialogs = new Dialogs("Agree"))
            {
                // Building the desktop shows exactly one dialog, the licence captioned TBlogger,
                // which Agree accepts; any further dialog would fail the Captions check.
                desktop = new Desktop();
                Assert.Equal(new[] { "TBlogger" }, dialogs.Captions);
            }
            ListView list = Hosts.Field<ListView>(desktop, "ctlBlogList");
            Assert.Contains(list.Items.Cast<ListViewItem>(), i => i.Text == config.Name);
            // Removes the saved settings so the registry keeps no test blog.
            config.Delete();
        }

        [Fact]
        public void BlogSettingsAreSavedListedAndDeleted()
        {
            BlogConfiguration config = Hosts.Blog();
            config.SaveToRegistry();
            // The password read back is tbpass, so LoadAll restores it along with the id and name.
            Assert.Contains(BlogConfiguration.LoadAll(), c => c.Id == config.Id && c.Name == config.Name && c.Password == "tbpass");
            config.Delete();
            Assert.DoesNotContain(BlogConfiguration.LoadAll(), c => c.Id == config.Id);
        }

        [Fact]
        public void DiscoverFillsEngineBlogIdAndRpcUrl()
        {
            BlogConfiguration config = new BlogConfiguration();
            // The expected RPC URL shows that BlogHome ends with a slash, as xmlrpc.php is
            // appended to it directly.
            Assert.True(config.AutoDiscover(Hosts.BlogHome));
            Assert.Equal("WordPress", config.Engine);
            Assert.Equal("1", config.BlogID);
            Assert.Equal(Hosts.BlogHome + "xmlrpc.php", config.RPCUrl);
        }

        [Fact]
        public void ClosingTheEditorChecksSavesAndDownloadsTheBlog()
        {
            // One editor is closed several times with different settings; each refused close
            // leaves the form open and undisposed for the next try.
            BlogEditor editor = new BlogEditor();
            editor.Config = new BlogConfiguration();
            editor.Show();
            using (Dialogs dialogs = new Dialogs("OK"))
            {
                // With an empty configuration the close is refused with one Error message and no
                // synchronise question.
                editor.Close();
                Assert.Equal(new[] { "Error" }, dialogs.Captions);
            }
            Assert.False(editor.IsDisposed);

            BlogConfiguration unreachable = Hosts.Blog();
            // Port 1 on the loopback address answers nothing, so the sync the editor offers on
            // close fails.
            unreachable.RPCUrl = "http://127.0.0.1:1/xmlrpc.php";
            editor.Config = unreachable;
            using (Dialogs dialogs = new Dialogs("Yes", "OK"))
            {
                editor.Close();
                // Yes to Synchronise starts the sync; its failure is reported as Error and the
                // close is refused again.
                Assert.Equal(new[] { "Synchronise", "Error" }, dialogs.Captions);
            }
            Assert.False(editor.IsDisposed);
            unreachable.Delete();

            BlogConfiguration config = Hosts.Blog();
            editor.Config = config;
            // With a reachable blog, Yes saves the settings, downloads the blog into its home
            // folder and lets the editor close.
            using (new Dialogs("Yes"))
            {
                editor.Close();
            }
            Assert.Contains(BlogConfiguration.LoadAll(), c => c.Id == config.Id);
            string home = BlogManager.GetSpecialPath(config, FolderType.Home);
            Assert.True(File.Exists(home + "\\categories.xml"));
            Assert.NotEmpty(Directory.GetFiles(home + "\\posts"));
            // The server holds a page with id 2, which the download stores under pages as 2.xml.
            Assert.True(File.Exists(home + "\\pages\\2.xml"));

            // A second editor on the saved configuration deletes it through its menu handler; Yes
            // confirms, and both the registry entry and the whole home folder go.
            BlogEditor settings = new BlogEditor();
            settings.Config = config;
            settings.Show();
            using (new Dialogs("Yes"))
            {
                Hosts.Call(settings, "mnuDelete_Click", null, EventArgs.Empty);
            }
            Assert.DoesNotContain(BlogConfiguration.LoadAll(), c => c.Id == config.Id);
            Assert.False(Directory.Exists(home));
        }

        /// <summary>
        /// Writes a post file as a download leaves it: the server's struct.
        /// </summary>
        private static void WriteDownloadedPost(string folder, string id, string title, int year)
        {
            // Title and id are pasted in unescaped, so they must hold no markup characters. The
            // date is the first of January at 10:00 in compact ISO 8601; for 2010 that is
            // 20100101T10:00:00.
            File.WriteAllText(folder + "\\" + id + ".xml", "<struct><member><name>postid</name><value><string>" + id +
                "</string></value></member><member><name>title</name><value><string>" + title +
                "</string></value></member><member><name>dateCreated</name><value><dateTime.iso8601>" + year +
                "0101T10:00:00</dateTime.iso8601></value></member></struct>");
        }

        [Fact]
        public void ViewerListsLocalFilesAndSortsByEachColumn()
        {
            // Posts set up: id 2 Beta from 2010 with a .orig copy titled Original, id 10 Alpha
            // from 2005, id 3 Gamma from 2001, a local post New with no server id, and one page,
            // About.
            BlogConfiguration config = Hosts.Blog();
            BlogManager.CheckIndividualBlogFolder(config);
            string posts = BlogManager.GetSpecialPath(config, FolderType.Posts);
            WriteDownloadedPost(posts, "2", "Original", 2010);
            // Copied before 2.xml is rewritten as Beta, so 2.xml.orig keeps Original for the
            // revert below.
            File.Copy(posts + "\\2.xml", posts + "\\2.xml.orig");
            WriteDownloadedPost(posts, "2", "Beta", 2010);
            WriteDownloadedPost(posts, "10", "Alpha", 2005);
            WriteDownloadedPost(posts, "3", "Gamma", 2001);
            WriteDownloadedPost(BlogManager.GetSpecialPath(config, FolderType.Pages), "7", "About", 2001);
            WriteLocalPost(BlogManager.GetEngine(config), "New", Post.EditStatusCodes.None);

            BlogViewer viewer = new BlogViewer();
            viewer.Config = config;
            FileList list = Hosts.Field<FileList>(viewer, "ctlFLPosts");
            ListView view = Hosts.Field<ListView>(list, "ctlFileList");
            Func<string> titles = () => string.Join(",", view.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text));
            // Four rows, so the .orig file is not listed; downloaded posts run newest first, 2010,
            // 2005, 2001, with New ahead of them.
            Assert.Equal("New,Beta,Alpha,Gamma", titles());
            Assert.Equal("About", Hosts.Field<ListView>(Hosts.Field<FileList>(viewer, "ctlFLPages"), "ctlFileList").Items[0].SubItems[1].Text);

            // Each call stands for a header click; a second click on the same column turns the
            // order round.
            Hosts.Call(list, "ctlFileList_ColumnClick", null, new ColumnClickEventArgs(1));
            // First click on the title column gives descending titles.
            Assert.Equal("New,Gamma,Beta,Alpha", titles());
            Hosts.Call(list, "ctlFileList_ColumnClick", null, new ColumnClickEventArgs(1));
            Assert.Equal("Alpha,Beta,Gamma,New", titles());
            Hosts.Call(list, "ctlFileList_ColumnClick", null, new ColumnClickEventArgs(0));
            // Column 0 is the id: Beta, Gamma, Alpha follow ids 2, 3, 10 in numeric order, where
            // text order would give 10, 2, 3. New, with no server id, comes first.
            Assert.Equal("New,Beta,Gamma,Alpha", titles());
            Hosts.Call(list, "ctlFileList_ColumnClick", null, new ColumnClickEventArgs(2));
            // Column 2 is the date: 2001, 2005, 2010, then New.
            Assert.Equal("Gamma,Alpha,Beta,New", titles());

            // Closing hides the viewer instead of disposing it, so it can be shown again.
            viewer.Show();
            viewer.Close();
            Assert.False(viewer.IsDisposed);
            viewer.Show();

            FileList pages = Hosts.Field<FileList>(viewer, "ctlFLPages");
            // With no page chosen by the test, the pages popup leaves Edit disabled.
            Hosts.Call(pages, "mnuPosts_Popup", null, EventArgs.Empty);
            Assert.False(Hosts.Field<MenuItem>(pages, "mnuEdit").Enabled);
            Func<string, ListViewItem> item = id => view.Items.Cast<ListViewItem>().First(i => i.Text == id);
            // Yes puts 2.xml.orig back as 2.xml, which the final check reads as the title
            // Original.
            view.FocusedItem = item("2");
            using (new Dialogs("Yes"))
            {
                Hosts.Call(list, "mnuRevert_Click", null, EventArgs.Empty);
            }
            // Looked up again so Publish acts on a row the list holds after the revert.
            view.FocusedItem = item("2");
            using (new Dialogs("Yes"))
            {
                Hosts.Call(list, "mnuPublish_Click", null, EventArgs.Empty);
            }
            // Publish only marks the local file: it keeps the reverted title and now carries
            // Published.
            Post reverted = BlogManager.GetEngine(config).LoadPostFromFile(posts + "\\2.xml", false);
            Assert.Equal(new object[] { "Original", Post.EditStatusCodes.Published }, new object[] { reverted.Title, reverted.EditStatus });
        }

        [Fact]
        public void SynchronisePublishesMarkedPostsAndKeepsDraftsDraft()
        {
            IBlogAPI engine = BlogManager.GetEngine(Hosts.Blog());
            string stamp = Guid.NewGuid().ToString("N");
            // The three new local posts carry the marks Published, Draft and None.
            Post sent = WriteLocalPost(engine, "Published " + stamp, Post.EditStatusCodes.Published);
            WriteLocalPost(engine, "Draft " + stamp, Post.EditStatusCodes.Draft);
            Post kept = WriteLocalPost(engine, "Untouched " + stamp, Post.EditStatusCodes.None);
            Post draft = new Post(false);
            draft.Title = "Was draft " + stamp;
            // A server draft and a published server page are created and then downloaded, so their
            // files exist locally under server ids.
            string draftId = engine.CreatePost(draft, false);
            Post page = new Post(true);
            page.Title = "Was published " + stamp;
            string pageId = engine.CreatePage(page, true);
            BlogManager.DownloadBlog(engine);
            string draftFile = BlogManager.GetSpecialPath(engine.Config, FolderType.Posts) + "\\" + draftId + ".xml";
            string pageFile = BlogManager.GetSpecialPath(engine.Config, FolderType.Pages) + "\\" + pageId + ".xml";
            draft = engine.LoadPostFromFile(draftFile, false);
            // The local marks turn both around: the draft is marked Published and the page Draft.
            draft.EditStatus = Post.EditStatusCodes.Published;
            engine.SavePostToFile(draft, draftFile);
            page = engine.LoadPostFromFile(pageFile, true);
            page.EditStatus = Post.EditStatusCodes.Draft;
            engine.SavePostToFile(page, pageFile);

            QuickSync(engine);

            // Both server items take their local mark, and their files stay after the sync.
            Assert.Equal("publish", ServerStatus(engine, draftId));
            Assert.Equal("draft", engine.GetPage(pageId).Status);
            Assert.True(File.Exists(draftFile));
            Assert.True(File.Exists(pageFile));

            Post published = ServerPostTitled(engine, "Published " + stamp);
            Assert.Equal("publish", ServerStatus(engine, published.PostId));
            Assert.Equal("draft", ServerStatus(engine, ServerPostTitled(engine, "Draft " + stamp).PostId));
            // The post marked None is never sent.
            Assert.DoesNotContain(engine.GetAllPosts(), p => p.Title == "Untouched " + stamp);
            // The sent post's Guid-named file is gone, replaced by one named after its server id;
            // the unmarked post's file stays.
            Assert.False(File.Exists(sent.FileName));
            Assert.True(File.Exists(BlogManager.GetSpecialPath(engine.Config, FolderType.Posts) + "\\" + published.PostId + ".xml"));
            Assert.True(File.Exists(kept.FileName));
        }

        [Fact]
        public void DeleteMarkAndQuickSyncRemoveThePost()
        {
            IBlogAPI engine = BlogManager.GetEngine(Hosts.Blog());
            Post draft = new Post(false);
            draft.Title = "To delete " + Guid.NewGuid();
            draft.Description = "Short lived";
            // Created published and downloaded, so the viewer lists it by its server id.
            string id = engine.CreatePost(draft, true);
            BlogManager.DownloadBlog(engine);

            BlogViewer viewer = new BlogViewer();
            viewer.Config = engine.Config;
            viewer.Show();
            FileList list = Hosts.Field<FileList>(viewer, "ctlFLPosts");
            ListView view = Hosts.Field<ListView>(list, "ctlFileList");
            view.FocusedItem = view.Items.Cast<ListViewItem>().First(i => i.Text == id);
            using (new Dialogs("Yes"))
            {
                // Delete with Yes only marks the local file Deleted; the file stays until the next
                // sync.
                Hosts.Call(list, "mnuDelete_Click", null, EventArgs.Empty);
            }
            string file = BlogManager.GetSpecialPath(engine.Config, FolderType.Posts) + "\\" + id + ".xml";
            Assert.Equal(Post.EditStatusCodes.Deleted, engine.LoadPostFromFile(file, false).EditStatus);

            // The sync removes the local file, and the server keeps the post as trash, so
            // ServerStatus can still read it.
            QuickSync(engine);
            Assert.False(File.Exists(file));
            Assert.Equal("trash", ServerStatus(engine, id));
        }

        [Fact]
        public void SynchroniseUploadsPicturesAndReplacesTheirPlaceholders()
        {
            IBlogAPI engine = BlogManager.GetEngine(Hosts.Blog());
            // Copied under a fresh name so each run uploads a new file.
            string picture = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "picture.png"), picture);
            string title = "Pictured " + Guid.NewGuid();
            Post post = WriteLocalPost(engine, title, Post.EditStatusCodes.Published);
            // {img:0} stands for the first picture in MediaFiles, here its only entry, and is
            // placed in both body and excerpt.
            post.MediaFiles = picture;
            post.Description = "<img src='{img:0}' alt=''/>";
            post.Excerpt = "{img:0}";
            engine.SavePostToFile(post, post.FileName);

            QuickSync(engine);

            Post sent = ServerPostTitled(engine, title);
            // Both placeholders must come back as URLs under the blog's uploads folder, with none
            // left in the body.
            string url = Hosts.BlogHome + "wp-content/uploads/";
            Assert.Contains("<img src='" + url, sent.Description);
            Assert.StartsWith(url, sent.Excerpt);
            Assert.DoesNotContain("{img:0}", sent.Description);
        }

        [Fact]
        public void CategoryCreatedOnceInTheEditorIsSent()
        {
            IBlogAPI engine = BlogManager.GetEngine(Hosts.Blog());
            // Downloading first gives the picker and LoadCategories a local category list.
            BlogManager.DownloadBlog(engine);
            string name = "Trip " + Guid.NewGuid().ToString("N").Substring(0, 8);
            CategoryPicker picker = new CategoryPicker();
            picker.Engine = engine;
            picker.Post = new Post(false);
            TextBox box = Hosts.Field<TextBox>(picker, "txtCategoryName");
            box.Text = name;
            Hosts.Call(picker, "btnCreate_Click", null, EventArgs.Empty);
            // The same name upper-cased with spaces around is refused with Error, so the check
            // trims and ignores case.
            box.Text = " " + name.ToUpper() + " ";
            using (Dialogs dialogs = new Dialogs("OK"))
            {
                Hosts.Call(picker, "btnCreate_Click", null, EventArgs.Empty);
                Assert.Equal(new[] { "Error" }, dialogs.Captions);
            }
            Assert.Equal(new List<string> { name }, picker.Value);
            Assert.Single(BlogManager.LoadCategories(engine), c => c.IsNew);

            QuickSync(engine);
            // After the sync the server has exactly one category of that name, and no local
            // category is still marked new.
            Assert.Single(engine.GetAllCategories(), c => c.Name == name);
            Assert.DoesNotContain(BlogManager.LoadCategories(engine), c => c.IsNew);
        }
    }
}
