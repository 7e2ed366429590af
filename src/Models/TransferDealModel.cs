/*
 * A bindable record of one transfer or loan deal. It holds target-process addresses for the deal,
 * player, clubs and contract, the resolved names, fees, wages, dates and status. Raw values and
 * their display texts are stored in separate fields: setting one does not recompute the other.
 * Setters store only changed values, and the formatted fee and wage strings are re-announced
 * alongside their numbers. OnPropertyChanged here needs the property name passed explicitly.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models
{
    /// <summary>
    /// Represents an active, recent, or completed transfer/loan deal in-game.
    /// </summary>
    public class TransferDealModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The addresses are kept as raw pointers; nothing in this class reads memory through them.
        /// </summary>
        private nint _dealAddress;
        private nint _playerAddress;
        private nint _fromClubAddress;
        private nint _toClubAddress;
        private nint _contractAddress;
        private string _playerName = string.Empty;
        private string _fromClubName = string.Empty;
        private string _toClubName = string.Empty;
        /// <summary>
        /// The defaults describe a confirmed transfer until a reader overwrites them.
        /// </summary>
        private int _dealTypeRaw = 1;
        private string _dealType = "Transfer";
        private int _transferFee;
        private short _transferDateRaw;
        private short _contractExpiryRaw;
        private DateTime? _startedDate;
        private DateTime? _expiryDate;
        private int _clause1;
        private int _clause2;
        private int _statusRaw = 0x701; // Default 'Confirmed'
        private string _status = "Confirmed";
        private int _wagesWeekly;

        public nint DealAddress
        {
            get => _dealAddress;
            set { if (_dealAddress != value) { _dealAddress = value; OnPropertyChanged(nameof(DealAddress)); } }
        }

        public nint PlayerAddress
        {
            get => _playerAddress;
            set { if (_playerAddress != value) { _playerAddress = value; OnPropertyChanged(nameof(PlayerAddress)); } }
        }

        public nint FromClubAddress
        {
            get => _fromClubAddress;
            set { if (_fromClubAddress != value) { _fromClubAddress = value; OnPropertyChanged(nameof(FromClubAddress)); } }
        }

        public nint ToClubAddress
        {
            get => _toClubAddress;
            set { if (_toClubAddress != value) { _toClubAddress = value; OnPropertyChanged(nameof(ToClubAddress)); } }
        }

        public nint ContractAddress
        {
            get => _contractAddress;
            set { if (_contractAddress != value) { _contractAddress = value; OnPropertyChanged(nameof(ContractAddress)); } }
        }

        public string PlayerName
        {
            get => _playerName;
            set { if (_playerName != value) { _playerName = value; OnPropertyChanged(nameof(PlayerName)); } }
        }

        public string FromClubName
        {
            get => _fromClubName;
            set { if (_fromClubName != value) { _fromClubName = value; OnPropertyChanged(nameof(FromClubName)); } }
        }

        public string ToClubName
        {
            get => _toClubName;
            set { if (_toClubName != value) { _toClubName = value; OnPropertyChanged(nameof(ToClubName)); } }
        }

        /// <summary>
        /// DealTypeRaw and DealType are independent fields, and setting one leaves the other
        /// unchanged.
        /// </summary>
        public int DealTypeRaw
        {
            get => _dealTypeRaw;
            set { if (_dealTypeRaw != value) { _dealTypeRaw = value; OnPropertyChanged(nameof(DealTypeRaw)); } }
        }

        public string DealType
        {
            get => _dealType;
            set { if (_dealType != value) { _dealType = value; OnPropertyChanged(nameof(DealType)); } }
        }

        public int TransferFee
        {
            get => _transferFee;
            set { if (_transferFee != value) { _transferFee = value; OnPropertyChanged(nameof(TransferFee)); OnPropertyChanged(nameof(TransferFeeFormatted)); } }
        }

        /// <summary>
        /// The pound sign is fixed, while the grouping follows the current culture, e.g. 1500000
        /// gives "£1,500,000". There is no dash for zero, unlike the wages string.
        /// </summary>
        public string TransferFeeFormatted => $"£{TransferFee:N0}";

        public short TransferDateRaw
        {
            get => _transferDateRaw;
            // TransferDateRaw re-announces TransferDateString, but that string reads only
            // StartedDate, so the raw short alone never changes what is shown.
            set { if (_transferDateRaw != value) { _transferDateRaw = value; OnPropertyChanged(nameof(TransferDateRaw)); OnPropertyChanged(nameof(TransferDateString)); } }
        }

        public short ContractExpiryRaw
        {
            get => _contractExpiryRaw;
            set { if (_contractExpiryRaw != value) { _contractExpiryRaw = value; OnPropertyChanged(nameof(ContractExpiryRaw)); } }
        }

        public DateTime? StartedDate
        {
            get => _startedDate;
            set { if (_startedDate != value) { _startedDate = value; OnPropertyChanged(nameof(StartedDate)); OnPropertyChanged(nameof(TransferDateString)); } }
        }

        public DateTime? ExpiryDate
        {
            get => _expiryDate;
            set { if (_expiryDate != value) { _expiryDate = value; OnPropertyChanged(nameof(ExpiryDate)); } }
        }

        public int Clause1
        {
            get => _clause1;
            set { if (_clause1 != value) { _clause1 = value; OnPropertyChanged(nameof(Clause1)); } }
        }

        public int Clause2
        {
            get => _clause2;
            set { if (_clause2 != value) { _clause2 = value; OnPropertyChanged(nameof(Clause2)); } }
        }

        public string TransferDateString
        {
            get
            {
                // In a custom format string, '/' is replaced by the current culture's date
                // separator. A missing date shows "-".
                if (StartedDate.HasValue) return StartedDate.Value.ToString("dd/MM/yyyy");
                return "-";
            }
        }

        public int StatusRaw
        {
            get => _statusRaw;
            // StatusRaw also re-announces Status, but it does not rewrite Status's text.
            set { if (_statusRaw != value) { _statusRaw = value; OnPropertyChanged(nameof(StatusRaw)); OnPropertyChanged(nameof(Status)); } }
        }

        public string Status
        {
            get => _status;
            set { if (_status != value) { _status = value; OnPropertyChanged(nameof(Status)); } }
        }

        public int WagesWeekly
        {
            get => _wagesWeekly;
            set { if (_wagesWeekly != value) { _wagesWeekly = value; OnPropertyChanged(nameof(WagesWeekly)); OnPropertyChanged(nameof(WagesWeeklyFormatted)); } }
        }

        public string WagesWeeklyFormatted
        {
            get
            {
                // Zero or negative shows "-"; otherwise the value is shown weekly, e.g. 25000
                // gives "£25,000 / wk".
                if (WagesWeekly <= 0) return "-";
                return $"£{WagesWeekly:N0} / wk";
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Virtual and without CallerMemberName, so every call names its property. Derived classes
        /// can override this to react to changes.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
