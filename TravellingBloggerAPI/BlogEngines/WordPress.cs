/*
 * Extends the metaWeblog client with the wp.* calls for pages and categories, and turns on
 * CanCreateCategory and SupportPages in its constructor. Pages are read by
 * DeserializePostFromStruct as page posts, keep their raw struct XML as posts do, and are edited
 * by merging into that struct and then setting page_status; post calls and uploads are inherited
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Xml;


namespace TravellingBlogger.API.BlogEngines
{
    public class WordPress : MetaWeblog
    {
        public WordPress()
            : base()
        {
            CanCreateCategory = true;
            SupportPages = true;
        }

        #region Functions

        /// <summary>
        /// A ParentId that is not a valid integer, including null or empty, becomes 0; "7" gives 7
        /// and "" gives 0.
        /// </summary>
        XmlRPCStruct SerializeCategoryToStruct(Category c)
        {
            XmlRPCStruct tempstruct = new XmlRPCStruct();
            int parentId;

            try
            {
                parentId = int.Parse(c.ParentId);
            }
            catch
            {
                parentId = 0;
            }

            tempstruct.AddMember("name", new XmlRPCParam(XmlRPCParamType.String, c.Name));
            tempstruct.AddMember("slug", new XmlRPCParam(XmlRPCParamType.String, c.Slug));
            tempstruct.AddMember("parent_id", new XmlRPCParam(XmlRPCParamType.Integer, parentId));
            tempstruct.AddMember("description", new XmlRPCParam(XmlRPCParamType.String, c.Description));

            return tempstruct;
        }

        public override string CreateCategory(Category c)
        {
            XmlRPC call = new XmlRPC("wp.newCategory");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));
            call.AddParamStruct(SerializeCategoryToStruct(c));

            if (call.Execute(_config.RPCUrl, _config.Timeout))
            {
                // The new id is the text of the reply value's first child, so it comes back as a
                // string whatever XML-RPC type the server used.
                XmlNode response = call.LastResponse.SelectSingleNode("/methodResponse/params/param/value").ChildNodes[0];

                return response.InnerText;
            }
            else
                throw call.LastException;
        }

        /// <summary>
        /// Works in two passes: wp.getPageList yields one struct per page, from which only page_id
        /// is taken, then each page is fetched in full by its own wp.getPage call. A failure in any
        /// call throws, and no partial list is returned.
        /// </summary>
        public override List<Post> GetAllPages()
        {
            List<Post> pages = new List<Post>();
            List<string> pageids = new List<string>();

            XmlRPC call = new XmlRPC("wp.getPageList");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));

            if (call.Execute(_config.RPCUrl, _config.Timeout))
            {
                XmlNodeList responses = call.LastResponse.SelectNodes("/methodResponse/params/param/value/array/data/value/struct");
                
                foreach (XmlNode node in responses)
                {
                    foreach (XmlNode member in node.ChildNodes)
                    {
                        if ((member.Name == "member") && (member.ChildNodes[0].InnerText == "page_id"))
                        {
                            // The member's second child is its value element; InnerText gives the
                            // id text whether the value is tagged int or string, and the break
                            // keeps only the first page_id in a struct.
                            pageids.Add(member.ChildNodes[1].InnerText);
                            break;
                        }
                    }
                }

                foreach (string s in pageids)
                {
                    pages.Add(GetPage(s));
                }

                return pages;
            }
            else
                throw call.LastException;
        }

        public override Post GetPage(string pageId)
        {
            // Arguments are blog id, page id, user, password; the reply struct is read with isPage
            // true and its XML kept in Post.Struct for EditPage.
            XmlRPC call = new XmlRPC("wp.getPage");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, pageId));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));

            if (call.Execute(_config.RPCUrl, _config.Timeout))
            {
                XmlNode response = call.LastResponse.SelectSingleNode("/methodResponse/params/param/value/struct");

                Post P = DeserializePostFromStruct(response, true);
                P.Struct = new XmlRPCStruct();
                P.Struct.Definition.LoadXml(response.OuterXml);

                return P;
            }
            else
                throw call.LastException;
        }

        public override string CreatePage(Post p, bool publish)
        {
            XmlRPC call = new XmlRPC("wp.newPage");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));

            // Same request shape as CreatePost but via wp.newPage; page_status, order and parent
            // id go in only when p.IsPage is set.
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

        public override void EditPage(Post p, bool publish)
        {
            XmlRPC call = new XmlRPC("wp.editPage");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, p.PostId));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));

            // Like EditPost, this needs p.Struct and changes it in place; page_status is set after
            // the merge so it follows publish.
            XmlRPCStruct PostStruct = MergePost(p, p.Struct);
            SetStatus(PostStruct, "page_status", publish);

            call.AddParamStruct(PostStruct);
            call.AddParam(new XmlRPCParam(XmlRPCParamType.Boolean, publish));

            if (!call.Execute(_config.RPCUrl, _config.Timeout))
            {
                throw call.LastException;
            }
        }

        public override void DeletePage(Post p)
        {
            XmlRPC call = new XmlRPC("wp.deletePage");
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.BlogID));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.UserName));
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, _config.Password));
            // Unlike GetPage, the page id comes last here, after the credentials.
            call.AddParam(new XmlRPCParam(XmlRPCParamType.String, p.PostId));

            if (!call.Execute(_config.RPCUrl, _config.Timeout))
                throw call.LastException;
        }

        /// <summary>
        /// Returns an int for numeric text, "42" giving 42, and String.Empty for null or empty; any
        /// other text makes int.Parse throw FormatException.
        /// </summary>
        public override object ParseID(string id)
        {
            if (!String.IsNullOrEmpty(id))
                return int.Parse(id);
            else
                return String.Empty;
        }

        #endregion
    }
}
