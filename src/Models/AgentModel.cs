using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FM26Studio.Models {
    /// <summary>
    /// Bindable view of one agent read from game memory. Every setter raises PropertyChanged, even
    /// when the new value equals the old one.
    /// </summary>
    public class AgentModel : INotifyPropertyChanged {
        private nint _address;
        public nint Address {
            get => _address;
            set {
                _address = value;
                OnPropertyChanged(nameof(Address));
                // AddressHex has no setter of its own. It must be re-announced here, or bound
                // views keep showing the old text.
                OnPropertyChanged(nameof(AddressHex));
            }
        }
        /// <summary>
        /// A zero address shows "-". Any other value is unpadded uppercase hex, so 0x1A2B3C shows
        /// as "0x1A2B3C".
        /// </summary>
        public string AddressHex => Address == IntPtr.Zero ? "-" : $"0x{Address.ToInt64():X}";

        private uint _uid;
        public uint Uid { get => _uid; set { _uid = value; OnPropertyChanged(nameof(Uid)); } }

        private string _fullName = string.Empty;
        public string FullName { get => _fullName; set { _fullName = value; OnPropertyChanged(nameof(FullName)); } }

        private string _nationality = string.Empty;
        public string Nationality { get => _nationality; set { _nationality = value; OnPropertyChanged(nameof(Nationality)); } }

        private byte _scope;
        public byte Scope { get => _scope; set { _scope = value; OnPropertyChanged(nameof(Scope)); } }

        private byte _patience;
        public byte Patience { get => _patience; set { _patience = value; OnPropertyChanged(nameof(Patience)); } }

        private byte _business;
        public byte Business { get => _business; set { _business = value; OnPropertyChanged(nameof(Business)); } }

        private byte _agencySize;
        public byte AgencySize { get => _agencySize; set { _agencySize = value; OnPropertyChanged(nameof(AgencySize)); } }

        private byte _toutingClients;
        public byte ToutingClients { get => _toutingClients; set { _toutingClients = value; OnPropertyChanged(nameof(ToutingClients)); } }

        private int _clientsCount;
        /// <summary>
        /// This count is set on its own. Nothing here keeps it equal to ClientPointers.Count or
        /// Clients.Count.
        /// </summary>
        public int ClientsCount { get => _clientsCount; set { _clientsCount = value; OnPropertyChanged(nameof(ClientsCount)); } }

        // Raw player pointers of the agent's clients
        public List<nint> ClientPointers { get; set; } = new();
        
        // Loaded membership details
        public ObservableCollection<AgentClientModel> Clients { get; set; } = new();

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new(name));
    }

    /// <summary>
    /// One row in an agent's client list. Setters notify unconditionally, like AgentModel.
    /// </summary>
    public class AgentClientModel : INotifyPropertyChanged {
        private nint _playerAddress;
        public nint PlayerAddress {
            get => _playerAddress;
            set {
                _playerAddress = value;
                OnPropertyChanged(nameof(PlayerAddress));
                OnPropertyChanged(nameof(AddressHex));
            }
        }
        public string AddressHex => PlayerAddress == IntPtr.Zero ? "-" : $"0x{PlayerAddress.ToInt64():X}";

        private string _fullName = string.Empty;
        public string FullName { get => _fullName; set { _fullName = value; OnPropertyChanged(nameof(FullName)); } }

        private string _club = string.Empty;
        public string Club { get => _club; set { _club = value; OnPropertyChanged(nameof(Club)); } }

        private int _age;
        public int Age { get => _age; set { _age = value; OnPropertyChanged(nameof(Age)); } }

        private string _position = string.Empty;
        public string Position { get => _position; set { _position = value; OnPropertyChanged(nameof(Position)); } }

        private int _ca;
        public int Ca { get => _ca; set { _ca = value; OnPropertyChanged(nameof(Ca)); } }

        private int _pa;
        public int Pa { get => _pa; set { _pa = value; OnPropertyChanged(nameof(Pa)); } }

        private int _wage;
        public int Wage {
            get => _wage;
            set {
                _wage = value;
                OnPropertyChanged(nameof(Wage));
                // WageDisplay is derived from Wage, so it is raised together with it.
                OnPropertyChanged(nameof(WageDisplay));
            }
        }
        /// <summary>
        /// Zero or negative wages show "-". Otherwise N0 groups digits by the current culture, so
        /// 1250 shows as "£1,250/wk" under an English culture.
        /// </summary>
        public string WageDisplay => Wage <= 0 ? "-" : $"£{Wage:N0}/wk";

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new(name));
    }
}
