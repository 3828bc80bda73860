/*
 * Checks the rules the blog jobs rest on without the forms: settings round trips, RSD discovery
 * against a throwaway HttpListener, fault reporting, how MetaWeblog merges a post into its kept
 * XML-RPC struct, request writing, edit status names, PostComparer ordering and what DownloadBlog
 * may write. Parse builds posts from hand-written struct members as a download does, keeping the
 * raw struct alongside. FixedBlog replaces the server with fixed answers so DownloadBlog runs
 * offline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using TravellingBlogger.API;
using TravellingBlogger.API.BlogEngines;
using Xunit;

namespace TravellingBlogger.Tests
{
    /// <summary>
    /// The rules the jobs rest on: settings storage, discovery, XML-RPC faults, local post files,
    /// sorting and the download's file rules.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void SettingsSurviveSerializeAndDeserializeWithThePasswordOnlyWhenSaved()
        {
            // Both SavePassword values are run, and FTP Passive is set opposite so each of its
            // values is round-tripped too.
            foreach (bool save in new[] { true, false })
            {
                BlogConfiguration blog = Hosts.Blog();
                blog.SavePassword = save;
                blog.Timeout = 42;
                BlogConfiguration blogCopy = new BlogConfiguration();
                blogCopy.Deserialize(blog.Serialize());
                // Every listed field must survive Serialize and Deserialize, and the copy comes
                // back with IsNew false.
                Assert.Equal(new object[] { blog.Id, blog.Name, blog.UserName, blog.RemoteHost, 42, save, blog.RPCUrl, "WordPress", "1", false },
                    new object[] { blogCopy.Id, blogCopy.Name, blogCopy.UserName, blogCopy.RemoteHost, blogCopy.Timeout, blogCopy.SavePassword,
                        blogCopy.RPCUrl, blogCopy.Engine, blogCopy.BlogID, blogCopy.IsNew });
                // The password comes back only when it was saved; otherwise it reads as empty.
                Assert.Equal(save ? "tbpass" : "", blogCopy.Password);
                // Even when saved, the text never holds the password as a plain password
                // attribute.
                Assert.DoesNotContain("password=\"tbpass\"", blog.Serialize());

                FTPConfiguration ftp = Hosts.Ftp();
                ftp.SavePassword = save;
                ftp.Passive = !save;
                FTPConfiguration ftpCopy = new FTPConfiguration();
                ftpCopy.Deserialize(ftp.Serialize());
                Assert.Equal(new object[] { ftp.Id, ftp.Name, "tbftp", "127.0.0.1", "/", 60, save, !save, 2121, false },
                    new object[] { ftpCopy.Id, ftpCopy.Name, ftpCopy.UserName, ftpCopy.RemoteHost, ftpCopy.StartDirectory, ftpCopy.Timeout,
                        ftpCopy.SavePassword, ftpCopy.Passive, ftpCopy.Port, ftpCopy.IsNew });
                Assert.Equal(save ? "tbftp" : "", ftpCopy.Password);
                Assert.DoesNotContain("password=\"tbftp\"", ftp.Serialize());
            }
        }

        /// <summary>
        /// Serves a home page and an RSD document on a local port, for discovery.
        /// </summary>
        private static BlogConfiguration Discover(string homeLink, string apis, out bool found)
        {
            // Listens on a random port from 18000 to 18999 on the loopback address.
            HttpListener server = new HttpListener();
            int port = 18000 + new Random().Next(1000);
            string root = "http://127.0.0.1:" + port + "/";
            server.Prefixes.Add(root);
            server.Start();
            Thread serve = new Thread(() =>
            {
                // At most two requests are answered: /rsd gets the RSD document with the given
                // apis, any other path the home page with ROOT replaced by the server's address.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context;
                    // Closing the listener makes GetContext throw, ending the thread when
                    // discovery made fewer than two requests, so Join returns.
                    try { context = server.GetContext(); } catch (Exception) { return; }
                    string body = context.Request.Url.AbsolutePath == "/rsd"
                        ? "<?xml version=\"1.0\"?><rsd version=\"1.0\" xmlns=\"http://archipelago.phrasewise.com/rsd\"><service><apis>" + apis + "</apis></service></rsd>"
                        : "<html><head>" + homeLink.Replace("ROOT", root) + "</head><body></body></html>";
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            serve.Start();
            BlogConfiguration config = new BlogConfiguration();
            // An OK answer is ready for any message discovery shows, as in the failing case.
            using (new Dialogs("OK"))
            {
                found = config.AutoDiscover(root);
            }
            // Closed before Join, since the thread may still wait for a second request.
            server.Close();
            serve.Join();
            return config;
        }

        [Fact]
        public void DiscoveryFindsTheRsdLinkAndTakesTheFirstSupportedOrLaterPreferredApi()
        {
            const string link = "<link rel=\"EditURI\" type=\"application/rsd+xml\" title=\"RSD\" href=\"ROOTrsd\" />";
            bool found;
            // Blogger is marked preferred but passed over; MetaWeblog is taken first, and the
            // later WordPress, not preferred, does not replace it: MetaWeblog, blog 7.
            BlogConfiguration config = Discover(link,
                "<api name=\"Blogger\" blogID=\"0\" preferred=\"true\" apiLink=\"x\"/>" +
                "<api name=\"MetaWeblog\" blogID=\"7\" preferred=\"false\" apiLink=\"http://a/rpc\"/>" +
                "<api name=\"WordPress\" blogID=\"9\" preferred=\"false\" apiLink=\"http://b/rpc\"/>", out found);
            Assert.True(found);
            Assert.Equal(new[] { "MetaWeblog", "7", "http://a/rpc" }, new[] { config.Engine, config.BlogID, config.RPCUrl });

            // With type and title dropped and a newline in the tag the link is still found, and
            // the later WordPress marked preferred, blog 9, wins over MetaWeblog.
            config = Discover(link.Replace(" type=\"application/rsd+xml\" title=\"RSD\"", " \n"),
                "<api name=\"MetaWeblog\" blogID=\"7\" preferred=\"false\" apiLink=\"http://a/rpc\"/>" +
                "<api name=\"WordPress\" blogID=\"9\" preferred=\"true\" apiLink=\"http://b/rpc\"/>", out found);
            Assert.True(found);
            Assert.Equal(new[] { "WordPress", "9", "http://b/rpc" }, new[] { config.Engine, config.BlogID, config.RPCUrl });

            // A link whose rel is not EditURI is not taken: discovery fails and Engine stays null.
            config = Discover("<link rel=\"stylesheet\" href=\"ROOTrsd\" />", "", out found);
            Assert.False(found);
            Assert.Null(config.Engine);
        }

        [Fact]
        public void ServerFaultBecomesXmlRpcExceptionWithItsCode()
        {
            BlogConfiguration config = Hosts.Blog();
            // A wrong password makes the server answer with a fault, which arrives as
            // XMLRPCException with code 403; FormatMessage adds the code in brackets.
            config.Password = "wrong";
            XMLRPCException fault = Assert.Throws<XMLRPCException>(() => BlogManager.GetEngine(config).GetAllPosts());
            Assert.Equal(403, fault.FaultCode);
            Assert.Equal(fault.Message + " (403)", Utilities.FormatMessage(fault));

            // A dead address raises some other exception, and FormatMessage keeps the host and
            // port in its text.
            config.RPCUrl = "http://127.0.0.1:1/xmlrpc.php";
            Exception down = Assert.ThrowsAny<Exception>(() => BlogManager.GetEngine(config).GetAllPosts());
            Assert.Contains("127.0.0.1:1", Utilities.FormatMessage(down));
        }

        private static Post Parse(MetaWeblog engine, string members)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<struct>" + members + "</struct>");
            // Read into a Post as a download would, then a copy of the same XML is kept as Struct,
            // which MergePost and the file save work on.
            Post post = engine.DeserializePostFromStruct(doc.DocumentElement, false);
            post.Struct = new XmlRPCStruct();
            post.Struct.Definition.LoadXml(doc.OuterXml);
            return post;
        }

        private static string Member(string name, string value)
        {
            // The value is pasted in unescaped, so it must hold no markup characters.
            return "<member><name>" + name + "</name><value><string>" + value + "</string></value></member>";
        }

        /// <summary>
        /// Runs an action under a culture that writes decimals as 1,5.
        /// </summary>
        private static void UnderCommaCulture(Action action)
        {
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            // The invariant culture is read-only, so a clone is changed; the finally restores the
            // culture even if the action throws.
            CultureInfo culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            Thread.CurrentThread.CurrentCulture = culture;
            try { action(); } finally { Thread.CurrentThread.CurrentCulture = before; }
        }

        [Fact]
        public void MergeKeepsUnknownMembersAndAddsLocalMembersOnce()
        {
            // The struct holds a title, a one-item category array, an excerpt and custom_field, a
            // member Post has no property for.
            MetaWeblog engine = new WordPress();
            Post post = Parse(engine, Member("postid", "12") + Member("title", "Old") +
                "<member><name>categories</name><value><array><data><value><string>Old</string></value></data></array></value></member>" +
                Member("mt_excerpt", "old") + Member("custom_field", "kept"));
            post.Title = "New";
            post.Excerpt = "new";
            post.Categories = new List<string> { "Trips" };
            post.EditStatus = Post.EditStatusCodes.Published;
            // Merging twice checks that a second merge replaces the same members rather than
            // adding copies.
            engine.MergePost(post, post.Struct);
            engine.MergePost(post, post.Struct);
            XmlDocument merged = post.Struct.Definition;
            Assert.Equal("New", merged.SelectSingleNode("struct/member[name='title']/value").InnerText);
            Assert.Equal("new", merged.SelectSingleNode("struct/member[name='mt_excerpt']/value").InnerText);
            Assert.Equal(new List<string> { "Trips" }, Utilities.GetStringArrayFromMember(merged.SelectSingleNode("struct/member[name='categories']")));
            Assert.Equal("kept", merged.SelectSingleNode("struct/member[name='custom_field']/value").InnerText);
            // The tb_editstatus and tb_isnew members hold the local marks, once each even after
            // two merges.
            Assert.Equal(1, merged.SelectNodes("struct/member[name='tb_editstatus']").Count);
            Assert.Equal(1, merged.SelectNodes("struct/member[name='tb_isnew']").Count);

            string file = Path.GetTempFileName();
            // Saving and loading the merged struct keeps the server id, the new title and the
            // Published mark.
            engine.SavePostToFile(post, file);
            Post loaded = engine.LoadPostFromFile(file, false);
            Assert.Equal(new object[] { "12", "New", Post.EditStatusCodes.Published }, new object[] { loaded.PostId, loaded.Title, loaded.EditStatus });
        }

        [Fact]
        public void RequestsWriteArraysNestedStructsAndDoublesAsXmlRpcReadsThem()
        {
            XmlRPC rpc = new XmlRPC("test.call");
            // The array's string a and integer 2 are read back as the value texts a and 2.
            rpc.AddParamArray(new List<XmlRPCParam> { new XmlRPCParam(XmlRPCParamType.String, "a"), new XmlRPCParam(XmlRPCParamType.Integer, 2) });
            XmlRPCStruct inner = new XmlRPCStruct();
            // Added while the decimal separator is a comma, yet must be written as 1.5, so the
            // request ignores the current culture.
            UnderCommaCulture(() => inner.AddMember("rate", new XmlRPCParam(XmlRPCParamType.Double, 1.5)));
            XmlRPCStruct outer = new XmlRPCStruct();
            outer.AddMemberStruct("inner", inner);
            rpc.AddParamStruct(outer);
            XmlDocument request = Hosts.Field<XmlDocument>(rpc, "_request");
            Assert.Equal("a2", string.Concat(request.SelectNodes("/methodCall/params/param[1]/value/array/data/value").Cast<XmlNode>().Select(v => v.InnerText)));
            Assert.Equal("1.5", request.SelectSingleNode("/methodCall/params/param[2]/value/struct/member[name='inner']/value/struct/member[name='rate']/value/double").InnerText);
        }

        [Fact]
        public void EditStatusIsReadFromItsNameIgnoringCase()
        {
            Assert.Equal(Post.EditStatusCodes.Draft, Post.EditStatusFromString("Draft"));
            Assert.Equal(Post.EditStatusCodes.Deleted, Post.EditStatusFromString("DELETED"));
            Assert.Equal(Post.EditStatusCodes.Published, Post.EditStatusFromString("published"));
            // A name that is no edit status value gives None.
            Assert.Equal(Post.EditStatusCodes.None, Post.EditStatusFromString("PendingEdit"));
        }

        [Fact]
        public void ComparerSortsByNumericIdTitleOrDateAndReverses()
        {
            MetaWeblog engine = new WordPress();
            // a has id 9 and title b; b has id 10, title a and a date one day later.
            Post a = Parse(engine, Member("postid", "9") + Member("title", "b"));
            Post b = Parse(engine, Member("postid", "10") + Member("title", "a"));
            b.DateCreated = a.DateCreated.AddDays(1);
            PostComparer comparer = new PostComparer();
            comparer.Engine = engine;
            // With the comparer's defaults the older a sorts after b, newest first; turning
            // Reverse off puts a first.
            Assert.True(comparer.Compare(a, b) > 0);
            comparer.Reverse = false;
            Assert.True(comparer.Compare(a, b) < 0);
            comparer.SortType = PostComparer.SortTypes.ID;
            // By id, 9 comes before 10, so ids compare as numbers, where text would put 10 first.
            Assert.True(comparer.Compare(a, b) < 0);
            comparer.SortType = PostComparer.SortTypes.Name;
            Assert.True(comparer.Compare(a, b) > 0);
            // Comparing a post with itself under the Name sort does not give 0.
            Assert.True(comparer.Compare(a, a) != 0);
        }

        /// <summary>
        /// A blog whose server hands back fixed posts, one with an id that climbs out of the
        /// posts folder.
        /// </summary>
        private class FixedBlog : WordPress
        {
            public override List<Category> GetAllCategories() { return new List<Category>(); }
            public override List<Post> GetAllPages() { return new List<Post>(); }
            public override List<Post> GetAllPosts()
            {
                // The second id contains ..\ so a file named after it would land in the home
                // folder as escaped.xml, outside the posts folder.
                return new List<Post> { Parse(this, Member("postid", "5") + Member("title", "Server")),
                    Parse(this, Member("postid", "..\\escaped") + Member("title", "Outside")) };
            }
        }

        [Fact]
        public void DownloadSkipsIdsOutsideThePostsFolderAndKeepsIgnoredFiles()
        {
            IBlogAPI engine = new FixedBlog();
            // Set before DownloadBlog, which works out the blog's folders from it.
            engine.Config = Hosts.Blog();
            BlogManager.DownloadBlog(engine);
            string posts = BlogManager.GetSpecialPath(engine.Config, FolderType.Posts);
            Assert.Equal("Server", engine.LoadPostFromFile(posts + "\\5.xml", false).Title);
            // The id that climbs out of the posts folder is skipped.
            Assert.False(File.Exists(BlogManager.GetSpecialPath(engine.Config, FolderType.Home) + "\\escaped.xml"));

            Post local = engine.LoadPostFromFile(posts + "\\5.xml", false);
            local.Title = "Local edit";
            engine.SavePostToFile(local, posts + "\\5.xml");
            // The listed path is lower-cased, yet 5.xml is left untouched, so ignored paths match
            // regardless of case.
            BlogManager.DownloadBlog(engine, new List<string> { (posts + "\\5.xml").ToLower() });
            Assert.Equal("Local edit", engine.LoadPostFromFile(posts + "\\5.xml", false).Title);
            // With an empty ignore list the server copy overwrites the local edit.
            BlogManager.DownloadBlog(engine, new List<string>());
            Assert.Equal("Server", engine.LoadPostFromFile(posts + "\\5.xml", false).Title);
        }
    }
}
