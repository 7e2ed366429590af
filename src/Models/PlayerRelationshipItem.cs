using System;

namespace FM26Studio.Models
{
    /// <summary>
    /// One 16-byte relationship record of a person, decoded by RelationshipManager.ReadRelationships.
    /// Index is the record's position in the block, used to write Value back.
    /// </summary>
    public class PlayerRelationshipItem
    {
        public int Index { get; set; }
        public ulong TargetEntityPointer { get; set; }
        public int TargetId { get; set; }
        public string Type { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Period { get; set; } = string.Empty;
        public string Registration { get; set; } = string.Empty;
        public string CategoryGroup { get; set; } = string.Empty;
        public byte RawCategory { get; set; }
        public byte SubContext { get; set; }
        public ushort RawRelationType { get; set; }
        public byte RelationFlag { get; set; }
        public bool HasValue { get; set; }
        public int Value { get; set; }
        public string Icon { get; set; } = string.Empty;

        /// <summary>
        /// Icon for the type labels RelationshipManager gives; labels carrying a number in
        /// parentheses are matched by their prefix.
        /// </summary>
        public static string GetRelationIcon(string type)
        {
            if (string.IsNullOrEmpty(type)) return "•";
            if (type.StartsWith("Likes Person")) return "🙂";
            if (type.StartsWith("Dislikes Person")) return "😠";
            if (type.StartsWith("Likes Team")) return "💙";
            if (type.StartsWith("Rival")) return "⚔️";
            if (type.StartsWith("Formed at")) return "🌱";
            if (type.StartsWith("Games Played") || type.StartsWith("Played")) return "⚽";
            if (type.StartsWith("Other Nationality") || type.StartsWith("Nation")) return "🏳️";
            if (type.StartsWith("Competition") || type.StartsWith("Club Registration")) return "📋";
            if (type.StartsWith("Training Happiness") || type.StartsWith("Player Metric")) return "📈";
            return "•";
        }
    }
}
