/*
 * A bindable league table row. It holds match counts, goals, points and two memory addresses.
 * Unlike Team, every setter raises PropertyChanged on each assignment, even when the value is the
 * same. GoalDifference and AddressHex are computed on every read, and the setters they depend on
 * re-announce them.
 */
using System;
using System.ComponentModel;

namespace FM26Studio.Models
{
    public class TeamRecord : INotifyPropertyChanged
    {
        private int _position;
        private uint _clubId;
        private string _teamName = string.Empty;
        /// <summary>
        /// Match counts are bytes (0–255); goals and points are 16-bit signed values.
        /// </summary>
        private byte _played;
        private byte _won;
        private byte _drawn;
        private byte _lost;
        private short _goalsFor;
        private short _goalsAgainst;
        private short _points;
        private nint _recordAddress;
        private nint _teamPointer;

        public int Position
        {
            get => _position;
            // There is no equality check, so setting the same position still notifies bindings.
            set { _position = value; OnPropertyChanged(nameof(Position)); }
        }

        public uint ClubId
        {
            get => _clubId;
            set { _clubId = value; OnPropertyChanged(nameof(ClubId)); }
        }

        public string TeamName
        {
            get => _teamName;
            set { _teamName = value; OnPropertyChanged(nameof(TeamName)); }
        }

        public byte Played
        {
            get => _played;
            set { _played = value; OnPropertyChanged(nameof(Played)); OnPropertyChanged(nameof(GoalDifference)); }
        }

        public byte Won
        {
            get => _won;
            set { _won = value; OnPropertyChanged(nameof(Won)); }
        }

        public byte Drawn
        { 
            get => _drawn;
            set { _drawn = value; OnPropertyChanged(nameof(Drawn)); }
        }

        public byte Lost
        {
            get => _lost;
            set { _lost = value; OnPropertyChanged(nameof(Lost)); }
        }

        public short GoalsFor
        {
            get => _goalsFor;
            // GoalsFor and GoalsAgainst both re-announce GoalDifference because it is never
            // stored.
            set { _goalsFor = value; OnPropertyChanged(nameof(GoalsFor)); OnPropertyChanged(nameof(GoalDifference)); }
        }

        public short GoalsAgainst
        {
            get => _goalsAgainst;
            set { _goalsAgainst = value; OnPropertyChanged(nameof(GoalsAgainst)); OnPropertyChanged(nameof(GoalDifference)); }
        }

        /// <summary>
        /// The subtraction is done in int, e.g. 45 for and 30 against give 15. A negative result is
        /// possible.
        /// </summary>
        public int GoalDifference => GoalsFor - GoalsAgainst;

        public short Points
        {
            get => _points;
            set { _points = value; OnPropertyChanged(nameof(Points)); }
        }

        public nint RecordAddress
        {
            get => _recordAddress;
            // Also announces AddressHex, which formats this address.
            set { _recordAddress = value; OnPropertyChanged(nameof(RecordAddress)); OnPropertyChanged(nameof(AddressHex)); }
        }

        public nint TeamPointer
        {
            get => _teamPointer;
            // TeamPointer has no formatted companion, so only its own name is raised.
            set { _teamPointer = value; OnPropertyChanged(nameof(TeamPointer)); }
        }

        public string AddressHex
        {
            get
            {
                // A zero address shows "-". Otherwise the value is uppercase hex with no padding.
                if (RecordAddress == IntPtr.Zero) return "-";
                return $"0x{RecordAddress.ToInt64():X}";
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
