/*
 * Holds the file, url and type strings that MetaWeblog.DeserializeNMIFromStruct reads from an
 * upload reply; a member missing from the reply leaves its property null.
 */
using System;

namespace TravellingBlogger.API
{
    public class NewMediaInfo
    {
        private string _file;
        private string _url;
        private string _type;

        public NewMediaInfo()
        {
        }

        public string File
        {
            get { return _file; }
            set { _file = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
