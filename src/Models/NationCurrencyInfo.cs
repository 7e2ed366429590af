using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models
{
    /// <summary>
    /// Represents details and financial conversion factors for a national currency.
    /// Stores structural memory addresses for dynamic property read-time evaluation.
    /// </summary>
    public class NationCurrencyInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Zero means the currency record has no resolved address; AddressHex then shows "-".
        /// </summary>
        private IntPtr _basePointer = IntPtr.Zero;

        /// <summary>
        /// Base address in process memory (dynamic read-time reading).
        /// </summary>
        public IntPtr BasePointer
        {
            get => _basePointer;
            set
            {
                if (_basePointer != value)
                {
                    _basePointer = value;
                    OnPropertyChanged(nameof(BasePointer));
                    // AddressHex is derived from BasePointer and must be raised alongside it, or
                    // bound views keep showing the old address.
                    OnPropertyChanged(nameof(AddressHex));
                }
            }
        }

        /// <summary>
        /// Formatted hexadecimal address string.
        /// </summary>
        public string AddressHex => BasePointer == IntPtr.Zero ? "-" : $"0x{BasePointer.ToInt64():X}";

        /// <summary>
        /// Nothing else is derived from CurrencyId, so its setter raises only its own name.
        /// </summary>
        private uint _currencyId;
        private string _fullName = string.Empty;
        private string _shortName = string.Empty;
        private string _symbol = string.Empty;
        /// <summary>
        /// Starts at 1.0 so that a currency whose rate has not been read multiplies amounts
        /// unchanged rather than zeroing them.
        /// </summary>
        private float _exchangeRate = 1.0f;

        /// <summary>
        /// Currency ID in game database.
        /// </summary>
        public uint CurrencyId
        {
            get => _currencyId;
            set
            {
                if (_currencyId != value)
                {
                    _currencyId = value;
                    OnPropertyChanged(nameof(CurrencyId));
                }
            }
        }

        /// <summary>
        /// Full legal currency name (e.g. "Euro", "Pound Sterling").
        /// </summary>
        public string FullName
        {
            get => _fullName;
            set
            {
                // String != compares by value, so assigning an equal string from a fresh read
                // raises nothing.
                if (_fullName != value)
                {
                    _fullName = value;
                    OnPropertyChanged(nameof(FullName));
                }
            }
        }

        /// <summary>
        /// Short trading symbol (e.g. "EUR", "GBP").
        /// </summary>
        public string ShortName
        {
            get => _shortName;
            set
            {
                if (_shortName != value)
                {
                    _shortName = value;
                    OnPropertyChanged(nameof(ShortName));
                }
            }
        }

        /// <summary>
        /// Currency string symbol (e.g. "€", "£").
        /// </summary>
        public string Symbol
        {
            get => _symbol;
            set
            {
                if (_symbol != value)
                {
                    _symbol = value;
                    OnPropertyChanged(nameof(Symbol));
                }
            }
        }

        /// <summary>
        /// Game currency exchange rate multiplier relative to the base game currency.
        /// </summary>
        public float ExchangeRate
        {
            get => _exchangeRate;
            set
            {
                // This is an exact float comparison. Any tiny difference raises a notification,
                // and because NaN never equals itself, assigning NaN notifies every time.
                if (_exchangeRate != value)
                {
                    _exchangeRate = value;
                    OnPropertyChanged(nameof(ExchangeRate));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
