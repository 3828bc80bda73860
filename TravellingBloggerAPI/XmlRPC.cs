/*
 * Builds one XML-RPC methodCall document step by step and posts it. The constructor writes
 * methodName and an empty params element. Each Add call appends one param in call order. Execute
 * sends the request inside a ConnectionManager connect/disconnect pair and keeps the parsed reply
 * in LastResponse. It returns false on a fault response or any exception, with the details in
 * LastException.
 */
using System;
using System.Xml;
using nsoftware.IPWorks;
using System.Collections.Generic;

namespace TravellingBlogger.API
{
	public class XmlRPC
	{
		private XmlDocument _request;
		private XmlElement _params;

		private Exception _lastException = null;
		public Exception LastException
		{
			get { return _lastException; } 
		}

		private XmlDocument _lastResponse = null;
		public XmlDocument LastResponse
		{
			get { return _lastResponse; } 
		}

		public XmlRPC(string methodName)
		{
			_request = new XmlDocument();
			_request.LoadXml("<methodCall></methodCall>");

			Utilities.AddNode(_request, _request.DocumentElement, "methodName", methodName);
			_params = Utilities.AddNode(_request, _request.DocumentElement, "params");
		}

		/// <summary>
		/// Creates a value element under the given parent and returns it. The type element inside
		/// is chosen by def.Type. Value must be the matching CLR type for Boolean and DateTime, or
		/// the cast throws. A type outside the handled cases leaves the value element empty.
		/// </summary>
		public XmlElement AddParamValue(XmlElement param, XmlRPCParam def)
		{
			XmlElement v;

			v = Utilities.AddNode(_request, param, "value"); 
			switch (def.Type)
			{ 
				case XmlRPCParamType.String:
					Utilities.AddNode(_request, v, "string", def.Value.ToString()); 					
					break;

				case XmlRPCParamType.Boolean:
					// XML-RPC booleans are written as "1" or "0".
					Utilities.AddNode(_request, v, "boolean", ((bool)def.Value) ? "1" : "0");
					break;

				case XmlRPCParamType.DateTime:
					// The format has no time-zone part, and the invariant culture keeps ':' as the
					// separator.
					Utilities.AddNode(_request, v, "dateTime.iso8601", ((DateTime) def.Value).ToString("yyyyMMdd'T'HH':'mm':'ss", System.Globalization.CultureInfo.InvariantCulture));
					break;

				case XmlRPCParamType.Double:
					// Written in the invariant culture, so a comma-decimal locale still writes 1.5.
					Utilities.AddNode(_request, v, "double", Convert.ToString(def.Value, System.Globalization.CultureInfo.InvariantCulture)); 
					break;

				case XmlRPCParamType.Integer:
					Utilities.AddNode(_request, v, "int", def.Value.ToString());
					break;

				case XmlRPCParamType.Base64:
					// The value is turned into a string before it is Base64-encoded.
					Utilities.AddNode(_request, v, "base64", Utilities.Base64Encode( def.Value.ToString()));
					break;
			}

			return v;
		}

		public XmlElement AddParam(XmlRPCParam def)
		{
			XmlElement p;

			// <param>
			p = Utilities.AddNode(_request, _params, "param");
			AddParamValue(p, def);
			return p;
		}

		/// <summary>
		/// Every item gets its own value element under data, in list order. An empty list still
		/// writes the nesting.
		/// </summary>
		public XmlElement AddParamArray(List<XmlRPCParam> def)
		{
			XmlElement p;

			// 		<param>
			//			<value>
			//				<array>
			//					<data>
			p = Utilities.AddNode(_request, _params, "param");
			// Each AddNode result is the parent of the next level, which builds
			// param/value/array/data.
			XmlElement data = Utilities.AddNode(_request, Utilities.AddNode(_request, Utilities.AddNode(_request, p, "value"), "array"), "data");
			foreach (XmlRPCParam item in def)
				AddParamValue(data, item);
			return p;
		}

		public XmlElement AddParamStruct(XmlRPCStruct s)
		{
			XmlElement p;
			XmlElement v;

			//		<param>
			//			<value>
			p = Utilities.AddNode(_request, _params, "param");
			v = Utilities.AddNode(_request, p, "value");
			// Nodes from the struct's own document must be imported, deep, before they can be
			// appended to this request.
			v.AppendChild(_request.ImportNode(s.Definition.DocumentElement, true));
			return p;
		}

		/// <summary>
		/// Returns true when the response has no fault members. Otherwise it builds an
		/// XMLRPCException and returns false. Each member's first child is read as its name. A
		/// fault missing faultCode or faultString keeps 999 or "Unknown error". A successful call
		/// leaves any earlier LastException in place.
		/// </summary>
		private bool GetResponseError()
		{
			XmlNodeList n;
			string lasterror = "Unknown error";
			int errorcode = 999;

			n = _lastResponse.SelectNodes("/methodResponse/fault/value/struct/member");
			if ((n != null) && (n.Count > 0))
			{
				foreach (XmlNode item in n)
				{
					switch (item.ChildNodes[0].InnerText)
					{
						case "faultCode":
							// A non-numeric faultCode throws here. Execute catches it and stores
							// it as LastException.
							errorcode = int.Parse(Utilities.GetStringValueFromMember(item));
							break;

						case "faultString":
							lasterror = Utilities.GetStringValueFromMember(item);
							break;
					}

				}

				// if there was an error...
				this._lastException = new XMLRPCException(lasterror, errorcode);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The timeout is handed to the Http component unchanged. Redirects are always followed.
		/// </summary>
		public bool Execute(string url, int timeout)
		{
			using (Http http = new Http(Utilities.IP_LIC))
			{
				try
				{
					ConnectionManager.Instance.Connect(url);

					http.ContentType = "text/xml";
					http.PostData = _request.OuterXml;
					http.Timeout = timeout;
					http.FollowRedirects = HttpFollowRedirects.frAlways;
					http.Config("MaxTransferredData=0");
					http.Post(url);

					_lastResponse = new XmlDocument();
					// A body that is not XML throws here and is caught below, so the method
					// returns false and LastResponse keeps the unloaded document.
					_lastResponse.LoadXml(http.TransferredData);

					return GetResponseError();
				}
				catch (Exception ex)
				{
					this._lastException = ex;
					return false;
				}
				finally
				{
					// Runs after the return value has been computed, on both success and failure.
					ConnectionManager.Instance.RequestDisconnect(); 
				}
			}
		}
	}
}
