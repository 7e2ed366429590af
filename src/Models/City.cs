using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models {
    /// <summary>
    /// Unlike the agent models, every setter here compares first and raises nothing when the value
    /// is unchanged.
    /// </summary>
    public class City : INotifyPropertyChanged {
        private ulong _basePointer;
        public ulong BasePointer {
            get => _basePointer;
            set {
                if (_basePointer != value) {
                    _basePointer = value;
                    OnPropertyChanged();
                    // HexAddress is derived from BasePointer and must be raised with it.
                    OnPropertyChanged(nameof(HexAddress));
                }
            }
        }
        /// <summary>
        /// There is no zero check here, so an unset pointer shows "0x0" rather than the "-" used by
        /// the agent models.
        /// </summary>
        public string HexAddress => $"0x{BasePointer:X}";

        private uint _rowId;
        public uint RowId {
            get => _rowId;
            set {
                if (_rowId != value) {
                    _rowId = value;
                    OnPropertyChanged();
                }
            }
        }

        private uint _uniqueId;
        public uint UniqueId {
            get => _uniqueId;
            set {
                if (_uniqueId != value) {
                    _uniqueId = value;
                    OnPropertyChanged();
                }
            }
        }

        private uint _randomId;
        public uint RandomId {
            get => _randomId;
            set {
                if (_randomId != value) {
                    _randomId = value;
                    OnPropertyChanged();
                }
            }
        }

        private string _name = string.Empty;
        public string Name {
            get => _name;
            set {
                if (_name != value) {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }

        private float _altitude;
        public float Altitude {
            get => _altitude;
            set {
                // A change smaller than 0.0001 is ignored entirely. The old value is kept and no
                // event fires.
                if (Math.Abs(_altitude - value) > 0.0001f) {
                    _altitude = value;
                    OnPropertyChanged();
                }
            }
        }

        private float _latitude;
        public float Latitude {
            get => _latitude;
            set {
                // Coordinates use a finer tolerance of 0.000001. Below that, a new value is
                // dropped.
                if (Math.Abs(_latitude - value) > 0.000001f) {
                    _latitude = value;
                    OnPropertyChanged();
                    // CoordinateString reads both Latitude and Longitude, so each setter raises
                    // it. It prints four decimals, such as "51.5074°, -0.1278°".
                    OnPropertyChanged(nameof(CoordinateString));
                }
            }
        }

        private float _longitude;
        public float Longitude {
            get => _longitude;
            set {
                if (Math.Abs(_longitude - value) > 0.000001f) {
                    _longitude = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(CoordinateString));
                }
            }
        }

        private sbyte _inhabitantsRange;
        public sbyte InhabitantsRange {
            get => _inhabitantsRange;
            set {
                if (_inhabitantsRange != value) {
                    _inhabitantsRange = value;
                    OnPropertyChanged();
                    // InhabitantsDescription depends only on this band value.
                    OnPropertyChanged(nameof(InhabitantsDescription));
                }
            }
        }

        private sbyte _attraction;
        public sbyte Attraction {
            get => _attraction;
            set {
                if (_attraction != value) {
                    _attraction = value;
                    OnPropertyChanged();
                }
            }
        }

        // Helper properties for UI binding
        public string CoordinateString => $"{Latitude:F4}°, {Longitude:F4}°";
        
        /// <summary>
        /// Bands 1 to 14 map to fixed ranges. Any value from 15 up to 127 shares the open top band,
        /// and 0 or negative values fall through to "Not Set".
        /// </summary>
        public string InhabitantsDescription {
            get {
                return InhabitantsRange switch {
                    1 => "0 - 1000",
                    2 => "1001 - 2500",
                    3 => "2501 - 5000",
                    4 => "5001 - 10000",
                    5 => "10001 - 25000",
                    6 => "25001 - 50000",
                    7 => "50001 - 100000",
                    8 => "100001 - 250000",
                    9 => "250001 - 500000",
                    10 => "500001 - 1000000",
                    11 => "1000001 - 2500000",
                    12 => "2500001 - 5000000",
                    13 => "5000001 - 10000000",
                    14 => "10000001 - 20000000",
                    >= 15 => "20000001 +",
                    _ => "Not Set"
                };
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// The setters call this with no argument, so the compiler fills in the calling property's
        /// name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
