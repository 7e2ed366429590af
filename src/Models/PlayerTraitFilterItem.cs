using System.Collections.Generic;
using System.ComponentModel;

namespace FM26Studio.Models
{
    /// <summary>
    /// One preferred move: bit BitIndex of byte ByteOffset in the player's 64-bit trait mask
    /// (Player.ReadTraitsMask). Used by the search panel and the player editor.
    /// </summary>
    public class PlayerTraitFilterItem : INotifyPropertyChanged
    {
        public string Name { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;
        public int ByteOffset { get; set; }
        public int BitIndex { get; set; }

        private bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        /// <summary>
        /// The code knows where the mask lives (person+192, Player.ReadTraitsMask) but names no
        /// preferred move's bit in it, so the list stays empty until that map is known.
        /// </summary>
        public static List<PlayerTraitFilterItem> CreateDefaultTraitsList()
        {
            return new List<PlayerTraitFilterItem>();
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
