/*
 * Builds an XML-RPC struct element in its own XmlDocument, adding one named member per call.
 * AddParamValue turns an XmlRPCParam into a value element whose child tag follows its Type. The
 * array and nested-struct helpers reuse it, or import another struct's tree. Members is the struct
 * root, so a finished struct can be imported whole into another document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace TravellingBlogger.API
{
    public class XmlRPCStruct
    {
        private XmlDocument _definition;

        public XmlDocument Definition
        {
            get { return _definition; }
        }

        // Struct
        public XmlElement Members
        {
            get { return _definition.DocumentElement; }
        }

        /// <summary>
        /// Every instance starts with an empty struct root, which Members and all the Add methods
        /// build on.
        /// </summary>
        public XmlRPCStruct()
	    {
            _definition = new XmlDocument();
            _definition.LoadXml("<struct></struct>");
	    }

        /// <summary>
        /// Wraps one typed value in a value element under param. def.Value must already hold the
        /// type that Type names, because Boolean and DateTime are cast directly and throw
        /// otherwise. Example: Boolean true becomes a boolean element with text 1. A Type outside
        /// these six cases leaves an empty value element.
        /// </summary>
        public XmlElement AddParamValue(XmlElement param, XmlRPCParam def)
        {
            XmlElement value = Utilities.AddNode(_definition, param, "value");
            switch (def.Type)
            {
                case XmlRPCParamType.String:
                    Utilities.AddNode(_definition, value, "string", def.Value.ToString());
                    break;
                case XmlRPCParamType.Boolean:
                    Utilities.AddNode(_definition, value, "boolean", (bool)def.Value ? "1" : "0");
                    break;
                case XmlRPCParamType.DateTime:
                    Utilities.AddNode(_definition, value, "dateTime.iso8601", Utilities.ToISODate((DateTime)def.Value));
                    break;
                case XmlRPCParamType.Double:
                    // The invariant culture keeps '.' as the decimal point, so 1.5 is written as
                    // 1.5 even where the user's culture would write 1,5.
                    Utilities.AddNode(_definition, value, "double", Convert.ToString(def.Value, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case XmlRPCParamType.Integer:
                    Utilities.AddNode(_definition, value, "int", def.Value.ToString());
                    break;
                case XmlRPCParamType.Base64:
                    // Written as def.Value's text unchanged, so the value must already be
                    // Base64-encoded.
                    Utilities.AddNode(_definition, value, "base64", def.Value.ToString());
                    break;
            }
            return value;
        }

        public XmlElement AddMember(string name, XmlRPCParam def)
        {
            XmlElement member = Utilities.AddNode(_definition, Members, "member");
            Utilities.AddNode(_definition, member, "name", name);
            AddParamValue(member, def);
            return member;
        }

        /// <summary>
        /// Each entry becomes its own value element under data; an empty list gives an empty data
        /// element.
        /// </summary>
        public XmlElement AddMemberArray(string name, List<XmlRPCParam> def)
        {
            XmlElement member = Utilities.AddNode(_definition, Members, "member");
            Utilities.AddNode(_definition, member, "name", name);
            XmlElement value = Utilities.AddNode(_definition, member, "value");
            XmlElement array = Utilities.AddNode(_definition, value, "array");
            XmlElement data = Utilities.AddNode(_definition, array, "data");
            foreach (XmlRPCParam p in def)
            {
                AddParamValue(data, p);
            }
            return member;
        }

        public XmlElement AddMemberStruct(string name, XmlRPCStruct s)
        {
            XmlElement member = Utilities.AddNode(_definition, Members, "member");
            Utilities.AddNode(_definition, member, "name", name);
            XmlElement value = Utilities.AddNode(_definition, member, "value");
            // ImportNode deep-copies the other struct into this document, so later changes to s do
            // not reach this member.
            value.AppendChild(_definition.ImportNode(s.Definition.DocumentElement, true));
            return member;
        }

    }
}
