/*
 * Describes one of twenty tiered transfer entries, each pairing a 32-bit unsigned value with a
 * reputation bracket, an offset within a tier block and an absolute address. CreateDefaultTiers
 * builds the full set of twenty with zeroed values. Every setter raises PropertyChanged only when
 * the stored value changes. Setters that feed a computed string (Offset, Value, Address) also
 * raise that string's name, so bound display columns stay current. The factory never sets Address,
 * so AddressHex shows "-" until a caller fills it in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models
{
    /// <summary>
    /// Represents a single tiered transfer tax record in national team memory.
    /// Maps an offset relative to the tier block and decodes target reputation thresholds.
    /// </summary>
    public class NationTransferValueItem : INotifyPropertyChanged
    {
        private int _index;
        /// <summary>
        /// Zero-based offset index in memory (0 to 19).
        /// </summary>
        public int Index
        {
            get => _index;
            set
            {
                if (_index != value)
                {
                    _index = value;
                    OnPropertyChanged(nameof(Index));
                }
            }
        }

        /// <summary>
        /// In the default tiers this is Index * 4, the size of one uint Value, so entries sit back
        /// to back.
        /// </summary>
        private int _offset;
        /// <summary>
        /// Memory offset relative to the start of the tier block.
        /// </summary>
        public int Offset
        {
            get => _offset;
            set
            {
                if (_offset != value)
                {
                    _offset = value;
                    OnPropertyChanged(nameof(Offset));
                    // OffsetHex is derived and must be raised here. With the X2 format, tier 19 at
                    // offset 76 shows as "+0x4C".
                    OnPropertyChanged(nameof(OffsetHex));
                }
            }
        }

        /// <summary>
        /// Offset hexadecimal address display (e.g. "+0x50").
        /// </summary>
        public string OffsetHex => $"+0x{Offset:X2}";

        /// <summary>
        /// This is display text set separately from MinReputation and MaxReputation. A caller
        /// changing a bracket must update all three to keep them matching.
        /// </summary>
        private string _reputationRange = string.Empty;
        /// <summary>
        /// Decoded reputation bracket formatted range (e.g. "50 - 549", "9,550 - 10,000").
        /// </summary>
        public string ReputationRange
        {
            get => _reputationRange;
            set
            {
                if (_reputationRange != value)
                {
                    _reputationRange = value;
                    OnPropertyChanged(nameof(ReputationRange));
                }
            }
        }

        private int _minReputation;
        public int MinReputation
        {
            get => _minReputation;
            set
            {
                if (_minReputation != value)
                {
                    _minReputation = value;
                    OnPropertyChanged(nameof(MinReputation));
                }
            }
        }

        private int _maxReputation;
        public int MaxReputation
        {
            get => _maxReputation;
            set
            {
                if (_maxReputation != value)
                {
                    _maxReputation = value;
                    OnPropertyChanged(nameof(MaxReputation));
                }
            }
        }

        private uint _value;
        /// <summary>
        /// The 32-bit Transfer Tax value.
        /// </summary>
        public uint Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                    // FormattedValue uses N0 grouping in the current culture, so 30000 shows as
                    // "30,000" under an English culture.
                    OnPropertyChanged(nameof(FormattedValue));
                }
            }
        }

        /// <summary>
        /// Formatted tax amount proxy string (e.g. "30,000").
        /// </summary>
        public string FormattedValue => $"{Value:N0}";

        private IntPtr _address = IntPtr.Zero;
        /// <summary>
        /// Exact physical memory address pointer of this value.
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
                    OnPropertyChanged(nameof(AddressHex));
                }
            }
        }

        /// <summary>
        /// A nonzero address is written in uppercase hex with no padding.
        /// </summary>
        public string AddressHex => Address == IntPtr.Zero ? "-" : $"0x{Address.ToInt64():X}";

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Static factory to create standard tiered ranges for a fresh national team node.
        /// </summary>
        public static List<NationTransferValueItem> CreateDefaultTiers()
        {
            // These are twenty contiguous brackets, each starting 500 above the previous one from
            // 50 and ending one below the next start. The last bracket runs to 10,000 and is 451
            // wide. The range strings are written out here rather than built from Min and Max.
            var definitions = new (int Min, int Max, string Range)[]
            {
                (50, 549, "50 - 549"),
                (550, 1049, "550 - 1,049"),
                (1050, 1549, "1,050 - 1,549"),
                (1550, 2049, "1,550 - 2,049"),
                (2050, 2549, "2,050 - 2,549"),
                (2550, 3049, "2,550 - 3,049"),
                (3050, 3549, "3,050 - 3,549"),
                (3550, 4049, "3,550 - 4,049"),
                (4050, 4549, "4,050 - 4,549"),
                (4550, 5049, "4,550 - 5,049"),
                (5050, 5549, "5,050 - 5,549"),
                (5550, 6049, "5,550 - 6,049"),
                (6050, 6549, "6,050 - 6,549"),
                (6550, 7049, "6,550 - 7,049"),
                (7050, 7549, "7,050 - 7,549"),
                (7550, 8049, "7,550 - 8,049"),
                (8050, 8549, "8,050 - 8,549"),
                (8550, 9049, "8,550 - 9,049"),
                (9050, 9549, "9,050 - 9,549"),
                (9550, 10000, "9,550 - 10,000")
            };

            // The capacity matches the twenty table entries.
            var list = new List<NationTransferValueItem>(20);
            // Index and Offset come from the loop position, so entry 3 gets Offset 12 and bracket
            // "1,550 - 2,049". Value = 0 raises no event because the field already starts at 0. No
            // handler could be attached during the initializer anyway.
            for (int i = 0; i < definitions.Length; i++)
            {
                list.Add(new NationTransferValueItem
                {
                    Index = i,
                    Offset = i * 4,
                    MinReputation = definitions[i].Min,
                    MaxReputation = definitions[i].Max,
                    ReputationRange = definitions[i].Range,
                    Value = 0
                });
            }
            // Each call returns a new list of new items, so callers can edit them without touching
            // another caller's tiers.
            return list;
        }
    }
}
