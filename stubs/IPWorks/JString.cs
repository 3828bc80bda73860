// Stand-in for the IPWorks runtime's string type (IPWorks is not served by any registry): it only
// carries a .NET string, for the fragments in nsoftware/.
namespace nsoftware.core.j2cs
{
    public class JString
    {
        private readonly string _text;

        private JString(string text)
        {
            _text = text;
        }

        public static JString FromString(string text)
        {
            return text == null ? null : new JString(text);
        }

        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>
    /// Named by the fragments' interfaces only; nothing here uses it.
    /// </summary>
    public class ipw61c18o
    {
    }
}
