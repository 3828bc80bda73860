/*
 * Type tag paired with a value, both set only in the constructor. XmlRPC.AddParamValue reads it to
 * choose the element and formatting.
 */
using System;

namespace TravellingBlogger.API
{
	public class XmlRPCParam
	{
		private XmlRPCParamType _type;
		public XmlRPCParamType Type
		{
			get { return _type; } 
		}

		private object _value;
		public object Value
		{
			get { return _value; }
		}

		public XmlRPCParam(XmlRPCParamType type, object value)
		{
			_type = type;
			_value = value; 
		}
	}
}
