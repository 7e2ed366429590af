/*
 * A bindable team row. Its setters store a value only when it changes, and then raise
 * PropertyChanged for that property and for any display string built from it. Reputation and
 * BasePointer each have a formatted companion that is computed on every read.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FM26Studio.Models
{
    public class Team : INotifyPropertyChanged
    {
        private int _rowId;
        private int _uniqueId;
        private string _teamType = "First Team";
        private int _reputation;
        private nint _basePointer;

        public int RowId
        {
            get => _rowId;
            // The equality guard keeps repeated assignment of the same value from sending bindings
            // a notification.
            set { if (_rowId != value) { _rowId = value; OnPropertyChanged(nameof(RowId)); } }
        }

        public int UniqueId
        {
            get => _uniqueId;
            set { if (_uniqueId != value) { _uniqueId = value; OnPropertyChanged(nameof(UniqueId)); } }
        }

        public string TeamType
        {
            get => _teamType;
            set { if (_teamType != value) { _teamType = value; OnPropertyChanged(nameof(TeamType)); } }
        }

        public int Reputation
        {
            get => _reputation;
            // Also announces ReputationFormatted, which is computed from Reputation and would
            // otherwise show a stale value.
            set { if (_reputation != value) { _reputation = value; OnPropertyChanged(nameof(Reputation)); OnPropertyChanged(nameof(ReputationFormatted)); } }
        }

        public string ReputationFormatted
        {
            get
            {
                // Zero or negative shows "-". Otherwise the value uses the current culture's
                // grouping, e.g. 12345 gives "12,345".
                if (Reputation <= 0) return "-";
                return $"{Reputation:N0}";
            }
        }

        public nint BasePointer
        {
            get => _basePointer;
            set { if (_basePointer != value) { _basePointer = value; OnPropertyChanged(nameof(BasePointer)); OnPropertyChanged(nameof(BasePointerHex)); } }
        }

        public string BasePointerHex
        {
            get
            {
                if (BasePointer == IntPtr.Zero) return "-";
                // Uppercase hex with no padding, e.g. 6699 gives "0x1A2B". A zero pointer shows
                // "-".
                return $"0x{BasePointer.ToInt64():X}";
            }
        }

        private ObservableCollection<Player> _squad = new ObservableCollection<Player>();
        /// <summary>
        /// Only replacing the whole collection raises Squad here. Adds and removals inside it are
        /// reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<Player> Squad
        {
            get => _squad;
            set { if (_squad != value) { _squad = value; OnPropertyChanged(nameof(Squad)); } }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
