/*
 * Talks to a blog over XML-RPC with the metaWeblog methods, turning Post, Category and
 * NewMediaInfo objects into request structs and reading reply structs back into them. Each remote
 * call builds an XmlRPC request from the shared Config, runs it against Config.RPCUrl with
 * Config.Timeout, reads the reply by XPath, and rethrows the call's LastException when Execute
 * returns false. Posts fetched or loaded from a file keep their raw struct XML in Post.Struct, and
 * EditPost and SavePostToFile merge current values into it, so members this class does not map are
 * kept. Page and category creation throw NotSupportedException here; subclasses such as WordPress
 * override them.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace TravellingBlogger.API.BlogEngines
{
    public class MetaWeblog : IBlogAPI
    {
        /// <summary>
        /// Connection settings that every remote call reads; the field is null until Config is
        /// assigned, so Config must be set before any call.
        /// </summary>
        protected BlogConfiguration _config;
        /// <summary>
        /// Capability flags callers can check before using the optional methods; only uploading is
        /// on by default, and the internal setters let subclasses in this assembly, such as
        /// WordPress in its constructor, turn more on.
        /// </summary>
        private bool _canUploadFiles = true;
        private bool _canCreateCategory = false;
        private bool _supportsSlugs = false;
        private bool _supportPages = false;

        public MetaWeblog()
        {
        }

        #region Properties

        public bool CanUploadFiles
        {
            get { return _canUploadFiles; }
            internal set { _canUploadFiles = value; }
        }

        public bool CanCreateCategory
        {
            get { return _canCreateCategory; }
            internal set { _canCreateCategory = value; }
        }

        public bool SupportsSlugs
        {
            get { return _supportsSlugs; }
            internal set { _supportsSlugs = value; }
        }

        /// <summary>
        /// False here matches the page methods below, which all throw NotSupportedException in this
        /// class.
        /// </summary>
        public bool SupportPages
        {
            get { return _supportPages; }
            internal set { _supportPages = value; }
        }

        /// <summary>
        /// Replacing the configuration takes effect on the next call, because no method keeps any
        /// of its values between calls.
        /// </summary>
        public BlogConfiguration Config
        {
            get { return _config; }
            set { _config = value; }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Requests at most 20 recent posts, the count being the fourth argument. Each returned
        /// struct becomes a non-page Post, and a copy of its XML is kept so a later EditPost can
        /// send back members this class does not read.
        /// </summary>
        public virtual List<Post> GetAllPosts()
        {
            List<Post> posts = new List<Post>();

            XmlRPC call = new XmlRPC("metaWeblog.getRecentPosts");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.Integer, "20"));

            if (call.Execute(_config.RPCUrl, _config.Timeout))
            {
                // The reply is an array of structs and this path selects each struct element
                // directly, so an empty array gives an empty list.
                XmlNodeList responses = call.LastResponse.SelectNodes("/methodResponse/params/param/value/array/data/value/struct");
                Post P;
                
                foreach(XmlNode node in responses)
                {
                    P = DeserializePostFromStruct(node, false);
                    P.Struct = new XmlRPCStruct();
                    // LoadXml of OuterXml gives each post its own document, apart from the reply,
                    // so later merges into it do not touch the response.
                    P.Struct.Definition.LoadXml(node.OuterXml);

                    posts.Add(P);
                }

                return posts;
            }
            else
                throw call.LastException;
        }

        /// <summary>
        /// Each selected array value still wraps its struct; DeserializeCategoryFromStruct looks up
        /// struct/member beneath it.
        /// </summary>
        public virtual List<Category> GetAllCategories()
        {
            List<Category> cats = new List<Category>();

            XmlRPC call = new XmlRPC("metaWeblog.getCategories");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));

            if (call.Execute(_config.RPCUrl, _config.Timeout))
            {
                XmlNodeList responses = call.LastResponse.SelectNodes("/methodResponse/params/param/value/array/data/value");
                Category C;
                
                foreach(XmlNode node in responses)
                {
                    C = DeserializeCategoryFromStruct(node);

                    cats.Add(C);
                }

                return cats;
            }
            else
                throw call.LastException;
        }

        public virtual Post GetPost(string postId)
        {
            // getPost takes the post id where other calls take the blog id; the single reply
            // struct is read as a non-page post and its XML kept in Post.Struct as in GetAllPosts.
            XmlRPC call = new XmlRPC("metaWeblog.getPost");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, postId));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));

            if (call.Execute(_config.RPCUrl, _config.Timeout))
            {
                XmlNode response = call.LastResponse.SelectSingleNode("/methodResponse/params/param/value/struct");

                Post P = DeserializePostFromStruct(response, false);
                P.Struct = new XmlRPCStruct();
                P.Struct.Definition.LoadXml(response.OuterXml);

                return P;
            }
            else
                throw call.LastException;
        }

        public virtual string CreatePost(Post p, bool publish)
        {
            XmlRPC call = new XmlRPC("metaWeblog.newPost");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));

            // Both flags false: no post id and none of the tb_ members are sent. The publish flag
            // follows as a separate argument, and the new id is read as the text of the reply's
            // string value.
            XmlRPCStruct PostStruct = SerializePostToStruct(p, false, false);

            call.AddParamStruct(PostStruct);
            call.AddParam(new XmlRPCParam(XmlRPCParamType.Boolean, publish));

            if (call.Execute(_config.RPCUrl, _config.Timeout))
            {
                XmlNode response = call.LastResponse.SelectSingleNode("/methodResponse/params/param/value/string");

                return response.InnerText;
            }
            else
                throw call.LastException;
        }

        public virtual void EditPost(Post p, bool publish)
        {
            XmlRPC call = new XmlRPC("metaWeblog.editPost");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, p.PostId));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));

            // Needs p.Struct from GetPost, LoadPostFromFile or SavePostToFile; MergePost writes
            // the post's values into that struct in place, so p.Struct itself is changed and sent.
            XmlRPCStruct PostStruct = MergePost(p, p.Struct);
            // Done after the merge so the status member ends as publish or draft to match the
            // flag; with publish false an existing "publish" becomes "draft".
            SetStatus(PostStruct, "post_status", publish);

            call.AddParamStruct(PostStruct);
            call.AddParam(new XmlRPCParam(XmlRPCParamType.Boolean, publish));

            if (!call.Execute(_config.RPCUrl, _config.Timeout))
            {
                throw call.LastException;
            }
        }

        /// <summary>
        /// The blog takes the struct's status member over the publish flag of an edit, so the
        /// member, where the struct has it, is set to follow the flag.
        /// </summary>
        protected static void SetStatus(XmlRPCStruct s, string name, bool publish)
        {
            // The path is relative to the struct document's root; for name "post_status" it
            // matches the member whose name child is post_status, and a struct without one is left
            // as it is.
            XmlNode member = s.Definition.SelectSingleNode("struct/member[name='" + name + "']");

            if (member != null)
                Utilities.SetMemberStringValue(member, publish ? "publish" : "draft");
        }

        public virtual void DeletePost(Post p)
        {
            // Argument order is blog id, post id, user, password, then a literal true.
            XmlRPC call = new XmlRPC("metaWeblog.deletePost");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, p.PostId));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.Boolean, true));

            if (!call.Execute(_config.RPCUrl, _config.Timeout))
            {
                throw call.LastException;
            }
        }

        /// <summary>
        /// Page operations are unsupported in this class, matching SupportPages being false;
        /// WordPress overrides them.
        /// </summary>
        public virtual List<Post> GetAllPages()
        {
            throw new System.NotSupportedException();
        }

        public virtual Post GetPage(string pageId)
        {
            throw new System.NotSupportedException();
        }

        public virtual string CreatePage(Post p, bool publish)
        {
            throw new System.NotSupportedException();
        }

        public virtual void EditPage(Post p, bool publish)
        {
            throw new System.NotSupportedException();
        }

        public virtual void DeletePage(Post p)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Reads the whole file at path into a base64 member, names it by its file name alone and
        /// sets its type from the extension; a path ending in photo.jpg is sent as name photo.jpg
        /// with the MIME type Utilities.GetMimeType returns for ".jpg".
        /// </summary>
        public virtual NewMediaInfo UploadNewMedia(string path)
        {
            XmlRPC call = new XmlRPC("metaWeblog.newMediaObject");
            XmlRPCStruct file = new XmlRPCStruct();

            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));

            file.AddMember("name", new XmlRPCParam(XmlRPCParamType.String, Path.GetFileName(path)));
            file.AddMember("type", new XmlRPCParam(XmlRPCParamType.String, Utilities.GetMimeType(Path.GetExtension(path))));
            file.AddMember("bits", new XmlRPCParam(XmlRPCParamType.Base64, Utilities.ReadFileBase64(path)));

            call.AddParamStruct(file);

            if (call.Execute(_config.RPCUrl, _config.Timeout))
            {
                // The value element is passed, not its struct, because DeserializeNMIFromStruct
                // selects struct/member itself.
                XmlNode response = call.LastResponse.SelectSingleNode("/methodResponse/params/param/value");

                return DeserializeNMIFromStruct(response);
            }
            else
                throw call.LastException;
        }

        /// <summary>
        /// Maps each member of a struct element onto a new Post by the member's name; unlisted
        /// names are ignored, absent ones leave the field at its default, and if a name repeats the
        /// later member wins.
        /// </summary>
        public Post DeserializePostFromStruct(XmlNode node, Boolean isPage)
        {
            Post p = new Post(isPage);
            XmlNodeList members = node.ChildNodes;
            string elementName;

            foreach (XmlNode n in members)
            {
                // A member's first child is its name element, whose text picks the case below.
                elementName = n.ChildNodes[0].InnerText;

                try
                {
                    if (n.Name == "member")
                    {
                        switch (elementName)
                        {
                            // The three flags of this kind are true only when the member's string
                            // value is exactly "1"; any other text, such as "0", gives false.
                            case "tb_isnew": p.IsNew = (Utilities.GetStringValueFromMember(n) == "1"); break;
                            case "tb_editstatus": p.EditStatus = Post.EditStatusFromString(Utilities.GetStringValueFromMember(n)); break;
                            case "tb_mediafiles": p.MediaFiles = Utilities.GetStringValueFromMember(n); break;
                            case "dateCreated": p.DateCreated = Utilities.ParseISODate(Utilities.GetStringValueFromMember(n)); break;
                            // postid and page_id both fill PostId, so posts and pages share one id
                            // field.
                            case "postid": p.PostId = Utilities.GetStringValueFromMember(n); break;
                            case "page_id": p.PostId = Utilities.GetStringValueFromMember(n); break;
                            case "description": p.Description = Utilities.GetStringValueFromMember(n); break;
                            case "title": p.Title = Utilities.GetStringValueFromMember(n); break;
                            case "categories": p.Categories = Utilities.GetStringArrayFromMember(n); break;
                            case "mt_text_more": p.TextMore = Utilities.GetStringValueFromMember(n); break;
                            case "mt_allow_comments": p.AllowComments = (Utilities.GetStringValueFromMember(n) == "1"); break;
                            case "mt_allow_pings": p.AllowPing = (Utilities.GetStringValueFromMember(n) == "1"); break;
                            case "wp_slug": p.Slug = Utilities.GetStringValueFromMember(n); break;
                            case "link": p.Link = Utilities.GetStringValueFromMember(n); break;
                            case "permaLink": p.PermaLink = Utilities.GetStringValueFromMember(n); break;
                            case "mt_excerpt": p.Excerpt = Utilities.GetStringValueFromMember(n); break;
                            case "page_status": p.Status = Utilities.GetStringValueFromMember(n); break;
                            // int.Parse throws on non-numeric text; this and any other parse
                            // failure is wrapped in the catch below.
                            case "wp_page_order": p.Order = int.Parse(Utilities.GetStringValueFromMember(n)); break;
                            case "wp_page_parent_id": p.ParentId = Utilities.GetStringValueFromMember(n); break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Wraps the failure with the member name, for example "Deserializing
                    // dateCreated", keeping the original as the inner exception.
                    throw new Exception("Deserializing " + elementName, ex);
                }
            }
            return p;
        }

        /// <summary>
        /// Fills a Category from the struct under an array value; members other than the five
        /// listed are ignored and absent ones leave their field at its default.
        /// </summary>
        Category DeserializeCategoryFromStruct(XmlNode node)
        {
            Category C = new Category();

            XmlNodeList members = node.SelectNodes("struct/member");

            string elementName;
            foreach(XmlNode n in members)
            {
                elementName = n.ChildNodes[0].InnerText;

                switch (elementName)
                {
                    case "categoryId": C.CategoryId = Utilities.GetStringValueFromMember(n); break;
                    case "parentId": C.ParentId = Utilities.GetStringValueFromMember(n); break;
                    case "categoryName": C.Name = Utilities.GetStringValueFromMember(n); break;
                    case "description": C.Description = Utilities.GetStringValueFromMember(n); break;
                    case "wp_slug": C.Slug = Utilities.GetStringValueFromMember(n); break;
                }
            }

            return C;
        }

        /// <summary>
        /// Reads file, url and type from a newMediaObject reply value; other members are ignored.
        /// </summary>
        NewMediaInfo DeserializeNMIFromStruct(XmlNode node)
        {
            NewMediaInfo I = new NewMediaInfo();

            XmlNodeList members = node.SelectNodes("struct/member");

            string elementName;
            foreach(XmlNode n in members)
            {
                elementName = n.ChildNodes[0].InnerText;

                switch (elementName)
                {
                    case "file": I.File = Utilities.GetStringValueFromMember(n); break;
                    case "url": I.Url = Utilities.GetStringValueFromMember(n); break;
                    case "type": I.Type = Utilities.GetStringValueFromMember(n); break;
                }
            }

            return I;
        }

        /// <summary>
        /// Builds a new struct from the post alone. includePostId adds page_id for pages or postid
        /// otherwise; includePrivate adds the tb_ members used for local files; page fields are
        /// added only for pages. CreatePost and CreatePage pass false, false; SavePostToFile passes
        /// false, true.
        /// </summary>
        protected XmlRPCStruct SerializePostToStruct(Post p, Boolean includePostId, Boolean includePrivate)
        {
            XmlRPCStruct tempstruct = new XmlRPCStruct();
            List<XmlRPCParam> cats = new List<XmlRPCParam>();

            foreach (string s in p.Categories)
            {
                cats.Add(new XmlRPCParam(XmlRPCParamType.String, s));
            }

            // The categories member is always written, as an empty array when the post has no
            // categories.
            tempstruct.AddMemberArray("categories", cats);
            tempstruct.AddMember("dateCreated", new XmlRPCParam(XmlRPCParamType.DateTime, p.DateCreated));

            if (includePostId)
            {
                if (p.IsPage)
                    tempstruct.AddMember("page_id", new XmlRPCParam(XmlRPCParamType.String, p.PostId));
                else
                    tempstruct.AddMember("postid", new XmlRPCParam(XmlRPCParamType.String, p.PostId));
            }

            tempstruct.AddMember("description", new XmlRPCParam(XmlRPCParamType.String, p.Description));
            tempstruct.AddMember("title", new XmlRPCParam(XmlRPCParamType.String, p.Title));
            tempstruct.AddMember("mt_text_more", new XmlRPCParam(XmlRPCParamType.String, p.TextMore));
            tempstruct.AddMember("mt_allow_comments", new XmlRPCParam(XmlRPCParamType.Boolean, p.AllowComments));
            tempstruct.AddMember("mt_allow_pings", new XmlRPCParam(XmlRPCParamType.Boolean, p.AllowPing));
            tempstruct.AddMember("wp_slug", new XmlRPCParam(XmlRPCParamType.String, p.Slug));
            tempstruct.AddMember("mt_excerpt", new XmlRPCParam(XmlRPCParamType.String, p.Excerpt));

            if (includePrivate)
            {
                tempstruct.AddMember("tb_editstatus", new XmlRPCParam(XmlRPCParamType.String, p.EditStatus.ToString()));
                tempstruct.AddMember("tb_mediafiles", new XmlRPCParam(XmlRPCParamType.String, p.MediaFiles));
                tempstruct.AddMember("tb_isnew", new XmlRPCParam(XmlRPCParamType.Boolean, p.IsNew));
            }

            if (p.IsPage)
            {
                tempstruct.AddMember("page_status", new XmlRPCParam(XmlRPCParamType.String, p.Status));
                tempstruct.AddMember("wp_page_order", new XmlRPCParam(XmlRPCParamType.Integer, p.Order));
                tempstruct.AddMember("wp_page_parent_id", new XmlRPCParam(XmlRPCParamType.Integer, p.ParentId));
            }

            return tempstruct;
        }

        public virtual string CreateCategory(Category c)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Updates s in place and returns s itself: each member of s with a known name gets the
        /// post's current value, unknown members are left as they are, and the three tb_ members
        /// are added if s lacked them. ns serves only as scratch for building the categories array.
        /// </summary>
        public XmlRPCStruct MergePost(Post p, XmlRPCStruct s)
        {
            XmlRPCStruct ns = new XmlRPCStruct();
            XmlNodeList members = null;
            string elementName;
            List<XmlRPCParam> cats = null;
            // Record which tb_ members s already has, so each is added after the loop only when
            // missing.
            Boolean hasEditStatus = false;
            Boolean hasMediaFiles = false;
            Boolean hasIsNew = false;

            cats = new List<XmlRPCParam>();
            foreach (string s1 in p.Categories)
            {
                cats.Add(new XmlRPCParam(XmlRPCParamType.String, s1));
            }

            members = s.Definition.SelectNodes("struct/member");

            foreach(XmlNode n in members)
            {
                elementName = n.ChildNodes[0].InnerText;

                switch (elementName)
                {
                    // Flags are written as the text "1" or "0", the form DeserializePostFromStruct
                    // reads back as true or false.
                    case "tb_isnew": Utilities.SetMemberStringValue(n, p.IsNew ? "1" : "0"); hasIsNew = true; break;
                    case "tb_editstatus": Utilities.SetMemberStringValue(n, p.EditStatus.ToString()); hasEditStatus = true; break;
                    case "tb_mediafiles": Utilities.SetMemberStringValue(n, p.MediaFiles); hasMediaFiles = true; break;
                    case "categories":
                        // The categories array is built in the scratch struct ns, then its value
                        // is imported into s's document, because a node from another document
                        // cannot be inserted directly. Only the value is replaced, so the member
                        // stays in the list being read and the members after it are merged too.
                        System.Xml.XmlNode arrayNode = s.Definition.ImportNode(ns.AddMemberArray("categories", cats).SelectSingleNode("value"), true);
                        n.ReplaceChild(arrayNode, n.SelectSingleNode("value"));
                        break;
                    // Dates are written as text in the ISO form that Utilities.ToISODate produces.
                    case "dateCreated": Utilities.SetMemberStringValue(n, Utilities.ToISODate(p.DateCreated)); break;
                    case "description": Utilities.SetMemberStringValue(n, p.Description); break;
                    case "title":  Utilities.SetMemberStringValue(n, p.Title); break;
                    case "mt_text_more": Utilities.SetMemberStringValue(n, p.TextMore); break;
                    case "mt_allow_comments": Utilities.SetMemberStringValue(n, p.AllowComments ? "1" : "0"); break;
                    case "mt_allow_pings": Utilities.SetMemberStringValue(n, p.AllowPing ? "1" : "0"); break;
                    case "wp_slug": Utilities.SetMemberStringValue(n, p.Slug); break;
                    case "mt_excerpt": Utilities.SetMemberStringValue(n, p.Excerpt); break;
                    case "page_status": Utilities.SetMemberStringValue(n, p.Status); break;
                    case "wp_page_order": Utilities.SetMemberStringValue(n, p.Order.ToString()); break;
                    case "wp_page_parent_id": Utilities.SetMemberStringValue(n, p.ParentId); break;
                }
            }

            // Added only when missing, so a struct fetched from the server gains the tb_ members
            // and one loaded from a saved file keeps a single copy of each.
            if (!hasIsNew) s.AddMember("tb_isnew", new XmlRPCParam(XmlRPCParamType.Boolean, p.IsNew));
            if (!hasMediaFiles) s.AddMember("tb_mediafiles", new XmlRPCParam(XmlRPCParamType.String, p.MediaFiles));
            if (!hasEditStatus) s.AddMember("tb_editstatus", new XmlRPCParam(XmlRPCParamType.String, p.EditStatus.ToString()));

            return s;
        }

        #endregion

        /// <summary>
        /// The file's root element is the struct itself, so its children are the members; the
        /// loaded struct stays in p.Struct so a later save or edit merges into it.
        /// </summary>
        public Post LoadPostFromFile(string filename, Boolean isPage)
        {
            Post p;
            XmlRPCStruct S = new XmlRPCStruct();
            
            S.Definition.Load(filename);
            p = DeserializePostFromStruct(S.Definition.DocumentElement, isPage);
            p.Struct = S;

            return p;
        }

        /// <summary>
        /// A post without a struct gets a new one that includes the tb_ members; otherwise the
        /// existing struct is merged so members this class does not map survive the save.
        /// </summary>
        public void SavePostToFile(Post p, string filename)
        {
            if (p.Struct == null || p.Struct.Definition == null)
            {
                p.Struct = SerializePostToStruct(p, false, true);
            }
            else
            {
                //Need to update the existing struct with the values from our new post.
                MergePost(p, p.Struct);
            }

            p.Struct.Definition.Save(filename);
        }

        /// <summary>
        /// The base keeps ids as strings; WordPress overrides this to return numbers.
        /// </summary>
        public virtual object ParseID(string id)
        {
            return id;
        }
    }
}
