/*
 * Holds one rival nation's name, a rivalry intensity kept within 0 to 100 and a process-memory
 * address, and raises PropertyChanged so bound views refresh. Each setter compares before
 * assigning, so setting an unchanged value raises nothing.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models
{
    /// <summary>
    /// Represents a single rival nation with its rivalry intensity.
    /// </summary>
    public class NationRivalItem : INotifyPropertyChanged
    {
        private string _nationName = string.Empty;
        public string NationName
        {
            get => _nationName;
            set
            {
                if (_nationName != value)
                {
                    _nationName = value;
                    OnPropertyChanged(nameof(NationName));
                }
            }
        }

        private int _intensity;
        public int Intensity
        {
            get => _intensity;
            set
            {
                // Clamping happens before the comparison, so setting 150 stores 100, and a later
                // set of 120 also clamps to 100 and raises no event.
                int clamped = Math.Clamp(value, 0, 100);
                if (_intensity != clamped)
                {
                    _intensity = clamped;
                    OnPropertyChanged(nameof(Intensity));
                    // IntensityDisplay has no setter of its own, so this line is what refreshes
                    // it.
                    OnPropertyChanged(nameof(IntensityDisplay));
                }
            }
        }

        /// <summary>
        /// Formatted display of intensity (e.g. "49/100").
        /// </summary>
        public string IntensityDisplay => $"{Intensity}/100";

        private IntPtr _address = IntPtr.Zero;
        /// <summary>
        /// Base address for the rival node in process memory.
        /// </summary>
        public IntPtr Address
        {
            get => _address;
            set
            {
                if (_address != value)
                {
                    _address = value;
                    OnPropertyChanged(nameof(Address));
                    // AddressHex depends on Address and is raised here; a zero address shows as
                    // "-".
                    OnPropertyChanged(nameof(AddressHex));
                }
            }
        }

        /// <summary>
        /// Formatted hex string for the memory address (e.g. "0x15230A32670").
        /// </summary>
        public string AddressHex => Address == IntPtr.Zero ? "-" : $"0x{Address.ToInt64():X}";

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
