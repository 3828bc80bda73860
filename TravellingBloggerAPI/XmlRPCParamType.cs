/*
 * Lists the XML-RPC value types that XmlRPCStruct.AddParamValue writes, numbered 0 to 5.
 */
using System;

namespace TravellingBlogger.API
{
    public enum XmlRPCParamType
    {
        Integer = 0, Boolean = 1, Double = 2, 
        DateTime = 3, Base64 = 4, String = 5
    }
}
