using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models
{
    /// <summary>
    /// Represents a decoded legacy squad clause item with inline ComboBox binding support.
    /// </summary>
    public class PlayerClauseItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Unlike the other models, these setters notify on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        private string _playerName = string.Empty;
        private string _clauseType = string.Empty;
        private string _details = string.Empty;
        private string _clubName = string.Empty;
        private uint _playerUid;
        /// <summary>
        /// Zero until a clause address is assigned. There is no hex display companion, so views
        /// format it themselves.
        /// </summary>
        private IntPtr _clauseAddress = IntPtr.Zero;

        /// <summary>
        /// Gets or sets the decoded player display name.
        /// </summary>
        public string PlayerName
        {
            get => _playerName;
            set { _playerName = value; OnPropertyChanged(nameof(PlayerName)); }
        }

        /// <summary>
        /// Gets or sets the decoded clause type label (e.g. "Loan clause", "Sell on clause").
        /// </summary>
        public string ClauseType
        {
            get => _clauseType;
            set { _clauseType = value; OnPropertyChanged(nameof(ClauseType)); }
        }

        /// <summary>
        /// Gets or sets the clause details text (trigger conditions, mandates, etc.).
        /// </summary>
        public string Details
        {
            get => _details;
            set { _details = value; OnPropertyChanged(nameof(Details)); }
        }

        /// <summary>
        /// Gets or sets the decoded club display name.
        /// </summary>
        public string ClubName
        {
            get => _clubName;
            set { _clubName = value; OnPropertyChanged(nameof(ClubName)); }
        }

        /// <summary>
        /// Gets or sets the raw player unique ID.
        /// </summary>
        public uint PlayerUid
        {
            get => _playerUid;
            set { _playerUid = value; OnPropertyChanged(nameof(PlayerUid)); }
        }

        /// <summary>
        /// Gets or sets the memory address pointer of this legacy clause item.
        /// </summary>
        public IntPtr ClauseAddress
        {
            get => _clauseAddress;
            set { _clauseAddress = value; OnPropertyChanged(nameof(ClauseAddress)); }
        }

        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// There is no CallerMemberName here, so every caller must pass the property name; all
        /// setters use nameof.
        /// </summary>
        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
