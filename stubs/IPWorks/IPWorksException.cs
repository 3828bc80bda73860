// Stand-in for the IPWorks exceptions (IPWorks is not served by any registry). The components
// throw nsoftware.IPWorks.IPWorksException; the core one, base of FtpException, derives from it so
// that a coded failure shows its text through Message as well.
using System;
using nsoftware.core.j2cs;

namespace nsoftware.IPWorks
{
    public class IPWorksException : Exception
    {
        public IPWorksException(string message) : base(message)
        {
        }
    }
}

namespace nsoftware.core
{
    internal class IPWorksException : nsoftware.IPWorks.IPWorksException
    {
        protected int code;
        protected JString message;

        public IPWorksException(int code, JString message) : base(null)
        {
            this.code = code;
            this.message = message;
        }

        public virtual JString GetMessage()
        {
            return message;
        }

        public override string Message
        {
            get
            {
                JString text = GetMessage();
                return text == null ? "Error " + code + "." : text.ToString();
            }
        }
    }
}
