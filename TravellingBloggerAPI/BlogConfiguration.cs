/*
 * Holds one blog's connection settings, stores them as XML attributes in a per-user registry
 * value, and fills the engine, blog id and RPC URL from a home page by Really Simple Discovery.
 * Saving serializes to XML and writes it to a registry value named by the Id GUID. LoadAll reads
 * every value back through Deserialize, and Delete removes the value with the same name. The
 * password is written, encrypted, only when SavePassword is set. Discovery makes two HTTP GETs: a
 * regex finds the EditURI link on the home page, then the RSD document it points to is parsed for
 * a supported api entry.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using System.Xml;
using System.Windows.Forms;
using nsoftware.IPWorks;

namespace TravellingBlogger.API
{
    /// <summary>
    /// Stores configuration information related to a blog.
    /// </summary>
    public class BlogConfiguration
    {
        /// <summary>
        /// Regex used to get RSD link from 
        /// http://archipelago.phrasewise.com/rsd
        /// </summary>
        private const string REGEX_RSD = "<link rel=\"EditURI\" ([A-Za-z0-9\\=\"\\.\\/\\+\\:\\?\n\\&\\(\\) ]*) href=\"([^\"]+)\" ?/?>";
        /// <summary>
        /// Relative to HKEY_CURRENT_USER, so each Windows user has a separate set of blogs; every
        /// value under this key holds one serialized configuration.
        /// </summary>
        private const string REGISTRY_PATH = @"SOFTWARE\TravellingBlog\BLOG";

        /// <summary>
        /// A fresh GUID for each new instance. It becomes the registry value name, so Deserialize
        /// overwrites it to keep a loaded configuration pointing at its existing value.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private string _name;
        private string _userName;
        private string _password;
        private string _remoteHost;
        /// <summary>
        /// Passed to each Http request made by GetRSDUri and AutoDiscover; Serialize stores it as
        /// text and Deserialize reads it back with int.Parse.
        /// </summary>
        private int _timeout = 60;
        private bool _savePassword;
        /// <summary>
        /// Cleared by Serialize, Deserialize and SaveToRegistry, so it stays true only for a
        /// configuration built in memory and not yet written or read.
        /// </summary>
        private bool _isNew = true;       
        /// <summary>
        /// Engine, blog id and RPC URL are assigned together when AutoDiscover succeeds, all taken
        /// from the chosen RSD api entry.
        /// </summary>
        private string _rpcUrl;
        private string _engine;
        private string _blogID;

        /// <summary>
        /// True if never saved before to registry.
        /// </summary>
        public bool IsNew
        {
            get { return _isNew; }
        }

        /// <summary>
        /// GUID ID for the blog. We actually use this ID 
        /// as the name for the registry value.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
            // Changing the id after a save makes later saves write a second registry value and
            // makes Delete target the new name, leaving the old value in place.
            set { _id = value; }
        }

        /// <summary>
        /// Name of the blog.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Username used to authenticate to the blog host.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Password used to authenticate to the blog host.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// The remote host name.
        /// </summary>
        public string RemoteHost
        {
            get { return _remoteHost; }
            set { _remoteHost = value; }
        }

        /// <summary>
        /// Timeout used.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Determines if the password should be saved to the storage mechanism.
        /// </summary>
        public bool SavePassword
        {
            get { return _savePassword; }
            set { _savePassword = value; }
        }

        /// <summary>
        /// The RPC URL used for communicating with the blog.
        /// </summary>
        public string RPCUrl
        { 
            get { return _rpcUrl; }
            set { _rpcUrl = value; }
        }

        /// <summary>
        /// Blog engine in use, ex, "Blogger"
        /// </summary>
        public string Engine
        {
            get { return _engine; }
            set { _engine = value; }
        }

        /// <summary>
        /// Storage the blog type's blog id.
        /// </summary>
        public string BlogID
        {
            get { return _blogID; }
            set { _blogID = value; }
        }

        /// <summary>
        /// Returns one configuration per value under the registry key, or an empty list when the
        /// key does not exist. A value that fails to cast to string or to deserialize is reported
        /// in a warning box and skipped, so the remaining values still load.
        /// </summary>
        public static List<BlogConfiguration> LoadAll()
        {
            RegistryKey key;
            List<BlogConfiguration> configs = new List<BlogConfiguration>();
            key = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true);
            if (key != null)
            {
                string[] names = key.GetValueNames();
                foreach (string name in names)
                {
                    try
                    {
                        string d = (string) key.GetValue(name);
                        BlogConfiguration c = new BlogConfiguration();
                        c.Deserialize(d);
                        configs.Add(c);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Could not load a configuration from the registry: " + 
                            Utilities.FormatMessage(ex), "Error", MessageBoxButtons.OK, 
                            MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    }
                }
                key.Close();
            }
            return configs;
        }

        /// <summary>
        /// Removes the registry value named by this Id. Nothing happens when the key itself is
        /// missing, but RegistryKey.DeleteValue throws when the key exists without that value.
        /// </summary>
        public void Delete()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true))
            {
                if (key != null)
                {
                    key.DeleteValue(_id.ToString());
                }
            }
        }

        /// <summary>
        /// Creating the attribute through doc ties it to the document that owns node, which Append
        /// requires.
        /// </summary>
        private void AddAttribute(XmlDocument doc, XmlNode node, 
            string name, string value)
        {
            XmlAttribute attr = doc.CreateAttribute(name);
            attr.Value = value;
            node.Attributes.Append(attr);
        }

        /// <summary>
        /// Writes every field as an attribute on a single blog element: id, name, username,
        /// password, remotehost, timeout, savepassword, rpcurl, engine and blogid. This is exactly
        /// the set Deserialize reads back. It also clears IsNew, even when the caller only wants
        /// the text.
        /// </summary>
        public string Serialize()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<blog></blog>");
            AddAttribute(doc, doc.DocumentElement, "id", Id.ToString());            
            AddAttribute(doc, doc.DocumentElement, "name", _name);
            AddAttribute(doc, doc.DocumentElement, "username", _userName);
            // Without SavePassword the stored password is empty, so a reloaded configuration has
            // an empty Password. A saved password is stored encrypted for the current user.
            AddAttribute(doc, doc.DocumentElement, "password", 
                _savePassword ? Utilities.ProtectPassword(_password) : string.Empty);
            AddAttribute(doc, doc.DocumentElement, "remotehost", _remoteHost);
            AddAttribute(doc, doc.DocumentElement, "timeout", _timeout.ToString());
            // Lowercased so the text is "true" or "false", which matches the exact "true"
            // comparison in Deserialize.
            AddAttribute(doc, doc.DocumentElement, "savepassword", 
                _savePassword.ToString().ToLower());
            AddAttribute(doc, doc.DocumentElement, "rpcurl", _rpcUrl);
            AddAttribute(doc, doc.DocumentElement, "engine", _engine);
            AddAttribute(doc, doc.DocumentElement, "blogid", _blogID);        
            _isNew = false;
            return doc.OuterXml;
        }

        /// <summary>
        /// Every attribute Serialize writes must be present. A missing one makes the Attributes
        /// lookup null and the Value access throw, a malformed id fails the Guid constructor, and
        /// non-numeric timeout text fails int.Parse. LoadAll catches these for each value.
        /// </summary>
        public void Deserialize(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            _id = new Guid(doc.DocumentElement.Attributes["id"].Value);
            _name = doc.DocumentElement.Attributes["name"].Value;
            _userName = doc.DocumentElement.Attributes["username"].Value;
            // UnprotectPassword returns text that does not decrypt for this user unchanged, so a
            // password stored without encryption still loads.
            _password = Utilities.UnprotectPassword(doc.DocumentElement.Attributes["password"].Value);
            _remoteHost = doc.DocumentElement.Attributes["remotehost"].Value;
            _timeout = int.Parse(doc.DocumentElement.Attributes["timeout"].Value);
            // Only the exact lowercase "true" gives true; any other text, including "True", gives
            // false.
            _savePassword = doc.DocumentElement.Attributes["savepassword"].Value == "true";
            _rpcUrl = doc.DocumentElement.Attributes["rpcurl"].Value;
            _engine = doc.DocumentElement.Attributes["engine"].Value;
            _blogID = doc.DocumentElement.Attributes["blogid"].Value;
            _isNew = false;
        }

        /// <summary>
        /// Creates the key on first use, then writes Serialize's XML under the Id. Saving the same
        /// configuration again overwrites its one value rather than adding another.
        /// </summary>
        public void SaveToRegistry()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(REGISTRY_PATH, true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(REGISTRY_PATH);
            }
            // Disposes whichever key was obtained, whether it was opened or created.
            using (key)
            {
                key.SetValue(_id.ToString(), Serialize());
            }
            _isNew = false;
        }

        private void ShowError(string message)
        {
            MessageBox.Show(message, "Error", MessageBoxButtons.OK,
                MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Retrieves the RSD Url. An error is shown if the RSD link could not be found.
        /// </summary>
        /// <param name="homeUrl">Home page</param>
        /// <returns>URL</returns>
        private Uri GetRSDUri(string homeUrl)
        {
            using (Http httpReq = new Http(Utilities.IP_LIC))
            {
                try
                {
                    Uri rsdUrl = null;
                    // Redirects are followed, so the final page after any redirect is the one
                    // scanned by the regex.
                    httpReq.Timeout = _timeout;
                    // let it handle redirects. we need to watch for https
                    // which was previously unnecessary
                    httpReq.FollowRedirects = HttpFollowRedirects.frAlways; 
                    httpReq.Get(homeUrl);
                    // Matches a link tag with rel EditURI written right after link and href as the
                    // last attribute, optionally followed by a space and a slash. Group 1 holds
                    // whatever attributes lie between. IgnoreCase also accepts other letter cases.
                    Match match = Regex.Match(httpReq.TransferredData,
                        REGEX_RSD,
                        RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        // last one is url anchor value
                        rsdUrl = new Uri(match.Groups[match.Groups.Count - 1].Value);                        
                    }
                    else
                    {
                        ShowError("Sorry. No RSD link found on the blog home page.");  
                    }
                    return rsdUrl;                   
                }
                catch 
                {
                    // Any failure, from the request or from building the Uri, is shown here, and
                    // the method then falls through to return null.
                    ShowError("Sorry. Really Simple Discovery (RSD) failed on the home page.");
                }
            }
            return null;
        }

        /// <summary>
        /// Configures from a blogger home url
        /// </summary>
        /// <param name="homeUrl">Home url</param>
        /// <returns></returns>
        public bool AutoDiscover(string homeUrl)
        {
            // see http://archipelago.phrasewise.com/rsd
            if (Uri.IsWellFormedUriString(homeUrl, UriKind.Absolute))
            {
                // A null result means GetRSDUri has already shown why, so AutoDiscover returns
                // false without a second message.
                Uri rsdUrl = GetRSDUri(homeUrl);
                if (rsdUrl != null)
                {
                    using (Http httpReq = new Http(Utilities.IP_LIC))
                    {
                        try
                        {
                            // Connect sits inside the try whose finally calls RequestDisconnect,
                            // so every path from here pairs the two calls, including the early
                            // returns. If Connect itself throws, RequestDisconnect still runs and
                            // the exception leaves AutoDiscover uncaught.
                            ConnectionManager.Instance.Connect();                    
                            try
                            {
                                httpReq.Timeout = _timeout;
                                // let it handle redirects. we need to watch for https
                                // which was previously unnecessary
                                httpReq.FollowRedirects = HttpFollowRedirects.frAlways;
                                httpReq.Get(rsdUrl.ToString());
                            }
                            catch (Exception ex)
                            {
                                ShowError("Sorry. Could not query XML RPC service " + 
                                    rsdUrl.ToString() + ": " + Utilities.FormatMessage(ex));
                                return false;
                            }

                            try
                            {                              
                                XmlDocument doc = new XmlDocument();
                                // A null resolver keeps LoadXml from fetching any external DTD or
                                // entity the response refers to.
                                doc.XmlResolver = null;
                                // stupid MS xmlns=""
                                doc.LoadXml(httpReq.TransferredData.Replace("xmlns=\"\"", string.Empty));
                                
                                // namespace manager is required because of the xmlns
                                // when using xpaths
                                XmlNamespaceManager mgr = new XmlNamespaceManager(doc.NameTable);                                
                                // Empty xmlns declarations are stripped first because they would
                                // take child elements out of the RSD default namespace, and this
                                // prefix would then no longer match the api elements.
                                mgr.AddNamespace("rsd", "http://archipelago.phrasewise.com/rsd");

                                XmlNodeList l = doc.SelectNodes("//rsd:api", mgr);
                                if (l == null || l.Count == 0) // nada?
                                {
                                    // An empty result and this exception both end in the
                                    // parse-error message from the catch below.
                                    throw new Exception("no apis were found");
                                }

                                // preferred choice to work with

                                string blog_api = null;
                                string blog_id = null;
                                string blog_link = null;

                                List<string> supportedApis = new List<string>();
                                // Only api names listed in BlogManager.SUPPORTED_ENGINES are
                                // considered; the loop only tests membership, so the order of the
                                // list does not matter.
                                supportedApis.InsertRange(0, BlogManager.SUPPORTED_ENGINES);

                                // The first supported api is taken, and a later supported one
                                // replaces it only when its preferred attribute is "true".
                                // Example: api A with preferred false, then api B with preferred
                                // true, both supported: A is set first, then B replaces it. With
                                // several preferred apis, the last one wins.
                                foreach (XmlNode apiNode in l)
                                {
                                    if (supportedApis.Contains(apiNode.Attributes["name"].Value))
                                    {
                                        // preferred is read only after an api has already been
                                        // chosen. If that attribute is absent, the lookup is null
                                        // and the exception goes to the parse-error catch; blogID
                                        // and apiLink must likewise exist on every api that is
                                        // taken.
                                        if (blog_api == null || apiNode.Attributes["preferred"].Value == "true")
                                        {
                                            blog_api = apiNode.Attributes["name"].Value;
                                            blog_id = apiNode.Attributes["blogID"].Value;
                                            blog_link = apiNode.Attributes["apiLink"].Value;
                                        }
                                    }
                                }

                                if (blog_api != null)
                                {
                                    // The three fields change only here, together, so each failing
                                    // path leaves the earlier values in place.
                                    _engine = blog_api;
                                    _blogID = blog_id;
                                    _rpcUrl = blog_link;
                                    return true;
                                }
                                else
                                {
                                    ShowError("Sorry. No supported apis were found.");
                                    return false;
                                }
                            }
                            catch (Exception ex)
                            {
                                ShowError("Sorry. Could not parse response from service: " + 
                                    Utilities.FormatMessage(ex));
                                return false;
                            }
                        }
                        finally
                        {
                            ConnectionManager.Instance.RequestDisconnect();
                        }
                    }
                }
            }
            else
            {
                // Relative or malformed URLs end here, and no request is made.
                ShowError("Home page URL is not a valid URI. Discovery cannot be attempted.");
            }
            return false;
        }
    }
}
