/*
 * Declares four interfaces with no access modifier, so they are internal to the assembly. Each one
 * only fixes method signatures, and several of those methods pass ipw61c18o values together with
 * an int id or kind.
 */
namespace nsoftware.core
{
    interface ICodeListener {
        void Notify(int code);
    }
    
    /// <summary>
    /// The overloads differ only in their parameter lists, so any implementer must supply every one
    /// of them.
    /// </summary>
    interface IDataProcessor {
        void Process(int id, nsoftware.core.j2cs.ipw61c18o value);
        void Process(nsoftware.core.j2cs.ipw61c18o first, int kind, nsoftware.core.j2cs.ipw61c18o second);
        void Prepare(int id, nsoftware.core.j2cs.ipw61c18o value);
        void Process(int id);
        void Store(int id, nsoftware.core.j2cs.ipw61c18o value);
        void Process(nsoftware.core.j2cs.ipw61c18o first, nsoftware.core.j2cs.ipw61c18o second);
        void Process(nsoftware.core.j2cs.ipw61c18o value, bool[] flags);
        void Process(nsoftware.core.j2cs.ipw61c18o first, nsoftware.core.j2cs.ipw61c18o second, nsoftware.core.j2cs.ipw61c18o third, nsoftware.core.j2cs.ipw61c18o fourth, nsoftware.core.j2cs.ipw61c18o fifth, bool option);
        void Prepare(int id);
        void Prepare(nsoftware.core.j2cs.ipw61c18o first, int kind, nsoftware.core.j2cs.ipw61c18o second);
        /// <summary>
        /// Pairs a long position with a byte array for the given int id.
        /// </summary>
        void Process(int id, long position, byte[] data);
    }
    
    /// <summary>
    /// Returns a long, so sizes beyond the int range fit.
    /// </summary>
    interface ISizeSource {
        long GetSize();
    }
    
    interface IDataWriter {
        void Write(int id, nsoftware.core.j2cs.ipw61c18o value);
        void Write(nsoftware.core.j2cs.ipw61c18o first, int kind, nsoftware.core.j2cs.ipw61c18o second);
        /// <summary>
        /// Takes raw bytes and a bool named final, unlike the other Write overloads, which take
        /// ipw61c18o values.
        /// </summary>
        void Write(byte[] data, bool final);
        void Begin(int id, nsoftware.core.j2cs.ipw61c18o value);
        void End(int id, nsoftware.core.j2cs.ipw61c18o value);
        void Write();
    }
}
