/*
 * Keeps a local copy of blogs on disk and chooses the engine that talks to each blog. Every blog
 * gets a folder under BlogPath named by its config Id, with categories.xml in it and "pages" and
 * "posts" subfolders. GetEngine builds an engine from a configuration and attaches that
 * configuration to it. DownloadBlog fills the folders from the engine inside a ConnectionManager
 * connect/disconnect pair. GetFiles reads a folder back into a list sorted by PostComparer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using nsoftware.IPWorks;
using System.Windows.Forms;

namespace TravellingBlogger.API
{
    public class BlogManager
    {
        /// <summary>
        /// Names of the two subfolders under each blog's home folder. They are appended by
        /// GetSpecialPath.
        /// </summary>
        private static string PAGES = "pages";
        private static string POSTS = "posts";

        /// <summary>
        /// GetEngine matches these names without regard to case.
        /// </summary>
        public static string[] SUPPORTED_ENGINES = { "WordPress", "MetaWeblog" };

        /// <summary>
        /// Recomputed on every read. It uses backslash separators, as do all the paths built in
        /// this class.
        /// </summary>
        public static string BlogPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My TBlogs";
            }
        }

        /// <summary>
        /// Returns false only when the folder is missing and creating it throws. A folder that
        /// already exists returns true and is left untouched.
        /// </summary>
        public static bool CheckBlogFolder()
        {
            string blogFolder = BlogPath;

            if (!Directory.Exists(blogFolder))
            {
                try
                {
                    Directory.CreateDirectory(blogFolder);
                }
                catch
                {
                    return false;
                }

                return true;
            }
            else
                return true;
        }

        /// <summary>
        /// Lowercases config.Engine, so "WordPress" and "wordpress" both select the WordPress
        /// engine. Any name outside SUPPORTED_ENGINES throws InvalidOperationException, and a null
        /// Engine throws at ToLower.
        /// </summary>
        public static IBlogAPI GetEngine(BlogConfiguration config) 
        {
            IBlogAPI engine; 

            switch (config.Engine.ToLower())
            {
                case "wordpress":
                    engine = new API.BlogEngines.WordPress();
                    break;

                case "metaweblog":
                    engine = new API.BlogEngines.MetaWeblog();
                    break;

                default:
                    throw new InvalidOperationException();
            }

            // The config is attached here because later calls read engine.Config to find the
            // blog's folders.
            engine.Config = config;
            return engine; 
        }

        /// <summary>
        /// For example, with an Id that prints as "abc", Posts gives BlogPath\abc\posts and Home
        /// gives BlogPath\abc. A FolderType outside the three handled cases falls back to the home
        /// path.
        /// </summary>
        public static string GetSpecialPath(BlogConfiguration config, FolderType type)
        {
            string home;

            home = BlogPath + @"\" + config.Id.ToString();

            switch (type)
            {
                case FolderType.Home:
                    return home;

                case FolderType.Pages:
                    return home + @"\" + PAGES;

                case FolderType.Posts:
                    return home + @"\" + POSTS;

                default:
                    return home;
            }
        }

        /// <summary>
        /// Creates whichever of home, pages and posts is missing and leaves the existing ones
        /// alone. Any failure is rethrown as an ApplicationException with the original as its inner
        /// exception.
        /// </summary>
        public static void CheckIndividualBlogFolder(BlogConfiguration config)
        {
            string home;
            string pages;
            string posts;

            home = GetSpecialPath(config, FolderType.Home);
            pages = GetSpecialPath(config, FolderType.Pages);
            posts = GetSpecialPath(config, FolderType.Posts);

            try
            {
                if (!Directory.Exists(home))
                    Directory.CreateDirectory(home);

                if (!Directory.Exists(pages))
                    Directory.CreateDirectory(pages);

                if (!Directory.Exists(posts))
                    Directory.CreateDirectory(posts);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Could not create blog folders", ex);
            }
        }

        /// <summary>
        /// Rewrites categories.xml from the given list, one category element per item in list
        /// order. An empty list writes an empty root. Only the local file changes here.
        /// </summary>
        public static void SaveCategories(IBlogAPI engine, List<Category> categories)
        {
            XmlDocument doc;
            string filepath;

            // doc.Save would fail if the blog's folder did not exist yet.
            CheckIndividualBlogFolder(engine.Config);

            doc = new XmlDocument();
            doc.LoadXml("<categories></categories>");

            foreach (Category item in categories)
            {
                XmlElement category;

                category = Utilities.AddNode(doc, doc.DocumentElement, "category");
                category.SetAttribute("categoryid", item.CategoryId);
                category.SetAttribute("name", item.Name);
                category.SetAttribute("slug", item.Slug);
                category.SetAttribute("parentid", item.ParentId);
                category.SetAttribute("description", item.Description);
                // bool.ToString gives "True" or "False". The lowercase form is what LoadCategories
                // compares against.
                category.SetAttribute("isnew", item.IsNew.ToString().ToLower());
            }

            filepath = GetSpecialPath(engine.Config, FolderType.Home) + @"\categories.xml";
            doc.Save(filepath);
        }


        /// <summary>
        /// Fetches the complete category list from the engine and then overwrites the local file
        /// with it.
        /// </summary>
        public static void SaveCategories(IBlogAPI engine)
        {
            List<Category> categories;

            CheckIndividualBlogFolder(engine.Config);

            categories = engine.GetAllCategories();
            SaveCategories(engine, categories);
        }

        /// <summary>
        /// A missing categories.xml yields an empty list, not an error. Every child element must
        /// carry all six attributes, otherwise reading .Value on the missing one throws.
        /// </summary>
        public static List<Category> LoadCategories(IBlogAPI engine)
        {
            List<Category> categories;
            XmlDocument doc;
            string filepath;

            filepath = GetSpecialPath(engine.Config, FolderType.Home) + @"\categories.xml";

            categories = new List<Category>();
            doc = new XmlDocument();
            if (File.Exists(filepath))
            {
                doc.Load(filepath);
                foreach (XmlNode item in doc.DocumentElement.ChildNodes)
                {
                    // <category categoryid='3' name='Test SubCategory' slug='' parentid='1' description='Somethingelse' isnew='true'></category>
                    Category category;

                    category = new Category();
                    category.CategoryId = item.Attributes["categoryid"].Value;
                    category.ParentId = item.Attributes["parentid"].Value;
                    category.Description = item.Attributes["description"].Value;
                    category.Slug = item.Attributes["slug"].Value;
                    category.Name = item.Attributes["name"].Value;
                    // Only the exact lowercase "true" reads as true.
                    category.IsNew = item.Attributes["isnew"].Value == "true";
                    categories.Add(category);
                }
            }

            return categories;
        }

        /// <summary>
        /// Works by read, append, write on the local file. It does no duplicate check, so adding a
        /// category whose id is already there stores it twice.
        /// </summary>
        public static void CreateCategory(IBlogAPI engine, Category category)
        {
            List<Category> categories;

            categories = LoadCategories(engine);
            categories.Add(category);
            SaveCategories(engine, categories);
        }

        /// <summary>
        /// Passing a null ignore list means every post and page is written.
        /// </summary>
        public static void DownloadBlog(IBlogAPI engine)
        {
            DownloadBlog(engine, null);
        }

        /// <summary>
        /// ignoreList entries are compared against the lowercased full file path, for example
        /// "...\posts\42.xml", so callers must supply them in that form. Exceptions propagate after
        /// the finally block has requested a disconnect.
        /// </summary>
        public static void DownloadBlog(IBlogAPI engine, List<string> ignoreList)
        {
            try
            {
                List<Post> posts;
                List<Post> pages;
                string postsFolder;
                string pagesFolder;

                CheckIndividualBlogFolder(engine.Config);

                // Connect is called before any engine call. The matching RequestDisconnect sits in
                // the finally block, so it runs on failure too.
                ConnectionManager.Instance.Connect();

                // save the category list
                SaveCategories(engine);

                // save all the posts 
                postsFolder = GetSpecialPath(engine.Config, FolderType.Posts);
                posts = engine.GetAllPosts();
                foreach (Post post in posts)
                {
                    // For example, PostId "42" becomes postsFolder\42.xml.
                    string filename = postsFolder + @"\" + post.PostId + ".xml";

                    // A PostId holding path segments such as "..\" would resolve outside the posts
                    // folder. Such a post is skipped, not written.
                    if (!IsInsideFolder(postsFolder, filename))
                        continue;

                    if ((ignoreList == null) || (!ignoreList.Contains(filename.ToLower())))
                        engine.SavePostToFile(post, filename);
                }

                // if the engine supports pages, save that list down as well
                if (engine.SupportPages)
                {
                    // Pages are fetched only when engine.SupportPages is set. They follow the same
                    // naming, containment and ignore rules as posts.
                    pagesFolder = GetSpecialPath(engine.Config, FolderType.Pages);
                    pages = engine.GetAllPages();
                    foreach (Post page in pages)
                    {
                        string filename = pagesFolder + @"\" + page.PostId + ".xml";
                        if (!IsInsideFolder(pagesFolder, filename))
                            continue;
                        if ((ignoreList == null) || (!ignoreList.Contains(filename.ToLower())))
                            engine.SavePostToFile(page, filename);
                    }
                }
            }
            finally
            {
                ConnectionManager.Instance.RequestDisconnect(); 
            }
        }

        /// <summary>
        /// Both paths are made absolute first, so ".." segments are resolved before the check. The
        /// trailing separator stops a sibling such as "posts2" from matching "posts". For example,
        /// root "C:\b\posts\" rejects "C:\b\posts\..\x.xml", which resolves to "C:\b\x.xml". The
        /// comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// loadPages is passed on to the engine unchanged. The folder is created first, so a blog
        /// with no files returns an empty list, not an exception.
        /// </summary>
        public static SortedList<Post, Post> GetFiles(IBlogAPI engine, FolderType type, bool loadPages)
        {
            SortedList<Post, Post> files;
            string path;
            PostComparer comp;

            CheckIndividualBlogFolder(engine.Config);
            
            path = GetSpecialPath(engine.Config, type);

            // With its defaults, the comparer sorts by DateCreated in reverse, newest first.
            // Engine is set so that a switch to ID sorting can parse ids.
            comp = new PostComparer();
            comp.Engine = engine;
            files = new SortedList<Post, Post>(comp);
            // Files ending in ".orig" are skipped. Each loaded post keeps the path it came from in
            // FileName, named as the program names its files: the folder, "\" and the file name.
            foreach (string file in Directory.GetFiles(path))
            {
                if (!file.EndsWith(".orig"))
                {
                    Post post; 

                    post = engine.LoadPostFromFile(file, loadPages);
                    post.FileName = path + @"\" + Path.GetFileName(file);
                    // PostComparer never returns 0, so two posts with equal keys never make Add
                    // throw a duplicate-key error. Each post is both key and value.
                    files.Add(post, post);
                }
            }

            return files;			
        }		
    }
}
