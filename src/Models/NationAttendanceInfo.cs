using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models
{
    /// <summary>
    /// Represents the average and min/max attendance records (in persons) for a specific nation context.
    /// Stores structural address context for dynamic read-time memory queries.
    /// </summary>
    public class NationAttendanceInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Zero means no address has been resolved yet; AddressHex then shows "-" instead of "0x0".
        /// </summary>
        private IntPtr _basePointer = IntPtr.Zero;

        public IntPtr BasePointer
        {
            get => _basePointer;
            set
            {
                // The equality check keeps bindings from refreshing when a re-read returns the
                // same value.
                if (_basePointer != value)
                {
                    _basePointer = value;
                    OnPropertyChanged(nameof(BasePointer));
                    // AddressHex is computed from BasePointer, so it needs its own notification or
                    // bound views keep showing the old address.
                    OnPropertyChanged(nameof(AddressHex));
                }
            }
        }

        /// <summary>
        /// Formatted memory address hex string.
        /// </summary>
        public string AddressHex => BasePointer == IntPtr.Zero ? "-" : $"0x{BasePointer.ToInt64():X}";

        private int _averageAttendance;
        private int _minimumAttendance;
        private int _maximumAttendance;

        /// <summary>
        /// Typical home match crowd size.
        /// </summary>
        public int AverageAttendance
        {
            get => _averageAttendance;
            set
            {
                if (_averageAttendance != value)
                {
                    _averageAttendance = value;
                    OnPropertyChanged(nameof(AverageAttendance));
                    // AverageFormatted is derived, so it is raised together with the raw value;
                    // the minimum and maximum setters follow the same pattern.
                    OnPropertyChanged(nameof(AverageFormatted));
                }
            }
        }

        /// <summary>
        /// Minimum guaranteed attendance for matches.
        /// </summary>
        public int MinimumAttendance
        {
            get => _minimumAttendance;
            set
            {
                if (_minimumAttendance != value)
                {
                    _minimumAttendance = value;
                    OnPropertyChanged(nameof(MinimumAttendance));
                    OnPropertyChanged(nameof(MinimumFormatted));
                }
            }
        }

        /// <summary>
        /// Stadium maximum capacity limit.
        /// </summary>
        public int MaximumAttendance
        {
            get => _maximumAttendance;
            set
            {
                if (_maximumAttendance != value)
                {
                    _maximumAttendance = value;
                    OnPropertyChanged(nameof(MaximumAttendance));
                    OnPropertyChanged(nameof(MaximumFormatted));
                }
            }
        }

        // --- Formatted Proxy Properties for Clean UI Rendering ---
        public string AverageFormatted => $"{AverageAttendance:N0}";
        /// <summary>
        /// N0 uses the current culture's group separator and no decimals, e.g. 45000 shows as
        /// "45,000" in an English culture.
        /// </summary>
        public string MinimumFormatted => $"{MinimumAttendance:N0}";
        public string MaximumFormatted => $"{MaximumAttendance:N0}";

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Every setter passes the name explicitly through nameof, so CallerMemberName only applies
        /// when the name is omitted.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
