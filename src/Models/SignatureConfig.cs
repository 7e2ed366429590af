using System.Collections.Generic;

namespace FM26Studio.Models
{
    /// <summary>
    /// signatures.json: the byte patterns the Test AOB button scans for.
    /// </summary>
    public class SignatureConfig
    {
        public List<SignatureEntry> Signatures { get; set; } = new();
    }

    /// <summary>
    /// Offset is where the 4-byte displacement sits from the match; InstructionLength is what it
    /// is measured from.
    /// </summary>
    public class SignatureEntry
    {
        public string Name { get; set; } = string.Empty;
        public string Pattern { get; set; } = string.Empty;
        public int Offset { get; set; }
        public int InstructionLength { get; set; }
    }
}
