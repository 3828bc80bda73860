using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Microsoft.Win32;

namespace TravellingBlogger.API
{
    public class Utilities
    {
        public static string APPLICATION_CAPTION = "TBlogger";

        // license key for IPWorks
        public static string IP_LIC = "IPWORKS_LICENSE_KEY_PLACEHOLDER";        
    
        /// <summary>
        /// Base64 encodes a string
        /// </summary>
        /// <param name="data">String to b64 encode</param>
        /// <returns>B64 string.</returns>
        public static string Base64Encode(string data)
        {
            // Encodes the UTF-8 bytes of data, so "é" becomes C3 A9 and then "w6k=". Any failure,
            // including null data, is rethrown as a plain Exception carrying only the message
            // text.
            try
            {
                byte[] encData_byte = new byte[data.Length];
                encData_byte = System.Text.Encoding.UTF8.GetBytes(data);
                return Convert.ToBase64String(encData_byte);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in base64Encode" + ex.Message);
            }
        }

        /// <summary>
        /// Encrypts a password for the current user only (DPAPI), as Base64 text for the settings.
        /// </summary>
        public static string ProtectPassword(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                return string.Empty;
            }
            return Convert.ToBase64String(System.Security.Cryptography.ProtectedData.Protect(
                Encoding.UTF8.GetBytes(password), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Reverses ProtectPassword. A value that does not decrypt, as a password saved before
        /// passwords were encrypted, is returned as it is.
        /// </summary>
        public static string UnprotectPassword(string stored)
        {
            try
            {
                return Encoding.UTF8.GetString(System.Security.Cryptography.ProtectedData.Unprotect(
                    Convert.FromBase64String(stored), null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return stored;
            }
        }

        public static string Base64Decode(string data)
        {
            try
            {
                // Invalid Base64 throws FormatException, rethrown below. Bytes that are not valid
                // UTF-8 decode to U+FFFD rather than failing.
                System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
                System.Text.Decoder utf8Decode = encoder.GetDecoder();
                
                byte[] todecode_byte = Convert.FromBase64String(data);
                int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                char[] decoded_char = new char[charCount];
                utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
                return new String(decoded_char);
            }
            catch (Exception ex)
            {
                throw new Exception("Error in base64Decode" + ex.Message);
            }
        }

        public static XmlElement AddNode(XmlDocument doc, XmlNode parent, string name)
        {
            XmlElement result = doc.CreateElement(name);
            parent.AppendChild(result);
            return result;
        }

        public static XmlElement AddNode(XmlDocument doc, XmlNode parent,
            string name, string value)
        {
            XmlElement node = AddNode(doc, parent, name);
            node.InnerText = value;
            return node;
        }

        /// <summary>
        /// Retrieves the string value from the specified member XML node.
        /// </summary>
        /// <param name="m">A node of the response of the type methodResponse/params/param/value/member.</param>
        /// <returns>string value</returns>
        public static string GetStringValueFromMember(XmlNode m)
        {
            // string can or cannot have child string for some reason            
            if (m.ChildNodes[1].HasChildNodes)
            {
                // Expects ChildNodes[0] to be name and ChildNodes[1] to be value. Both
                // <value><string>x</string></value> and <value>x</value> give x, and an empty
                // <value/> gives "".
                return m.ChildNodes[1].ChildNodes[0].InnerText;
            }
            else
                return m.ChildNodes[1].InnerText;
        }

        /// <summary>
        /// Sets a string member to the specified string.
        /// </summary>
        /// <param name="m"> member XML node of the type methodResponse/params/param/value/member.</param>
        /// <param name="s">The string value</param>
        public static void SetMemberStringValue(XmlNode m, string s)
        {   
            // string can or cannot have child string for some reason            
            if (m.ChildNodes[1].HasChildNodes)
            {
                // Same layout as GetStringValueFromMember. A typed <string> child is kept and only
                // its text is replaced.
                m.ChildNodes[1].ChildNodes[0].InnerText = s;
            }
            else
                m.ChildNodes[1].InnerText = s;
        }

        public static List<string> GetStringArrayFromMember(XmlNode m)
        {
            List<string> cats = new List<string>();
            // Only string entries are read. Other types are skipped, and an array with none gives
            // an empty list.
            XmlNodeList values = m.SelectNodes("value/array/data/value/string");
            foreach (XmlNode v in values)
            {
                cats.Add(v.InnerText);
            }
            return cats;
        }

        public static DateTime ParseISODate(string date)
        {
            // Accepts "yyyyMMddTHH:mm:ss" with an optional trailing Z, which is dropped rather
            // than converted, so the result has Kind Unspecified. The invariant culture keeps ':'
            // the time separator whatever the user's culture.
            return DateTime.ParseExact(date.TrimEnd('Z'), "yyyyMMddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string ToISODate(DateTime date)
        {
            // In a custom format ':' is the culture's time separator, so the invariant culture is
            // used, as in ParseISODate.
            return date.ToString("yyyyMMddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// ext needs its leading dot, as in ".jpg", since it is matched against each content type's
        /// Extension value, and only ext is lower-cased. Returns the matching content type subkey
        /// name, or "" when none matches.
        /// </summary>
        public static string GetMimeType(string ext)
        {
            string e = ext.ToLower();
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"MIME\Database\Content Type"))
            {
                foreach (string subKey in key.GetSubKeyNames())
                {
                    using (RegistryKey sub = key.OpenSubKey(subKey))
                    {
                        if (e.Equals(sub.GetValue("Extension")))
                        {
                            return subKey;
                        }
                    }
                }
            }
            return string.Empty;
        }

        public static string ReadFileBase64(string path)
        {
            string blob = string.Empty;
            using (System.IO.FileStream s = System.IO.File.Open(path, System.IO.FileMode.Open,
                System.IO.FileAccess.Read))
            {
                if (s != null)
                {
                    byte[] b = new byte[s.Length];
                    int bytes = s.Read(b, 0, (int)s.Length);
                    // An empty file leaves the result as "".
                    if (bytes > 0)
                    {
                        blob = Convert.ToBase64String(b);
                    }
                }
            }
            return blob;
        }

        /// <summary>
        /// Only the three recognised exception types pass their message through, and
        /// XMLRPCException also appends the fault code, e.g. "Bad login (4)". Everything else
        /// becomes "Unknown error".
        /// </summary>
        public static string FormatMessage(Exception ex)
        {
            if (ex is XMLRPCException)
            {
                XMLRPCException x = ex as XMLRPCException;
                return x.Message + " (" + x.FaultCode + ")";
            }
            else if (ex is nsoftware.IPWorks.IPWorksException)
            {
                return ex.Message;
            }
            else if (ex is TBException)
            {
                return ex.Message;
            }
            else // Something else
            {
                return "Unknown error";
            }            
        }



    }
}
