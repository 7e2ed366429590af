/*
 * Holds one club's youth academy settings as bound properties, reads them from game memory through
 * the youth service when a club is loaded, and writes them back on save. Each setter clamps its
 * value to a range (ratings 1–20, category 1–4, PA 1–200) and raises change notifications,
 * including for the derived index properties. A reload prefers the values read from memory and
 * falls back to the values already parsed on the Club model when the primary bytes all read as
 * zero. Maximize and Save write to memory and then copy the same values into the Club model, so a
 * later fallback reload reproduces them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FM26Studio.Core;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.ViewModels
{
    /// <summary>
    /// ViewModel driving the Club Youth Academy Infrastructure tab, coordinating UI state and memory IO.
    /// </summary>
    public class ClubYouthViewModel : INotifyPropertyChanged
    {
        private readonly GameEngineService _engine;
        /// <summary>
        /// Taken from the engine once in the constructor; every memory read and write in this class
        /// goes through this service.
        /// </summary>
        private readonly ClubYouthService _youthService;
        /// <summary>
        /// Supplies the memory base through BasePointer; a null club or a zero pointer counts as no
        /// club, and each memory operation then returns early.
        /// </summary>
        private Club? _activeClub;

        // Backing fields
        private byte _youthFacilities = 20;
        private byte _youthCoaching = 20;
        private byte _youthRecruitment = 20;
        private byte _youthImportance = 20;
        private byte _youthAcademyActive = 1;
        private byte _youthUpgradeFlag = 0;
        private byte _academyCategory = 1;
        /// <summary>
        /// The defaults of 150 and 180 satisfy the MinPA &lt;= MaxPA rule that the two PA setters
        /// maintain.
        /// </summary>
        private int _minPA = 150;
        private int _maxPA = 180;
        private string _statusMessage = string.Empty;
        /// <summary>
        /// Replaced through the YouthSquadPlayers setter or refilled in place by
        /// SetYouthSquadPlayers.
        /// </summary>
        private ObservableCollection<Player> _youthSquadPlayers = new();

        /// <summary>
        /// Resolver to fetch target player addresses when none are passed explicitly.
        /// </summary>
        public Func<IEnumerable<long>>? TargetPlayerAddressResolver { get; set; }

        public byte YouthFacilities
        {
            get => _youthFacilities;
            set
            {
                // The value is clamped before it is compared, so setting 0 stores 1 and setting 25
                // stores 20. Setting 25 when the value is already 20 raises no notification.
                byte clamped = (byte)Math.Clamp((int)value, 1, 20);
                if (_youthFacilities != clamped)
                {
                    _youthFacilities = clamped;
                    OnPropertyChanged();
                }
            }
        }

        public byte YouthCoaching
        {
            get => _youthCoaching;
            set
            {
                // Uses the same clamp-then-compare rule as YouthFacilities.
                byte clamped = (byte)Math.Clamp((int)value, 1, 20);
                if (_youthCoaching != clamped)
                {
                    _youthCoaching = clamped;
                    OnPropertyChanged();
                }
            }
        }

        public byte YouthRecruitment
        {
            get => _youthRecruitment;
            set
            {
                // Uses the same clamp-then-compare rule as YouthFacilities.
                byte clamped = (byte)Math.Clamp((int)value, 1, 20);
                if (_youthRecruitment != clamped)
                {
                    _youthRecruitment = clamped;
                    OnPropertyChanged();
                }
            }
        }

        public byte YouthImportance
        {
            get => _youthImportance;
            set
            {
                // Uses the same clamp-then-compare rule as YouthFacilities.
                byte clamped = (byte)Math.Clamp((int)value, 1, 20);
                if (_youthImportance != clamped)
                {
                    _youthImportance = clamped;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Stored as a raw byte with no clamping; IsAcademyActiveBool treats any nonzero value as
        /// active.
        /// </summary>
        public byte YouthAcademyActive
        {
            get => _youthAcademyActive;
            set
            {
                if (_youthAcademyActive != value)
                {
                    _youthAcademyActive = value;
                    OnPropertyChanged();
                    // IsAcademyActiveBool has no backing field of its own, so its change is raised
                    // here.
                    OnPropertyChanged(nameof(IsAcademyActiveBool));
                }
            }
        }

        public bool IsAcademyActiveBool
        {
            get => _youthAcademyActive != 0;
            // Writing true stores 1 and writing false stores 0.
            set => YouthAcademyActive = value ? (byte)1 : (byte)0;
        }

        /// <summary>
        /// Stored as a raw byte with no clamping; UpgradeFlagIndex is a 0/1 view of it.
        /// </summary>
        public byte YouthUpgradeFlag
        {
            get => _youthUpgradeFlag;
            set
            {
                if (_youthUpgradeFlag != value)
                {
                    _youthUpgradeFlag = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(UpgradeFlagIndex));
                }
            }
        }

        public int UpgradeFlagIndex
        {
            // Any nonzero flag reads as 1. On write, only 1 stores 1, and any other value, such as
            // 2 or -1, stores 0.
            get => _youthUpgradeFlag != 0 ? 1 : 0;
            set => YouthUpgradeFlag = (byte)(value == 1 ? 1 : 0);
        }

        /// <summary>
        /// Youth Academy Category (1-based: 1, 2, 3, 4).
        /// </summary>
        public byte AcademyCategory
        {
            get => _academyCategory;
            set
            {
                // A category of 0 becomes 1 and a category of 7 becomes 4.
                byte clamped = (byte)Math.Clamp((int)value, 1, 4);
                if (_academyCategory != clamped)
                {
                    _academyCategory = clamped;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(CategoryIndex));
                }
            }
        }

        /// <summary>
        /// Zero-based index for UI ComboBox selection (0, 1, 2, 3).
        /// </summary>
        public int CategoryIndex
        {
            // Converts the 1-based category to a 0-based index: category 3 reads as index 2.
            get => Math.Clamp(_academyCategory - 1, 0, 3);
            // The index is clamped before the shift: index 5 becomes category 4 and index -1
            // becomes category 1.
            set => AcademyCategory = (byte)(Math.Clamp(value, 0, 3) + 1);
        }

        public int MinPA
        {
            get => _minPA;
            set
            {
                int clamped = Math.Clamp(value, 1, 200);
                if (_minPA != clamped)
                {
                    _minPA = clamped;
                    OnPropertyChanged();
                    // Pushes MaxPA up to keep MinPA <= MaxPA. With MaxPA at 180, setting MinPA to
                    // 190 also sets MaxPA to 190. The MaxPA setter then finds MaxPA not below
                    // MinPA and stops, so the two setters do not loop.
                    if (_minPA > _maxPA)
                        MaxPA = _minPA;
                }
            }
        }

        public int MaxPA
        {
            get => _maxPA;
            set
            {
                int clamped = Math.Clamp(value, 1, 200);
                if (_maxPA != clamped)
                {
                    _maxPA = clamped;
                    OnPropertyChanged();
                    // The mirror of the MinPA rule: with MinPA at 150, setting MaxPA to 100 also
                    // lowers MinPA to 100.
                    if (_maxPA < _minPA)
                        MinPA = _maxPA;
                }
            }
        }

        public string StatusMessage
        {
            get => _statusMessage;
            set
            {
                if (_statusMessage != value)
                {
                    _statusMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        public ObservableCollection<Player> YouthSquadPlayers
        {
            get => _youthSquadPlayers;
            set
            {
                // Has no equality check, so it always raises a notification, even when the same
                // instance is assigned again.
                _youthSquadPlayers = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read rather than stored; LoadClub raises the notifications for this and
        /// ClubName itself.
        /// </summary>
        public bool HasActiveClub => _activeClub != null && _activeClub.BasePointer != IntPtr.Zero;
        public string ClubName => _activeClub?.Name ?? "No Club Selected";

        // Commands
        public ICommand MaxInfrastructureCommand { get; }
        public ICommand SaveInfrastructureCommand { get; }
        public ICommand ReloadInfrastructureCommand { get; }
        public ICommand ApplyGoldenGenerationCommand { get; }

        public ClubYouthViewModel(GameEngineService engine, Club? initialClub = null)
        {
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));
            _youthService = engine.YouthService;

            // The commands are created before any club is loaded, so bindings have them from
            // construction.
            MaxInfrastructureCommand = new RelayCommand(_ => MaximizeInfrastructure());
            SaveInfrastructureCommand = new RelayCommand(_ => SaveInfrastructure());
            ReloadInfrastructureCommand = new RelayCommand(_ => ReloadInfrastructure());
            // Runs with no explicit addresses, so the command depends on
            // TargetPlayerAddressResolver being set.
            ApplyGoldenGenerationCommand = new RelayCommand(_ => ExecuteGoldenGeneration());

            if (initialClub != null)
            {
                // Loading an initial club reads from game memory during construction.
                LoadClub(initialClub);
            }
        }

        public void LoadClub(Club club)
        {
            // The club is stored and announced even when it is null or has a zero pointer, so the
            // UI shows "No Club Selected" or the name. The editable values keep whatever they held
            // before.
            _activeClub = club;
            OnPropertyChanged(nameof(HasActiveClub));
            OnPropertyChanged(nameof(ClubName));

            if (club == null || club.BasePointer == IntPtr.Zero)
            {
                StatusMessage = "No club loaded";
                return;
            }

            ReloadInfrastructure();
        }

        public void ReloadInfrastructure()
        {
            // Returns without changing StatusMessage, unlike the other guarded methods.
            if (_activeClub == null || _activeClub.BasePointer == IntPtr.Zero)
                return;

            long clubBase = _activeClub.BasePointer.ToInt64();

            (byte f, byte c, byte r, byte i, byte active, byte upgrade, byte category) setup =
                _youthService.ReadYouthAcademySetup(clubBase);

            byte f = setup.f;
            byte c = setup.c;
            byte r = setup.r;
            byte i = setup.i;
            byte active = setup.active;
            byte upgrade = setup.upgrade;
            byte category = setup.category;

            // Only the four ratings and the active byte are tested; the upgrade and category bytes
            // are not. A read of (0,0,0,0,0,1,3) therefore still takes the fallback branch.
            if (f > 0 || c > 0 || r > 0 || i > 0 || active > 0)
            {
                // These go through the clamping setters, so a rating read as 0 while another
                // rating is nonzero is stored as 1.
                YouthFacilities = f;
                YouthCoaching = c;
                YouthRecruitment = r;
                YouthImportance = i;
                YouthAcademyActive = active;
                YouthUpgradeFlag = upgrade;
                // A category outside 1–4 is replaced by 1 rather than clamped: a read of 9 gives
                // 1, not 4.
                AcademyCategory = (category >= 1 && category <= 4) ? category : (byte)1;
            }
            else
            {
                // Fallback to parsed values in the Club model
                if (_activeClub.YouthFacilities > 0) YouthFacilities = (byte)Math.Clamp(_activeClub.YouthFacilities, 1, 20);
                // In the fallback, only ratings above zero override the current values. A zero in
                // the model leaves the previous value in place, such as the default 20 or the
                // previous club's value. The model's JuniorCoaching field maps to YouthCoaching.
                if (_activeClub.JuniorCoaching > 0) YouthCoaching = (byte)Math.Clamp(_activeClub.JuniorCoaching, 1, 20);
                if (_activeClub.YouthRecruitment > 0) YouthRecruitment = (byte)Math.Clamp(_activeClub.YouthRecruitment, 1, 20);
                if (_activeClub.YouthImportance > 0) YouthImportance = (byte)Math.Clamp(_activeClub.YouthImportance, 1, 20);
                // The active and upgrade values are copied without a positivity check.
                YouthAcademyActive = _activeClub.YouthAcademyActive;
                YouthUpgradeFlag = _activeClub.YouthUpgradeFlag;
                // A zero category becomes 1, while a value above 4 is clamped to 4 by the setter,
                // unlike the rule in the branch above.
                AcademyCategory = _activeClub.AcademyCategory > 0 ? _activeClub.AcademyCategory : (byte)1;
            }

            StatusMessage = $"Youth Academy synced ({DateTime.Now:T})";
        }

        public void MaximizeInfrastructure()
        {
            if (_activeClub == null || _activeClub.BasePointer == IntPtr.Zero)
            {
                StatusMessage = "Cannot maximize: No club loaded.";
                return;
            }

            long clubBase = _activeClub.BasePointer.ToInt64();
            // The local values below are set after this call in every case.
            _youthService.MaximizeYouthInfrastructure(clubBase);

            // Update local bindings
            YouthFacilities = 20;
            YouthCoaching = 20;
            YouthRecruitment = 20;
            YouthImportance = 20;
            // These match the status message: every rating at 20, the academy active, the upgrade
            // flag cleared and category 1.
            YouthAcademyActive = 1;
            YouthUpgradeFlag = 0;
            AcademyCategory = 1;

            // Copies the same values into the Club model, so the fallback branch of a later reload
            // returns them.
            if (_activeClub != null)
            {
                _activeClub.YouthFacilities = 20;
                _activeClub.JuniorCoaching = 20;
                _activeClub.YouthRecruitment = 20;
                _activeClub.YouthImportance = 20;
                _activeClub.YouthAcademyActive = 1;
                _activeClub.YouthUpgradeFlag = 0;
                _activeClub.AcademyCategory = 1;
            }

            StatusMessage = "⚡ Youth Infrastructure maximized to 20 & Academy Category 1!";
        }

        public bool SaveInfrastructure()
        {
            if (_activeClub == null || _activeClub.BasePointer == IntPtr.Zero)
            {
                StatusMessage = "Cannot save: No club loaded.";
                return false;
            }

            long clubBase = _activeClub.BasePointer.ToInt64();
            // Passes the current property values, which the setters have already kept in range.
            bool success = _youthService.WriteYouthAcademySetup(
                clubBase,
                YouthFacilities,
                YouthCoaching,
                YouthRecruitment,
                YouthImportance,
                YouthAcademyActive,
                YouthUpgradeFlag,
                AcademyCategory
            );

            if (success)
            {
                // Sync updates to the loaded Club model so future loads reflect the written values
                if (_activeClub != null)
                {
                    _activeClub.YouthFacilities = YouthFacilities;
                    // YouthCoaching is stored in the model's JuniorCoaching field, mirroring the
                    // mapping used on reload.
                    _activeClub.JuniorCoaching = YouthCoaching;
                    _activeClub.YouthRecruitment = YouthRecruitment;
                    _activeClub.YouthImportance = YouthImportance;
                    _activeClub.YouthAcademyActive = YouthAcademyActive;
                    _activeClub.YouthUpgradeFlag = YouthUpgradeFlag;
                    _activeClub.AcademyCategory = AcademyCategory;
                }

                StatusMessage = $"Saved youth academy settings at {DateTime.Now:T}";
                return true;
            }

            // Any false return from the service produces this message.
            StatusMessage = "Failed to resolve facilities pointer to save.";
            return false;
        }

        /// <summary>
        /// Executes the Golden Generation mod on the specified target addresses (or falls back to the address resolver).
        /// </summary>
        public int ExecuteGoldenGeneration(IEnumerable<long>? targetAddresses = null)
        {
            // An explicit argument takes priority even when it is empty. In that case the resolver
            // is not consulted and the empty list leads to the "No valid player addresses"
            // message.
            var addrs = targetAddresses ?? TargetPlayerAddressResolver?.Invoke();

            if (addrs == null)
            {
                StatusMessage = "No youth players found to boost.";
                return 0;
            }

            // Drops zero addresses and materialises the list once: [0, 0x1000, 0] leaves one
            // address to boost.
            var filteredAddrs = addrs.Where(a => a != 0).ToList();
            if (filteredAddrs.Count == 0)
            {
                StatusMessage = "No valid player addresses selected.";
                return 0;
            }

            // The count is the number the service reports, which the status text and the return
            // value both use.
            int count = _youthService.ApplyGoldenGeneration(filteredAddrs, MinPA, MaxPA);
            StatusMessage = $"🌟 Golden Generation applied to {count} youth player(s)! (PA: {MinPA}-{MaxPA})";
            return count;
        }

        public void SetYouthSquadPlayers(IEnumerable<Player> players)
        {
            // Refills the existing instance in place, so a view bound to YouthSquadPlayers keeps
            // the same collection. The foreach throws if players is null.
            YouthSquadPlayers.Clear();
            foreach (var p in players)
            {
                YouthSquadPlayers.Add(p);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the property name when a setter calls this without an
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
