/*
 * An Exception subclass adding nothing beyond a parameterless constructor.
 */
using System;

namespace TravellingBlogger.API
{
    public class TBException : Exception
    {
        public TBException()
        {
        }
    }
}
