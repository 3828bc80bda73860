/*
 * Exception that carries an XML-RPC fault code alongside its message. XmlRPC stores one in
 * LastException.
 */
using System;

namespace TravellingBlogger.API
{
	public class XMLRPCException : Exception
	{
		private int _faultCode;
		public int FaultCode { get { return _faultCode; } }

		public XMLRPCException(string message, int faultCode)
			: base(message)
		{
			_faultCode = faultCode; 
		}
	}

}
