/*
 * Defines an FTP-specific exception that fills in its message text from its numeric code the first
 * time GetMessage is called, and passes codes outside 141 to 148 to the base exception.
 */
using nsoftware.core;
using nsoftware.core.j2cs;

namespace nsoftware.core {
internal class FtpException : IPWorksException {
    internal FtpException(int code, JString message) : base(code, message) {
    }

    /// <summary>
    /// Passes a null message, so GetMessage later derives the text from the code alone.
    /// </summary>
    internal FtpException(int code) : base(code, (JString)(null)) {
    }

    public override JString GetMessage() {
        // A message given to the other constructor is returned unchanged. A derived message is
        // stored in the field, so later calls skip the switch once it is set.
        if (message == null) {
            switch (code) {
            // Codes 141 to 148 each map to fixed text. For example, code 146 yields "No remote
            // file."
            case 141: {
                message = JString.FromString("FTP protocol error.");
            }                      break;
            case 142: {
                message = JString.FromString("Communication error.");
            }                      break;
            case 143: {
                message = JString.FromString("Busy performing current action.");
            }                      break;
            case 144: {
                message = JString.FromString("Local file exists and overwrite is set to false.");
            }                      break;
            case 145: {
                message = JString.FromString("Can\'t open LocalFile for reading.");
            }                      break;
            case 146: {
                message = JString.FromString("No remote file.");
            }                      break;
            case 147: {
                message = JString.FromString("Data interface error.");
            }                      break;
            case 148: {
                message = JString.FromString("Transfer aborted.");
            }                      break;
            default:
                base.GetMessage();
                break;

            }
        }
        return message;
    }
}

}
