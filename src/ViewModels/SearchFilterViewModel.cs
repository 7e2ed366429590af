/*
 * Holds the state of a search-filter panel for three kinds of record (players, staff and clubs)
 * and exposes it to WPF bindings through INotifyPropertyChanged. The constructor builds one
 * FilterEngine per kind and fills it with text, range and tri-state criteria. It then loads the
 * preferred-move trait list and the category tabs for the current entity type. Changing
 * SelectedEntityType rebuilds AvailableCategories and moves SelectedCategory to a valid entry.
 * Twelve pitch positions each keep an int level cycled 0, 1, 2, and brushes and tooltips are
 * derived from it. Setters go through SetField, so dependent notifications fire only on a real
 * change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

using FM26Studio.Models;
using FM26Studio.Services;
using FM26Studio.Core;

namespace FM26Studio.ViewModels
{
    /// <summary>
    /// Bound state lives in private fields or in the three engines. Computed properties such as the
    /// position brushes, HasPitchPositionFilter and the trait groups hold no state of their own.
    /// The view re-reads them only when a change notification names them, so any new setter that
    /// affects one of them must raise that name as well.
    /// </summary>
    public class SearchFilterViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// These brushes are static, so every instance shares them. The position properties return
        /// these same brush objects, chosen only by level, and never create new ones. The
        /// Unselected set is used for level 0 and for any level other than 1 or 2.
        /// ColorConverter.ConvertFromString returns object, hence the cast to Color; a string it
        /// cannot parse would throw inside the static initializer.
        /// </summary>
        private static readonly SolidColorBrush BrushUnselectedBg = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#1E293B"));
        private static readonly SolidColorBrush BrushUnselectedBorder = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#475569"));
        private static readonly SolidColorBrush BrushUnselectedFg = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#94A3B8"));

        /// <summary>
        /// Brushes for level 1, which the position tooltip text calls Natural.
        /// </summary>
        private static readonly SolidColorBrush BrushNaturalBg = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#10B981"));
        private static readonly SolidColorBrush BrushNaturalBorder = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#34D399"));
        private static readonly SolidColorBrush BrushNaturalFg = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#000000"));

        /// <summary>
        /// Brushes for level 2, which the position tooltip text calls Accomplished.
        /// </summary>
        private static readonly SolidColorBrush BrushAccomplishedBg = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#15803D"));
        private static readonly SolidColorBrush BrushAccomplishedBorder = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#86EFAC"));
        private static readonly SolidColorBrush BrushAccomplishedFg = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFF"));

        /// <summary>
        /// Backs SelectedEntityType and starts at the enum's default value. The constructor builds
        /// the category list for whatever that value is.
        /// </summary>
        private SearchEntityType _selectedEntityType;
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Both commands are created once in the constructor and never replaced, so a binding that
        /// reads them once stays valid.
        /// </summary>
        public ICommand ResetAllCommand { get; }
        public ICommand SelectCategoryCommand { get; }

        /// <summary>
        /// Starts as General, which is an entry of every category list built in
        /// UpdateAvailableCategories. The first rebuild in the constructor therefore leaves it as
        /// it is.
        /// </summary>
        private string _selectedCategory = "General";
        /// <summary>
        /// UpdateAvailableCategories rebuilds this collection in place rather than replacing it. A
        /// bound list keeps the same collection instance and sees the Clear and Add notifications.
        /// </summary>
        private ObservableCollection<string> _availableCategories = new ObservableCollection<string>();

        public SearchFilterViewModel()
        {
            // The command parameter is ignored; executing the command runs the same reset as
            // calling ResetAllFilters directly.
            ResetAllCommand = new RelayCommand(_ => ResetAllFilters());
            // Acts only on a string parameter: a CommandParameter of Contract sets
            // SelectedCategory to Contract, while null or any other type is ignored. The string is
            // not checked against AvailableCategories, so a name missing from the current list is
            // still accepted.
            SelectCategoryCommand = new RelayCommand(p =>
            {
                if (p is string str)
                {
                    SelectedCategory = str;
                }
            });
            // The three Initialize calls assign every criterion property declared with null!, and
            // those properties stay null until the calls run. They must stay in the constructor
            // ahead of any binding. Their order among themselves does not matter, because each
            // call touches only its own engine and properties.
            InitializePlayerCriteria();
            InitializeCoachCriteria();
            InitializeClubCriteria();
            
            // PreferredMovesList is created by its property initializer, which runs before this
            // body, so the collection already exists here. Traits start with whatever visibility
            // and active state CreateDefaultTraitsList gives them. No search is applied until
            // PreferredMovesSearchText changes.
            foreach (var trait in PlayerTraitFilterItem.CreateDefaultTraitsList())
            {
                PreferredMovesList.Add(trait);
            }
            
            // Runs last so the category list matches the initial entity type. The
            // SelectedEntityType setter never runs for the default value, so without this call the
            // list would stay empty.
            UpdateAvailableCategories();
        }

        /// <summary>
        /// The selected kind of record. It drives the three Is*Selected flags and the contents of
        /// AvailableCategories.
        /// </summary>
        public SearchEntityType SelectedEntityType
        {
            get => _selectedEntityType;
            set
            {
                // Dependent work runs only when SetField reports a real change. Assigning the
                // current value neither re-raises the flags nor rebuilds the categories.
                if (SetField(ref _selectedEntityType, value))
                {
                    // The three bool properties are computed from _selectedEntityType, so each
                    // must be notified here. Without this, bound radio buttons would keep showing
                    // the old selection.
                    OnPropertyChanged(nameof(IsPlayerSelected));
                    OnPropertyChanged(nameof(IsCoachSelected));
                    OnPropertyChanged(nameof(IsClubSelected));
                    UpdateAvailableCategories();
                }
            }
        }

        /// <summary>
        /// Works as a radio-button pair with SelectedEntityType: setting true selects Player, and
        /// setting false does nothing. When another button becomes checked and this one is
        /// unchecked, the false write cannot undo the new selection.
        /// </summary>
        public bool IsPlayerSelected
        {
            get => _selectedEntityType == SearchEntityType.Player;
            set { if (value) SelectedEntityType = SearchEntityType.Player; }
        }

        /// <summary>
        /// Same pattern as IsPlayerSelected, for Coach.
        /// </summary>
        public bool IsCoachSelected
        {
            get => _selectedEntityType == SearchEntityType.Coach;
            set { if (value) SelectedEntityType = SearchEntityType.Coach; }
        }

        /// <summary>
        /// Same pattern as IsPlayerSelected, for Club.
        /// </summary>
        public bool IsClubSelected
        {
            get => _selectedEntityType == SearchEntityType.Club;
            set { if (value) SelectedEntityType = SearchEntityType.Club; }
        }

        /// <summary>
        /// The private setter would raise a change if handed a new collection.
        /// UpdateAvailableCategories instead mutates _availableCategories directly, so the instance
        /// seen by bindings stays the same.
        /// </summary>
        public ObservableCollection<string> AvailableCategories
        {
            get => _availableCategories;
            private set => SetField(ref _availableCategories, value);
        }

        /// <summary>
        /// Any string is accepted, including one absent from AvailableCategories.
        /// UpdateAvailableCategories corrects the value only when the entity type changes.
        /// </summary>
        public string SelectedCategory
        {
            get => _selectedCategory;
            set => SetField(ref _selectedCategory, value);
        }

        /// <summary>
        /// Clears and refills the list for the current entity type. It keeps SelectedCategory if
        /// the new list contains it, and otherwise falls back to the first entry. Example: with
        /// Player and Preferred Moves selected, switching to Coach gives a list without that entry,
        /// so SelectedCategory becomes General. Switching with Relationships selected keeps
        /// Relationships, because all three lists hold it.
        /// </summary>
        private void UpdateAvailableCategories()
        {
            // Clear comes first, so the list is briefly empty during the rebuild. Bound views
            // receive a reset followed by one Add per entry.
            _availableCategories.Clear();
            
            // An enum value other than Player, Coach or Club matches no case and leaves the list
            // empty.
            switch (_selectedEntityType)
            {
                case SearchEntityType.Player:
                    _availableCategories.Add("General");
                    _availableCategories.Add("Contract");
                    _availableCategories.Add("Technical/Gk");
                    _availableCategories.Add("Mental Attributes");
                    _availableCategories.Add("Physical/Hidden");
                    _availableCategories.Add("Preferred Moves");
                    _availableCategories.Add("Relationships");
                    break;
                case SearchEntityType.Coach:
                    _availableCategories.Add("General");
                    _availableCategories.Add("Coaching/Mental");
                    _availableCategories.Add("Tactical/Non Tactical");
                    _availableCategories.Add("Others");
                    _availableCategories.Add("Relationships");
                    break;
                case SearchEntityType.Club:
                    _availableCategories.Add("General");
                    _availableCategories.Add("Relationships");
                    break;
            }
            
            // Contains uses ordinary string equality, so the match is exact and case-sensitive;
            // general would not match General.
            if (!_availableCategories.Contains(_selectedCategory))
            {
                // FirstOrDefault returns null only for an empty list, and then the fallback is
                // General even though the list does not contain it. Going through the property
                // raises the change notification only when the value actually differs.
                SelectedCategory = _availableCategories.FirstOrDefault() ?? "General";
            }
        }

        /// <summary>
        /// Levels 1 and 2 pick their own brush; every other value, including 0 and negatives, gets
        /// the unselected brush. Border and foreground below use the same three-way split, so all
        /// three stay consistent for one level.
        /// </summary>
        private static SolidColorBrush GetPositionBg(int level) => level switch
        {
            1 => BrushNaturalBg,
            2 => BrushAccomplishedBg,
            _ => BrushUnselectedBg
        };

        private static SolidColorBrush GetPositionBorder(int level) => level switch
        {
            1 => BrushNaturalBorder,
            2 => BrushAccomplishedBorder,
            _ => BrushUnselectedBorder
        };

        private static SolidColorBrush GetPositionFg(int level) => level switch
        {
            1 => BrushNaturalFg,
            2 => BrushAccomplishedFg,
            _ => BrushUnselectedFg
        };

        /// <summary>
        /// Builds the tooltip text; name is the long label passed by each Pos*_Tooltip property.
        /// Example: ("ST (Striker)", 2) gives "ST (Striker): Accomplished (15+) [Dark Green]". Any
        /// value other than 1 or 2 gives the Unselected text.
        /// </summary>
        private static string GetPositionTooltip(string name, int level) => level switch
        {
            1 => name + ": Natural (20) [Bright Green]",
            2 => name + ": Accomplished (15+) [Dark Green]",
            _ => name + ": Unselected (Click to cycle)"
        };

        /// <summary>
        /// Level of the GK position: 0 is unselected, and 1 and 2 are the two selected grades shown
        /// by the brushes and tooltip. Each of the twelve positions below repeats this block with
        /// its own field and label.
        /// </summary>
        private int _posGK_Level;
        /// <summary>
        /// The level is the single source for the bool, brushes, tooltip and
        /// HasPitchPositionFilter, so one real change raises all six names. Values are stored as
        /// given; CyclePosition is what keeps them within 0 to 2.
        /// </summary>
        public int PosGK_Level { get => _posGK_Level; set { if (SetField(ref _posGK_Level, value)) { OnPropertyChanged(nameof(PosGK)); OnPropertyChanged(nameof(PosGK_Background)); OnPropertyChanged(nameof(PosGK_Border)); OnPropertyChanged(nameof(PosGK_Foreground)); OnPropertyChanged(nameof(PosGK_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        /// <summary>
        /// A bool view of the level for check-style bindings. Setting true keeps a level already
        /// above 0 and otherwise sets 1; setting false sets 0. Example: level 2 set to true stays
        /// 2, and level 0 set to true becomes 1.
        /// </summary>
        public bool PosGK { get => _posGK_Level > 0; set => PosGK_Level = value ? (_posGK_Level == 0 ? 1 : _posGK_Level) : 0; }
        /// <summary>
        /// Re-read only when the level setter raises this name. The brush comes from the static
        /// set, so no new brush is created per read.
        /// </summary>
        public SolidColorBrush PosGK_Background => GetPositionBg(_posGK_Level);
        public SolidColorBrush PosGK_Border => GetPositionBorder(_posGK_Level);
        public SolidColorBrush PosGK_Foreground => GetPositionFg(_posGK_Level);
        /// <summary>
        /// GetPositionTooltip puts this long label in front of the level text.
        /// </summary>
        public string PosGK_Tooltip => GetPositionTooltip("GK (Goalkeeper)", _posGK_Level);

        private int _posDL_Level;
        public int PosDL_Level { get => _posDL_Level; set { if (SetField(ref _posDL_Level, value)) { OnPropertyChanged(nameof(PosDL)); OnPropertyChanged(nameof(PosDL_Background)); OnPropertyChanged(nameof(PosDL_Border)); OnPropertyChanged(nameof(PosDL_Foreground)); OnPropertyChanged(nameof(PosDL_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosDL { get => _posDL_Level > 0; set => PosDL_Level = value ? (_posDL_Level == 0 ? 1 : _posDL_Level) : 0; }
        public SolidColorBrush PosDL_Background => GetPositionBg(_posDL_Level);
        public SolidColorBrush PosDL_Border => GetPositionBorder(_posDL_Level);
        public SolidColorBrush PosDL_Foreground => GetPositionFg(_posDL_Level);
        public string PosDL_Tooltip => GetPositionTooltip("DL (Defender Left)", _posDL_Level);

        private int _posDC_Level;
        public int PosDC_Level { get => _posDC_Level; set { if (SetField(ref _posDC_Level, value)) { OnPropertyChanged(nameof(PosDC)); OnPropertyChanged(nameof(PosDC_Background)); OnPropertyChanged(nameof(PosDC_Border)); OnPropertyChanged(nameof(PosDC_Foreground)); OnPropertyChanged(nameof(PosDC_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosDC { get => _posDC_Level > 0; set => PosDC_Level = value ? (_posDC_Level == 0 ? 1 : _posDC_Level) : 0; }
        public SolidColorBrush PosDC_Background => GetPositionBg(_posDC_Level);
        public SolidColorBrush PosDC_Border => GetPositionBorder(_posDC_Level);
        public SolidColorBrush PosDC_Foreground => GetPositionFg(_posDC_Level);
        public string PosDC_Tooltip => GetPositionTooltip("DC (Defender Central)", _posDC_Level);

        private int _posDR_Level;
        public int PosDR_Level { get => _posDR_Level; set { if (SetField(ref _posDR_Level, value)) { OnPropertyChanged(nameof(PosDR)); OnPropertyChanged(nameof(PosDR_Background)); OnPropertyChanged(nameof(PosDR_Border)); OnPropertyChanged(nameof(PosDR_Foreground)); OnPropertyChanged(nameof(PosDR_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosDR { get => _posDR_Level > 0; set => PosDR_Level = value ? (_posDR_Level == 0 ? 1 : _posDR_Level) : 0; }
        public SolidColorBrush PosDR_Background => GetPositionBg(_posDR_Level);
        public SolidColorBrush PosDR_Border => GetPositionBorder(_posDR_Level);
        public SolidColorBrush PosDR_Foreground => GetPositionFg(_posDR_Level);
        public string PosDR_Tooltip => GetPositionTooltip("DR (Defender Right)", _posDR_Level);

        private int _posDM_Level;
        public int PosDM_Level { get => _posDM_Level; set { if (SetField(ref _posDM_Level, value)) { OnPropertyChanged(nameof(PosDM)); OnPropertyChanged(nameof(PosDM_Background)); OnPropertyChanged(nameof(PosDM_Border)); OnPropertyChanged(nameof(PosDM_Foreground)); OnPropertyChanged(nameof(PosDM_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosDM { get => _posDM_Level > 0; set => PosDM_Level = value ? (_posDM_Level == 0 ? 1 : _posDM_Level) : 0; }
        public SolidColorBrush PosDM_Background => GetPositionBg(_posDM_Level);
        public SolidColorBrush PosDM_Border => GetPositionBorder(_posDM_Level);
        public SolidColorBrush PosDM_Foreground => GetPositionFg(_posDM_Level);
        public string PosDM_Tooltip => GetPositionTooltip("DM (Defensive Midfielder)", _posDM_Level);

        private int _posML_Level;
        public int PosML_Level { get => _posML_Level; set { if (SetField(ref _posML_Level, value)) { OnPropertyChanged(nameof(PosML)); OnPropertyChanged(nameof(PosML_Background)); OnPropertyChanged(nameof(PosML_Border)); OnPropertyChanged(nameof(PosML_Foreground)); OnPropertyChanged(nameof(PosML_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosML { get => _posML_Level > 0; set => PosML_Level = value ? (_posML_Level == 0 ? 1 : _posML_Level) : 0; }
        public SolidColorBrush PosML_Background => GetPositionBg(_posML_Level);
        public SolidColorBrush PosML_Border => GetPositionBorder(_posML_Level);
        public SolidColorBrush PosML_Foreground => GetPositionFg(_posML_Level);
        public string PosML_Tooltip => GetPositionTooltip("ML (Midfielder Left)", _posML_Level);

        private int _posMC_Level;
        public int PosMC_Level { get => _posMC_Level; set { if (SetField(ref _posMC_Level, value)) { OnPropertyChanged(nameof(PosMC)); OnPropertyChanged(nameof(PosMC_Background)); OnPropertyChanged(nameof(PosMC_Border)); OnPropertyChanged(nameof(PosMC_Foreground)); OnPropertyChanged(nameof(PosMC_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosMC { get => _posMC_Level > 0; set => PosMC_Level = value ? (_posMC_Level == 0 ? 1 : _posMC_Level) : 0; }
        public SolidColorBrush PosMC_Background => GetPositionBg(_posMC_Level);
        public SolidColorBrush PosMC_Border => GetPositionBorder(_posMC_Level);
        public SolidColorBrush PosMC_Foreground => GetPositionFg(_posMC_Level);
        public string PosMC_Tooltip => GetPositionTooltip("MC (Midfielder Central)", _posMC_Level);

        private int _posMR_Level;
        public int PosMR_Level { get => _posMR_Level; set { if (SetField(ref _posMR_Level, value)) { OnPropertyChanged(nameof(PosMR)); OnPropertyChanged(nameof(PosMR_Background)); OnPropertyChanged(nameof(PosMR_Border)); OnPropertyChanged(nameof(PosMR_Foreground)); OnPropertyChanged(nameof(PosMR_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosMR { get => _posMR_Level > 0; set => PosMR_Level = value ? (_posMR_Level == 0 ? 1 : _posMR_Level) : 0; }
        public SolidColorBrush PosMR_Background => GetPositionBg(_posMR_Level);
        public SolidColorBrush PosMR_Border => GetPositionBorder(_posMR_Level);
        public SolidColorBrush PosMR_Foreground => GetPositionFg(_posMR_Level);
        public string PosMR_Tooltip => GetPositionTooltip("MR (Midfielder Right)", _posMR_Level);

        private int _posAML_Level;
        public int PosAML_Level { get => _posAML_Level; set { if (SetField(ref _posAML_Level, value)) { OnPropertyChanged(nameof(PosAML)); OnPropertyChanged(nameof(PosAML_Background)); OnPropertyChanged(nameof(PosAML_Border)); OnPropertyChanged(nameof(PosAML_Foreground)); OnPropertyChanged(nameof(PosAML_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosAML { get => _posAML_Level > 0; set => PosAML_Level = value ? (_posAML_Level == 0 ? 1 : _posAML_Level) : 0; }
        public SolidColorBrush PosAML_Background => GetPositionBg(_posAML_Level);
        public SolidColorBrush PosAML_Border => GetPositionBorder(_posAML_Level);
        public SolidColorBrush PosAML_Foreground => GetPositionFg(_posAML_Level);
        public string PosAML_Tooltip => GetPositionTooltip("AML (Attacking Midfielder Left)", _posAML_Level);

        private int _posAMC_Level;
        public int PosAMC_Level { get => _posAMC_Level; set { if (SetField(ref _posAMC_Level, value)) { OnPropertyChanged(nameof(PosAMC)); OnPropertyChanged(nameof(PosAMC_Background)); OnPropertyChanged(nameof(PosAMC_Border)); OnPropertyChanged(nameof(PosAMC_Foreground)); OnPropertyChanged(nameof(PosAMC_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosAMC { get => _posAMC_Level > 0; set => PosAMC_Level = value ? (_posAMC_Level == 0 ? 1 : _posAMC_Level) : 0; }
        public SolidColorBrush PosAMC_Background => GetPositionBg(_posAMC_Level);
        public SolidColorBrush PosAMC_Border => GetPositionBorder(_posAMC_Level);
        public SolidColorBrush PosAMC_Foreground => GetPositionFg(_posAMC_Level);
        public string PosAMC_Tooltip => GetPositionTooltip("AMC (Attacking Midfielder Central)", _posAMC_Level);

        private int _posAMR_Level;
        public int PosAMR_Level { get => _posAMR_Level; set { if (SetField(ref _posAMR_Level, value)) { OnPropertyChanged(nameof(PosAMR)); OnPropertyChanged(nameof(PosAMR_Background)); OnPropertyChanged(nameof(PosAMR_Border)); OnPropertyChanged(nameof(PosAMR_Foreground)); OnPropertyChanged(nameof(PosAMR_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosAMR { get => _posAMR_Level > 0; set => PosAMR_Level = value ? (_posAMR_Level == 0 ? 1 : _posAMR_Level) : 0; }
        public SolidColorBrush PosAMR_Background => GetPositionBg(_posAMR_Level);
        public SolidColorBrush PosAMR_Border => GetPositionBorder(_posAMR_Level);
        public SolidColorBrush PosAMR_Foreground => GetPositionFg(_posAMR_Level);
        public string PosAMR_Tooltip => GetPositionTooltip("AMR (Attacking Midfielder Right)", _posAMR_Level);

        private int _posST_Level;
        public int PosST_Level { get => _posST_Level; set { if (SetField(ref _posST_Level, value)) { OnPropertyChanged(nameof(PosST)); OnPropertyChanged(nameof(PosST_Background)); OnPropertyChanged(nameof(PosST_Border)); OnPropertyChanged(nameof(PosST_Foreground)); OnPropertyChanged(nameof(PosST_Tooltip)); OnPropertyChanged(nameof(HasPitchPositionFilter)); } } 
        }
        public bool PosST { get => _posST_Level > 0; set => PosST_Level = value ? (_posST_Level == 0 ? 1 : _posST_Level) : 0; }
        public SolidColorBrush PosST_Background => GetPositionBg(_posST_Level);
        public SolidColorBrush PosST_Border => GetPositionBorder(_posST_Level);
        public SolidColorBrush PosST_Foreground => GetPositionFg(_posST_Level);
        public string PosST_Tooltip => GetPositionTooltip("ST (Striker)", _posST_Level);

        /// <summary>
        /// Starts true, and ResetAllFilters puts it back to true rather than to false.
        /// </summary>
        private bool _posAtLeast = true;
        public bool PosAtLeast { get => _posAtLeast; set => SetField(ref _posAtLeast, value); }

        /// <summary>
        /// Computed from the twelve level fields rather than stored, so the view re-reads it only
        /// when a level setter raises its name. It is true as soon as any level is non-zero,
        /// whether 1 or 2.
        /// </summary>
        public bool HasPitchPositionFilter =>
            _posGK_Level > 0 || _posDL_Level > 0 || _posDC_Level > 0 || _posDR_Level > 0 || _posDM_Level > 0 ||
            _posML_Level > 0 || _posMC_Level > 0 || _posMR_Level > 0 || _posAML_Level > 0 || _posAMC_Level > 0 ||
            _posAMR_Level > 0 || _posST_Level > 0;

        /// <summary>
        /// Advances one position's level from 0 to 1 to 2 and back to 0, going through the property
        /// so every dependent notification fires. Example: PosMC_Level 2 becomes (2 + 1) % 3 = 0.
        /// The code is upper-cased first, so mc and MC act alike. An unknown code matches no case
        /// and changes nothing, and a null argument throws on ToUpperInvariant.
        /// </summary>
        public void CyclePosition(string pos)
        {
            string up = pos.ToUpperInvariant();
            switch (up)
            {
                // Reads through the property and writes back through it, so the notifications stay
                // in the setter. The modulo also brings a stored level outside 0 to 2 back into
                // range: 5 becomes (5 + 1) % 3 = 0.
                case "GK": PosGK_Level = (PosGK_Level + 1) % 3; break;
                case "DL": PosDL_Level = (PosDL_Level + 1) % 3; break;
                case "DC": PosDC_Level = (PosDC_Level + 1) % 3; break;
                case "DR": PosDR_Level = (PosDR_Level + 1) % 3; break;
                case "DM": PosDM_Level = (PosDM_Level + 1) % 3; break;
                case "ML": PosML_Level = (PosML_Level + 1) % 3; break;
                case "MC": PosMC_Level = (PosMC_Level + 1) % 3; break;
                case "MR": PosMR_Level = (PosMR_Level + 1) % 3; break;
                case "AML": PosAML_Level = (PosAML_Level + 1) % 3; break;
                case "AMC": PosAMC_Level = (PosAMC_Level + 1) % 3; break;
                case "AMR": PosAMR_Level = (PosAMR_Level + 1) % 3; break;
                case "ST": PosST_Level = (PosST_Level + 1) % 3; break;
            }
        }

        /// <summary>
        /// Sets one position to level 0, matching codes case-insensitively as CyclePosition does.
        /// Unknown codes are ignored and null throws. A position already at 0 raises no
        /// notifications, because SetField sees no change.
        /// </summary>
        public void ResetPosition(string pos)
        {
            string up = pos.ToUpperInvariant();
            switch (up)
            {
                case "GK": PosGK_Level = 0; break;
                case "DL": PosDL_Level = 0; break;
                case "DC": PosDC_Level = 0; break;
                case "DR": PosDR_Level = 0; break;
                case "DM": PosDM_Level = 0; break;
                case "ML": PosML_Level = 0; break;
                case "MC": PosMC_Level = 0; break;
                case "MR": PosMR_Level = 0; break;
                case "AML": PosAML_Level = 0; break;
                case "AMC": PosAMC_Level = 0; break;
                case "AMR": PosAMR_Level = 0; break;
                case "ST": PosST_Level = 0; break;
            }
        }

        /// <summary>
        /// Clears every position through its setter, so each position that changes raises its own
        /// notifications, including HasPitchPositionFilter. Positions already at 0 stay silent.
        /// </summary>
        public void ClearAllPositions()
        {
            PosGK_Level = 0;
            PosDL_Level = 0;
            PosDC_Level = 0;
            PosDR_Level = 0;
            PosDM_Level = 0;
            PosML_Level = 0;
            PosMC_Level = 0;
            PosMR_Level = 0;
            PosAML_Level = 0;
            PosAMC_Level = 0;
            PosAMR_Level = 0;
            PosST_Level = 0;
        }

        /// <summary>
        /// False, the default, means any-match, and ResetAllFilters sets it back to false.
        /// PreferredMovesMatchAny is its negation, so only this field holds the choice.
        /// </summary>
        private bool _preferredMovesMatchAll;
        public bool PreferredMovesMatchAll
        {
            get => _preferredMovesMatchAll;
            // Any is derived from this field, so its change must be raised here for the paired
            // radio button to update.
            set { if (SetField(ref _preferredMovesMatchAll, value)) { OnPropertyChanged(nameof(PreferredMovesMatchAny)); } }
        }

        /// <summary>
        /// Setting true clears MatchAll; setting false leaves MatchAll untouched, so the All option
        /// is chosen through PreferredMovesMatchAll. Both names are raised on every set, changed or
        /// not. Bound controls therefore re-read the real state even after a radio button writes
        /// false.
        /// </summary>
        public bool PreferredMovesMatchAny
        {
            get => !_preferredMovesMatchAll;
            set
            {
                if (value)
                {
                    PreferredMovesMatchAll = false;
                }
                OnPropertyChanged(nameof(PreferredMovesMatchAny));
                OnPropertyChanged(nameof(PreferredMovesMatchAll));
            }
        }

        /// <summary>
        /// Filled once in the constructor and never replaced. Traits are edited in place through
        /// IsActive and IsVisible, and the get-only property keeps one instance for bindings.
        /// </summary>
        public ObservableCollection<PlayerTraitFilterItem> PreferredMovesList { get; } = new ObservableCollection<PlayerTraitFilterItem>();

        /// <summary>
        /// Each group is a lazy query over PreferredMovesList that runs again on every read, with
        /// an exact, case-sensitive category match. A trait whose Category matches none of these
        /// five strings appears in no group. The groups raise no notifications of their own.
        /// </summary>
        public IEnumerable<PlayerTraitFilterItem> MovementTraits => PreferredMovesList.Where(t => t.Category == "Movement & Positioning");
        public IEnumerable<PlayerTraitFilterItem> PassingTraits => PreferredMovesList.Where(t => t.Category == "Passing & Technique");
        public IEnumerable<PlayerTraitFilterItem> ShootingTraits => PreferredMovesList.Where(t => t.Category == "Shooting & Finishing");
        public IEnumerable<PlayerTraitFilterItem> DribblingTraits => PreferredMovesList.Where(t => t.Category == "Dribbling & Skill");
        public IEnumerable<PlayerTraitFilterItem> DefendingTraits => PreferredMovesList.Where(t => t.Category == "Defending & Mentality");

        /// <summary>
        /// Starts empty, so at start-up no trait is hidden by search.
        /// </summary>
        private string _preferredMovesSearchText = string.Empty;
        public string PreferredMovesSearchText
        {
            get => _preferredMovesSearchText;
            // Visibility is recomputed only on a real text change, so setting an already empty
            // text again does not rerun the filter.
            set { if (SetField(ref _preferredMovesSearchText, value)) { FilterPreferredMovesList(); } }
        }

        /// <summary>
        /// Computed on each read. The bulk methods below raise its name after their changes, but a
        /// single IsActive change made elsewhere raises nothing here.
        /// </summary>
        public bool HasActivePreferredMoveFilters => PreferredMovesList.Any(t => t.IsActive);

        /// <summary>
        /// Sets IsVisible on every trait from the trimmed search text and never touches IsActive,
        /// so hidden traits keep their selection. A null text counts as empty.
        /// </summary>
        private void FilterPreferredMovesList()
        {
            string query = _preferredMovesSearchText?.Trim() ?? string.Empty;
            foreach (var trait in PreferredMovesList)
            {
                // Empty text shows all traits. Otherwise a case-insensitive substring match on
                // either the name or the category is enough. Example: the query pass shows every
                // trait in Passing & Technique through its category, plus any trait elsewhere
                // whose name contains pass.
                trait.IsVisible = string.IsNullOrEmpty(query) || 
                                  trait.Name.Contains(query, StringComparison.OrdinalIgnoreCase) || 
                                  trait.Category.Contains(query, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Clears every trait, visible or hidden, unlike SelectAllPreferredMoves, which reaches
        /// only visible ones.
        /// </summary>
        public void ClearAllPreferredMoves()
        {
            foreach (var trait in PreferredMovesList)
            {
                trait.IsActive = false;
            }
            // HasActivePreferredMoveFilters is computed, so this explicit raise is what lets bound
            // views see the bulk change.
            OnPropertyChanged(nameof(HasActivePreferredMoveFilters));
        }

        /// <summary>
        /// Activates only the traits currently visible, so after a search it selects just the
        /// matches. Traits hidden by the search keep their previous state.
        /// </summary>
        public void SelectAllPreferredMoves()
        {
            foreach (var trait in PreferredMovesList)
            {
                if (trait.IsVisible)
                {
                    trait.IsActive = true;
                }
            }
            OnPropertyChanged(nameof(HasActivePreferredMoveFilters));
        }

        /// <summary>
        /// Created by the property initializer before the constructor body runs, so it already
        /// exists when InitializePlayerCriteria adds criteria to it.
        /// </summary>
        public FilterEngine<Player> PlayerEngine { get; } = new FilterEngine<Player>();
        /// <summary>
        /// Each criterion property is declared null! and assigned once in InitializePlayerCriteria.
        /// The private setter keeps reassignment inside this class, and the view binds to these
        /// instances directly.
        /// </summary>
        public TextFilterCriterion<Player> PlayerName { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerAge { get; private set; } = null!;
        public TextFilterCriterion<Player> PlayerNationality { get; private set; } = null!;
        public TriStateFilterCriterion<Player> PlayerEuNational { get; private set; } = null!;
        public TriStateFilterCriterion<Player> PlayerRegen { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerCaps { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerGoals { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerHeight { get; private set; } = null!;
        public TextFilterCriterion<Player> PlayerTeam { get; private set; } = null!;
        public TriStateFilterCriterion<Player> PlayerWonderkid { get; private set; } = null!;
        public TriStateFilterCriterion<Player> PlayerNonEuItaly { get; private set; } = null!;
        public TriStateFilterCriterion<Player> PlayerFemale { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerHomeRep { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerCurrentRep { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerWorldRep { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerCa { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerPa { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerPaCaDiff { get; private set; } = null!;
        public RangeFilterCriterion<Player, long> PlayerWage { get; private set; } = null!;
        public RangeFilterCriterion<Player, long> PlayerAskingPrice { get; private set; } = null!;
        public RangeFilterCriterion<Player, long> PlayerMinFeeRelease { get; private set; } = null!;
        public RangeFilterCriterion<Player, long> PlayerNonPromotionRelease { get; private set; } = null!;
        public RangeFilterCriterion<Player, long> PlayerRelegationRelease { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerPromotionWageRise { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerRelegationWageDrop { get; private set; } = null!;
        public RangeFilterCriterion<Player, int> PlayerYearlyWageRise { get; private set; } = null!;

        public RangeFilterCriterion<Player, byte> PlayerCorners { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerCrossing { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerDribbling { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerFinishing { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerFirstTouch { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerFreeKicks { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerHeading { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerLongShots { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerLongThrows { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerMarking { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerPassing { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerPenaltyTaking { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerTackling { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerTechnique { get; private set; } = null!;

        public RangeFilterCriterion<Player, byte> PlayerAerialReach { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerCommandOfArea { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerCommunication { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerEccentricity { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerHandling { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerKicking { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerOneOnOnes { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerReflexes { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerRushingOut { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerTendencyToPunch { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerThrowing { get; private set; } = null!;

        public RangeFilterCriterion<Player, byte> PlayerAggression { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerAnticipation { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerBravery { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerComposure { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerConcentration { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerDecisions { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerDetermination { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerFlair { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerLeadership { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerOffTheBall { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerPositioning { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerTeamwork { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerVision { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerWorkRate { get; private set; } = null!;

        public RangeFilterCriterion<Player, byte> PlayerAcceleration { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerAgility { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerBalance { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerJumpingReach { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerNaturalFitness { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerPace { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerStamina { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerStrength { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerConsistency { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerDirtiness { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerImportantMatches { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerInjuryProneness { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerVersatility { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerAdaptability { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerAmbition { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerLoyalty { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerPressure { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerProfessionalism { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerSportsmanship { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerTemperament { get; private set; } = null!;
        public RangeFilterCriterion<Player, byte> PlayerControversy { get; private set; } = null!;

        /// <summary>
        /// Creates each player criterion with a display label and a selector over Player, then
        /// registers all of them with PlayerEngine. Range criteria also get slider bounds and
        /// layout sizes. Money and percentage criteria take a unit symbol as their last argument.
        /// </summary>
        private void InitializePlayerCriteria()
        {
            PlayerName = new TextFilterCriterion<Player>("Name", p => p.Name);
            // minRange and maxRange bound the slider, here 0 to 100. sliderColumnOffset and
            // inputColumnWidth are layout sizes: 130 and 48 for most rows, and larger for the
            // longer labels and money inputs further down.
            PlayerAge = new RangeFilterCriterion<Player, int>("Age", p => p.Age, minRange: 0, maxRange: 100, sliderColumnOffset: 130, inputColumnWidth: 48);
            // Text criteria take a selector that returns the text to match; here it is the
            // player's Nationalities value.
            PlayerNationality = new TextFilterCriterion<Player>("Nationality", p => p.Nationalities);
            PlayerEuNational = new TriStateFilterCriterion<Player>("EU National", p => true);
            // Tri-state criteria take a predicate on Player rather than a value selector. Here the
            // result is a plain comparison of Uid against a fixed threshold.
            PlayerRegen = new TriStateFilterCriterion<Player>("Regen", p => p.Uid > 2000000000);
            PlayerCaps = new RangeFilterCriterion<Player, int>("Caps", p => p.Caps, minRange: 0, maxRange: 200, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerGoals = new RangeFilterCriterion<Player, int>("Goals", p => p.Goals, minRange: 0, maxRange: 200, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerHeight = new RangeFilterCriterion<Player, int>("Height", p => p.Height, minRange: 0, maxRange: 300, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerTeam = new TextFilterCriterion<Player>("Team", p => p.Club);
            // The predicate needs both conditions. Age 19 with Pa 165 gives true; Age 21 with Pa
            // 180, or Age 18 with Pa 150, gives false.
            PlayerWonderkid = new TriStateFilterCriterion<Player>("Wonder Kid", p => p.Age <= 20 && p.Pa >= 160);
            PlayerNonEuItaly = new TriStateFilterCriterion<Player>("Non-EU Italy", p => false);
            PlayerFemale = new TriStateFilterCriterion<Player>("Female", p => p.IsFemale);
            PlayerHomeRep = new RangeFilterCriterion<Player, int>("Home", p => p.Ca * 40, minRange: 0, maxRange: 10000, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerCurrentRep = new RangeFilterCriterion<Player, int>("Current", p => p.Ca * 40, minRange: 0, maxRange: 10000, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerWorldRep = new RangeFilterCriterion<Player, int>("World", p => p.Ca * 40, minRange: 0, maxRange: 10000, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerCa = new RangeFilterCriterion<Player, int>("CA", p => p.Ca, minRange: 0, maxRange: 200, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerPa = new RangeFilterCriterion<Player, int>("PA", p => p.Pa, minRange: 0, maxRange: 200, sliderColumnOffset: 130, inputColumnWidth: 48);
            // The difference is clamped at zero, so a player whose Pa is below Ca counts as 0
            // rather than as a negative value. Example: Pa 170 and Ca 120 give 50, and Pa 140 and
            // Ca 150 give 0. The slider range matches CA and PA at 0 to 200.
            PlayerPaCaDiff = new RangeFilterCriterion<Player, int>("Difference", p => Math.Max(0, p.Pa - p.Ca), minRange: 0, maxRange: 200, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerWage = new RangeFilterCriterion<Player, long>("Wages", p => 0, minRange: 0, maxRange: 50000000, sliderColumnOffset: 130, inputColumnWidth: 80, "£");
            // Money criteria use long values with the currency symbol as the last argument; Asking
            // Price spans 0 to 500000000. The 80 input width leaves room for these larger figures.
            PlayerAskingPrice = new RangeFilterCriterion<Player, long>("Asking Price", p => p.AskingPrice, minRange: 0, maxRange: 500000000, sliderColumnOffset: 130, inputColumnWidth: 80, "£");
            PlayerMinFeeRelease = new RangeFilterCriterion<Player, long>("Minimum Fee Release", p => 0, minRange: 0, maxRange: 1000000000, sliderColumnOffset: 140, inputColumnWidth: 80, "£");
            PlayerNonPromotionRelease = new RangeFilterCriterion<Player, long>("Non Promotion Release", p => 0, minRange: 0, maxRange: 1000000000, sliderColumnOffset: 140, inputColumnWidth: 80, "£");
            PlayerRelegationRelease = new RangeFilterCriterion<Player, long>("Relegation Release", p => 0, minRange: 0, maxRange: 1000000000, sliderColumnOffset: 140, inputColumnWidth: 80, "£");
            PlayerPromotionWageRise = new RangeFilterCriterion<Player, int>("Promotion Wage Rise", p => 0, minRange: 0, maxRange: 100, sliderColumnOffset: 140, inputColumnWidth: 48, "%");
            PlayerRelegationWageDrop = new RangeFilterCriterion<Player, int>("Relegation Wage Drop", p => 0, minRange: 0, maxRange: 100, sliderColumnOffset: 140, inputColumnWidth: 48, "%");
            PlayerYearlyWageRise = new RangeFilterCriterion<Player, int>("Yearly Wage Rise", p => 0, minRange: 0, maxRange: 100, sliderColumnOffset: 140, inputColumnWidth: 48, "%");

            // Technical attributes are read through ReadScaledAttribute, each with its own numeric
            // argument, and share the 0 to 20 byte range. The arguments do not follow label order,
            // so each line must keep its own number when rows are moved or copied.
            PlayerCorners = new RangeFilterCriterion<Player, byte>("Corners", p => p.ReadScaledAttribute(378), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerCrossing = new RangeFilterCriterion<Player, byte>("Crossing", p => p.ReadScaledAttribute(351), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerDribbling = new RangeFilterCriterion<Player, byte>("Dribbling", p => p.ReadScaledAttribute(352), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerFinishing = new RangeFilterCriterion<Player, byte>("Finishing", p => p.ReadScaledAttribute(353), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerFirstTouch = new RangeFilterCriterion<Player, byte>("First Touch", p => p.ReadScaledAttribute(373), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerFreeKicks = new RangeFilterCriterion<Player, byte>("Freekicks", p => p.ReadScaledAttribute(386), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerHeading = new RangeFilterCriterion<Player, byte>("Heading", p => p.ReadScaledAttribute(354), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerLongShots = new RangeFilterCriterion<Player, byte>("Long Shots", p => p.ReadScaledAttribute(355), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerLongThrows = new RangeFilterCriterion<Player, byte>("Longthrows", p => p.ReadScaledAttribute(381), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerMarking = new RangeFilterCriterion<Player, byte>("Marking", p => p.ReadScaledAttribute(356), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerPassing = new RangeFilterCriterion<Player, byte>("Passing", p => p.ReadScaledAttribute(358), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerPenaltyTaking = new RangeFilterCriterion<Player, byte>("Penalty Taking", p => p.ReadScaledAttribute(359), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerTackling = new RangeFilterCriterion<Player, byte>("Tackling", p => p.ReadScaledAttribute(360), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerTechnique = new RangeFilterCriterion<Player, byte>("Technique", p => p.ReadScaledAttribute(374), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);

            // Goalkeeping attributes use the same ReadScaledAttribute pattern and 0 to 20 range as
            // the technical block.
            PlayerAerialReach = new RangeFilterCriterion<Player, byte>("Aerial Ability", p => p.ReadScaledAttribute(363), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerCommandOfArea = new RangeFilterCriterion<Player, byte>("Command of Area", p => p.ReadScaledAttribute(364), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerCommunication = new RangeFilterCriterion<Player, byte>("Communication", p => p.ReadScaledAttribute(365), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerEccentricity = new RangeFilterCriterion<Player, byte>("Eccentricity", p => p.ReadScaledAttribute(382), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerHandling = new RangeFilterCriterion<Player, byte>("Handling", p => p.ReadScaledAttribute(362), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerKicking = new RangeFilterCriterion<Player, byte>("Kicking", p => p.ReadScaledAttribute(366), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerOneOnOnes = new RangeFilterCriterion<Player, byte>("One on Ones", p => p.ReadScaledAttribute(370), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerReflexes = new RangeFilterCriterion<Player, byte>("Reflexes", p => p.ReadScaledAttribute(372), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerRushingOut = new RangeFilterCriterion<Player, byte>("Rushing Out", p => p.ReadScaledAttribute(383), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerTendencyToPunch = new RangeFilterCriterion<Player, byte>("Tendency to Punch", p => p.ReadScaledAttribute(384), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerThrowing = new RangeFilterCriterion<Player, byte>("Throwing", p => p.ReadScaledAttribute(367), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);

            // Mental attributes use the same reader and range. Their arguments are interleaved
            // with those of the other blocks, so a number alone does not show which block a line
            // belongs to.
            PlayerAggression = new RangeFilterCriterion<Player, byte>("Aggression", p => p.ReadScaledAttribute(396), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerAnticipation = new RangeFilterCriterion<Player, byte>("Anticipation", p => p.ReadScaledAttribute(368), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerBravery = new RangeFilterCriterion<Player, byte>("Bravery", p => p.ReadScaledAttribute(394), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerComposure = new RangeFilterCriterion<Player, byte>("Composure", p => p.ReadScaledAttribute(403), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerConcentration = new RangeFilterCriterion<Player, byte>("Concentration", p => p.ReadScaledAttribute(404), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerDecisions = new RangeFilterCriterion<Player, byte>("Decisions", p => p.ReadScaledAttribute(369), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerDetermination = new RangeFilterCriterion<Player, byte>("Determination", p => p.ReadScaledAttribute(402), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerFlair = new RangeFilterCriterion<Player, byte>("Flair", p => p.ReadScaledAttribute(377), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerLeadership = new RangeFilterCriterion<Player, byte>("Leadership", p => p.ReadScaledAttribute(391), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerOffTheBall = new RangeFilterCriterion<Player, byte>("Off The Ball", p => p.ReadScaledAttribute(357), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerPositioning = new RangeFilterCriterion<Player, byte>("Positioning", p => p.ReadScaledAttribute(371), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerTeamwork = new RangeFilterCriterion<Player, byte>("Teamwork", p => p.ReadScaledAttribute(379), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerVision = new RangeFilterCriterion<Player, byte>("Vision", p => p.ReadScaledAttribute(361), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerWorkRate = new RangeFilterCriterion<Player, byte>("Work Rate", p => p.ReadScaledAttribute(380), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);

            // The physical block, and the rows from Consistency to Versatility that follow it,
            // still read through ReadScaledAttribute with the same range.
            PlayerAcceleration = new RangeFilterCriterion<Player, byte>("Acceleration", p => p.ReadScaledAttribute(385), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerAgility = new RangeFilterCriterion<Player, byte>("Agility", p => p.ReadScaledAttribute(397), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerBalance = new RangeFilterCriterion<Player, byte>("Balance", p => p.ReadScaledAttribute(393), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerJumpingReach = new RangeFilterCriterion<Player, byte>("Jumping Reach", p => p.ReadScaledAttribute(390), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerNaturalFitness = new RangeFilterCriterion<Player, byte>("Natural Fitness", p => p.ReadScaledAttribute(401), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerPace = new RangeFilterCriterion<Player, byte>("Pace", p => p.ReadScaledAttribute(389), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerStamina = new RangeFilterCriterion<Player, byte>("Stamina", p => p.ReadScaledAttribute(388), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerStrength = new RangeFilterCriterion<Player, byte>("Strength", p => p.ReadScaledAttribute(387), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerConsistency = new RangeFilterCriterion<Player, byte>("Consistency", p => p.ReadScaledAttribute(395), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerDirtiness = new RangeFilterCriterion<Player, byte>("Dirtiness", p => p.ReadScaledAttribute(392), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerImportantMatches = new RangeFilterCriterion<Player, byte>("Important Matches", p => p.ReadScaledAttribute(398), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerInjuryProneness = new RangeFilterCriterion<Player, byte>("Injury Proneness", p => p.ReadScaledAttribute(399), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerVersatility = new RangeFilterCriterion<Player, byte>("Versatility", p => p.ReadScaledAttribute(400), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);

            // These eight rows switch to ReadRawAttribute with consecutive arguments 760 to 767.
            // Their values come through a different reader from the scaled attributes above, while
            // the slider keeps the same 0 to 20 range.
            PlayerAdaptability = new RangeFilterCriterion<Player, byte>("Adaptability", p => p.ReadRawAttribute(760), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerAmbition = new RangeFilterCriterion<Player, byte>("Ambition", p => p.ReadRawAttribute(761), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerLoyalty = new RangeFilterCriterion<Player, byte>("Loyalty", p => p.ReadRawAttribute(762), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerPressure = new RangeFilterCriterion<Player, byte>("Pressure", p => p.ReadRawAttribute(763), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerProfessionalism = new RangeFilterCriterion<Player, byte>("Professionalism", p => p.ReadRawAttribute(764), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerSportsmanship = new RangeFilterCriterion<Player, byte>("Sportsmanship", p => p.ReadRawAttribute(765), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerTemperament = new RangeFilterCriterion<Player, byte>("Temperament", p => p.ReadRawAttribute(766), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            PlayerControversy = new RangeFilterCriterion<Player, byte>("Controversy", p => p.ReadRawAttribute(767), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);

            // Registration follows declaration order. A new criterion needs its property, a
            // construction line above and an AddCriterion call here, or it will not be part of
            // PlayerEngine.
            PlayerEngine.AddCriterion(PlayerName); PlayerEngine.AddCriterion(PlayerAge); PlayerEngine.AddCriterion(PlayerNationality);
            PlayerEngine.AddCriterion(PlayerEuNational); PlayerEngine.AddCriterion(PlayerRegen); PlayerEngine.AddCriterion(PlayerCaps);
            PlayerEngine.AddCriterion(PlayerGoals); PlayerEngine.AddCriterion(PlayerHeight); PlayerEngine.AddCriterion(PlayerTeam);
            PlayerEngine.AddCriterion(PlayerWonderkid); PlayerEngine.AddCriterion(PlayerNonEuItaly); PlayerEngine.AddCriterion(PlayerFemale);
            PlayerEngine.AddCriterion(PlayerHomeRep); PlayerEngine.AddCriterion(PlayerCurrentRep); PlayerEngine.AddCriterion(PlayerWorldRep);
            PlayerEngine.AddCriterion(PlayerCa); PlayerEngine.AddCriterion(PlayerPa); PlayerEngine.AddCriterion(PlayerPaCaDiff);
            PlayerEngine.AddCriterion(PlayerWage); PlayerEngine.AddCriterion(PlayerAskingPrice); PlayerEngine.AddCriterion(PlayerMinFeeRelease);
            PlayerEngine.AddCriterion(PlayerNonPromotionRelease); PlayerEngine.AddCriterion(PlayerRelegationRelease); PlayerEngine.AddCriterion(PlayerPromotionWageRise);
            PlayerEngine.AddCriterion(PlayerRelegationWageDrop); PlayerEngine.AddCriterion(PlayerYearlyWageRise);
            PlayerEngine.AddCriterion(PlayerCorners); PlayerEngine.AddCriterion(PlayerCrossing); PlayerEngine.AddCriterion(PlayerDribbling);
            PlayerEngine.AddCriterion(PlayerFinishing); PlayerEngine.AddCriterion(PlayerFirstTouch); PlayerEngine.AddCriterion(PlayerFreeKicks);
            PlayerEngine.AddCriterion(PlayerHeading); PlayerEngine.AddCriterion(PlayerLongShots); PlayerEngine.AddCriterion(PlayerLongThrows);
            PlayerEngine.AddCriterion(PlayerMarking); PlayerEngine.AddCriterion(PlayerPassing); PlayerEngine.AddCriterion(PlayerPenaltyTaking);
            PlayerEngine.AddCriterion(PlayerTackling); PlayerEngine.AddCriterion(PlayerTechnique);
            PlayerEngine.AddCriterion(PlayerAerialReach); PlayerEngine.AddCriterion(PlayerCommandOfArea); PlayerEngine.AddCriterion(PlayerCommunication);
            PlayerEngine.AddCriterion(PlayerEccentricity); PlayerEngine.AddCriterion(PlayerHandling); PlayerEngine.AddCriterion(PlayerKicking);
            PlayerEngine.AddCriterion(PlayerOneOnOnes); PlayerEngine.AddCriterion(PlayerReflexes); PlayerEngine.AddCriterion(PlayerRushingOut);
            PlayerEngine.AddCriterion(PlayerTendencyToPunch); PlayerEngine.AddCriterion(PlayerThrowing);
            PlayerEngine.AddCriterion(PlayerAggression); PlayerEngine.AddCriterion(PlayerAnticipation); PlayerEngine.AddCriterion(PlayerBravery);
            PlayerEngine.AddCriterion(PlayerComposure); PlayerEngine.AddCriterion(PlayerConcentration); PlayerEngine.AddCriterion(PlayerDecisions);
            PlayerEngine.AddCriterion(PlayerDetermination); PlayerEngine.AddCriterion(PlayerFlair); PlayerEngine.AddCriterion(PlayerLeadership);
            PlayerEngine.AddCriterion(PlayerOffTheBall); PlayerEngine.AddCriterion(PlayerPositioning); PlayerEngine.AddCriterion(PlayerTeamwork);
            PlayerEngine.AddCriterion(PlayerVision); PlayerEngine.AddCriterion(PlayerWorkRate);
            PlayerEngine.AddCriterion(PlayerAcceleration); PlayerEngine.AddCriterion(PlayerAgility); PlayerEngine.AddCriterion(PlayerBalance);
            PlayerEngine.AddCriterion(PlayerJumpingReach); PlayerEngine.AddCriterion(PlayerNaturalFitness); PlayerEngine.AddCriterion(PlayerPace);
            PlayerEngine.AddCriterion(PlayerStamina); PlayerEngine.AddCriterion(PlayerStrength);
            PlayerEngine.AddCriterion(PlayerConsistency); PlayerEngine.AddCriterion(PlayerDirtiness); PlayerEngine.AddCriterion(PlayerImportantMatches);
            PlayerEngine.AddCriterion(PlayerInjuryProneness); PlayerEngine.AddCriterion(PlayerVersatility);
            PlayerEngine.AddCriterion(PlayerAdaptability); PlayerEngine.AddCriterion(PlayerAmbition); PlayerEngine.AddCriterion(PlayerLoyalty);
            PlayerEngine.AddCriterion(PlayerPressure); PlayerEngine.AddCriterion(PlayerProfessionalism); PlayerEngine.AddCriterion(PlayerSportsmanship);
            PlayerEngine.AddCriterion(PlayerTemperament); PlayerEngine.AddCriterion(PlayerControversy);
        }

        /// <summary>
        /// Filled by InitializeCoachCriteria. Like PlayerEngine, it is created by its property
        /// initializer before the constructor body runs.
        /// </summary>
        public FilterEngine<StaffMember> StaffEngine { get; } = new FilterEngine<StaffMember>();
        public TextFilterCriterion<StaffMember> StaffName { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, int> StaffAge { get; private set; } = null!;
        public TextFilterCriterion<StaffMember> StaffNationality { get; private set; } = null!;
        public TextFilterCriterion<StaffMember> StaffClub { get; private set; } = null!;
        public TextFilterCriterion<StaffMember> StaffRole { get; private set; } = null!;
        public TextFilterCriterion<StaffMember> StaffLicense { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, int> StaffCa { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, int> StaffPa { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, int> StaffPaCaDiff { get; private set; } = null!;
        public TriStateFilterCriterion<StaffMember> StaffFemale { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffAttacking { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffDefending { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffFitness { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffGoalkeeping { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffPossession { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffTactical { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffTechnical { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffPeopleManagement { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffYoungsters { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffSetPieces { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffDetermination { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffJudgingCa { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffJudgingPa { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffAuthority { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffMotivating { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffPhysiotherapy { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffTacticalKnowledge { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffSportsScience { get; private set; } = null!;
        public RangeFilterCriterion<StaffMember, byte> StaffAnalysingData { get; private set; } = null!;

        /// <summary>
        /// Builds the staff criteria the same way as the player ones: text criteria for names and
        /// descriptive fields, and 0 to 200 ranges for CA and PA. Attributes read through
        /// ReadStaffAttribute get 0 to 20 ranges. All of them are then registered with StaffEngine.
        /// </summary>
        private void InitializeCoachCriteria()
        {
            StaffName = new TextFilterCriterion<StaffMember>("Name", s => s.FullName);
            StaffAge = new RangeFilterCriterion<StaffMember, int>("Age", s => s.Age, minRange: 0, maxRange: 100, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffNationality = new TextFilterCriterion<StaffMember>("Nationality", s => s.Nationality);
            StaffClub = new TextFilterCriterion<StaffMember>("Club", s => s.ClubName);
            StaffRole = new TextFilterCriterion<StaffMember>("Role", s => s.Role);
            StaffLicense = new TextFilterCriterion<StaffMember>("License", s => s.CoachingLicense);
            StaffCa = new RangeFilterCriterion<StaffMember, int>("CA", s => s.Ca, minRange: 0, maxRange: 200, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffPa = new RangeFilterCriterion<StaffMember, int>("PA", s => s.Pa, minRange: 0, maxRange: 200, sliderColumnOffset: 130, inputColumnWidth: 48);
            // Same clamp as the player Difference: Pa 150 and Ca 160 give 0, not -10.
            StaffPaCaDiff = new RangeFilterCriterion<StaffMember, int>("Difference", s => Math.Max(0, s.Pa - s.Ca), minRange: 0, maxRange: 200, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffFemale = new TriStateFilterCriterion<StaffMember>("Female", s => s.IsFemale);
            // ReadStaffAttribute takes a numeric argument and a flag. Most rows pass true, while
            // Working with Youngsters and Authority pass false, so a copied row must keep both
            // values.
            StaffAttacking = new RangeFilterCriterion<StaffMember, byte>("Attacking", s => s.ReadStaffAttribute(50, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffDefending = new RangeFilterCriterion<StaffMember, byte>("Defending", s => s.ReadStaffAttribute(51, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffFitness = new RangeFilterCriterion<StaffMember, byte>("Fitness", s => s.ReadStaffAttribute(52, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffGoalkeeping = new RangeFilterCriterion<StaffMember, byte>("Goalkeeping", s => s.ReadStaffAttribute(43, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffPossession = new RangeFilterCriterion<StaffMember, byte>("Possession", s => s.ReadStaffAttribute(53, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffTactical = new RangeFilterCriterion<StaffMember, byte>("Tactical", s => s.ReadStaffAttribute(55, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffTechnical = new RangeFilterCriterion<StaffMember, byte>("Technical", s => s.ReadStaffAttribute(54, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffPeopleManagement = new RangeFilterCriterion<StaffMember, byte>("People Management", s => s.ReadStaffAttribute(46, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffYoungsters = new RangeFilterCriterion<StaffMember, byte>("Working with Youngsters", s => s.ReadStaffAttribute(28, false), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffSetPieces = new RangeFilterCriterion<StaffMember, byte>("Set Pieces", s => s.ReadStaffAttribute(67, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffDetermination = new RangeFilterCriterion<StaffMember, byte>("Determination", s => s.ReadStaffAttribute(29, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffJudgingCa = new RangeFilterCriterion<StaffMember, byte>("Judging CA", s => s.ReadStaffAttribute(45, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffJudgingPa = new RangeFilterCriterion<StaffMember, byte>("Judging PA", s => s.ReadStaffAttribute(44, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffAuthority = new RangeFilterCriterion<StaffMember, byte>("Authority", s => s.ReadStaffAttribute(20, false), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffMotivating = new RangeFilterCriterion<StaffMember, byte>("Motivating", s => s.ReadStaffAttribute(47, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffPhysiotherapy = new RangeFilterCriterion<StaffMember, byte>("Physiotherapy", s => s.ReadStaffAttribute(48, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffTacticalKnowledge = new RangeFilterCriterion<StaffMember, byte>("Tactical Knowledge", s => s.ReadStaffAttribute(49, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffSportsScience = new RangeFilterCriterion<StaffMember, byte>("Sports Science", s => s.ReadStaffAttribute(59, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            StaffAnalysingData = new RangeFilterCriterion<StaffMember, byte>("Presenting Data", s => s.ReadStaffAttribute(60, true), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);

            // Same registration rule as PlayerEngine: each new staff criterion also needs an
            // AddCriterion call here.
            StaffEngine.AddCriterion(StaffName); StaffEngine.AddCriterion(StaffAge); StaffEngine.AddCriterion(StaffNationality);
            StaffEngine.AddCriterion(StaffClub); StaffEngine.AddCriterion(StaffRole); StaffEngine.AddCriterion(StaffLicense);
            StaffEngine.AddCriterion(StaffCa); StaffEngine.AddCriterion(StaffPa); StaffEngine.AddCriterion(StaffPaCaDiff);
            StaffEngine.AddCriterion(StaffFemale); StaffEngine.AddCriterion(StaffAttacking); StaffEngine.AddCriterion(StaffDefending);
            StaffEngine.AddCriterion(StaffFitness); StaffEngine.AddCriterion(StaffGoalkeeping); StaffEngine.AddCriterion(StaffPossession);
            StaffEngine.AddCriterion(StaffTactical); StaffEngine.AddCriterion(StaffTechnical); StaffEngine.AddCriterion(StaffPeopleManagement);
            StaffEngine.AddCriterion(StaffYoungsters); StaffEngine.AddCriterion(StaffSetPieces); StaffEngine.AddCriterion(StaffDetermination);
            StaffEngine.AddCriterion(StaffJudgingCa); StaffEngine.AddCriterion(StaffJudgingPa); StaffEngine.AddCriterion(StaffAuthority);
            StaffEngine.AddCriterion(StaffMotivating); StaffEngine.AddCriterion(StaffPhysiotherapy); StaffEngine.AddCriterion(StaffTacticalKnowledge);
            StaffEngine.AddCriterion(StaffSportsScience); StaffEngine.AddCriterion(StaffAnalysingData);
        }

        /// <summary>
        /// Filled by InitializeClubCriteria. Every selector below reads through the properties and
        /// Read methods of ClubSearchResultItem.
        /// </summary>
        public FilterEngine<ClubSearchResultItem> ClubEngine { get; } = new FilterEngine<ClubSearchResultItem>();
        public TextFilterCriterion<ClubSearchResultItem> ClubName { get; private set; } = null!;
        public TextFilterCriterion<ClubSearchResultItem> ClubNation { get; private set; } = null!;
        public TextFilterCriterion<ClubSearchResultItem> ClubManager { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, int> ClubReputation { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, int> ClubPlayerCount { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, int> ClubCorporateFacilities { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, int> ClubTrainingFacilities { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, int> ClubYouthFacilities { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, int> ClubJuniorCoaching { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, int> ClubYouthRecruitment { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, int> ClubYouthImportance { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, int> ClubMorale { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, long> ClubBalance { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, long> ClubTransferBudgetSeason { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, long> ClubTransferBudgetRemaining { get; private set; } = null!;
        public RangeFilterCriterion<ClubSearchResultItem, long> ClubWageBudget { get; private set; } = null!;

        /// <summary>
        /// Builds club criteria over ClubSearchResultItem: text criteria for name, nation and
        /// manager, and int ranges for reputation, player count and the facility ratings read
        /// through ReadFacility. Money criteria are long ranges read through ReadFinance. All of
        /// them are then registered with ClubEngine.
        /// </summary>
        private void InitializeClubCriteria()
        {
            ClubName = new TextFilterCriterion<ClubSearchResultItem>("Name", c => c.ClubName);
            ClubNation = new TextFilterCriterion<ClubSearchResultItem>("Nation", c => c.Nation);
            ClubManager = new TextFilterCriterion<ClubSearchResultItem>("Manager", c => c.Manager);
            // The Reputation slider spans 0 to 10000, far wider than the 0 to 200 used for Player
            // Count.
            ClubReputation = new RangeFilterCriterion<ClubSearchResultItem, int>("Reputation", c => c.Reputation, minRange: 0, maxRange: 10000, sliderColumnOffset: 130, inputColumnWidth: 48);
            ClubPlayerCount = new RangeFilterCriterion<ClubSearchResultItem, int>("Player Count", c => c.PlayerCount, minRange: 0, maxRange: 200, sliderColumnOffset: 130, inputColumnWidth: 48);
            // Corporate facilities sit in the finance block (club +0x150, +0x8B5), the others in the
            // facilities block. Five facility criteria use minRange -1 instead of 0. "Youth
            // Importance" and "Morale" start at 0.
            ClubCorporateFacilities = new RangeFilterCriterion<ClubSearchResultItem, int>("Corporate Facilities", c => c.ReadFacility(2229, 336), minRange: -1, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            ClubTrainingFacilities = new RangeFilterCriterion<ClubSearchResultItem, int>("Training Facilities", c => c.ReadFacility(280), minRange: -1, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            ClubYouthFacilities = new RangeFilterCriterion<ClubSearchResultItem, int>("Youth Facilities", c => c.ReadFacility(291), minRange: -1, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            ClubJuniorCoaching = new RangeFilterCriterion<ClubSearchResultItem, int>("Junior Coaching", c => c.ReadFacility(292), minRange: -1, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            ClubYouthRecruitment = new RangeFilterCriterion<ClubSearchResultItem, int>("Youth Recruitment", c => c.ReadFacility(293), minRange: -1, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            ClubYouthImportance = new RangeFilterCriterion<ClubSearchResultItem, int>("Youth Importance", c => c.ReadFacility(286), minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            ClubMorale = new RangeFilterCriterion<ClubSearchResultItem, int>("Morale", c => 10, minRange: 0, maxRange: 20, sliderColumnOffset: 130, inputColumnWidth: 48);
            // Money rows call ReadFinance with one numeric argument per field and carry the
            // currency symbol. The season and remaining transfer budgets use the wider 140 offset
            // for their longer labels, and every money slider starts at 0.
            ClubBalance = new RangeFilterCriterion<ClubSearchResultItem, long>("Balance", c => c.ReadFinance(0), minRange: 0, maxRange: 1000000000, sliderColumnOffset: 130, inputColumnWidth: 80, "£");
            ClubTransferBudgetSeason = new RangeFilterCriterion<ClubSearchResultItem, long>("Transfer Budget (Season)", c => c.ReadFinance(2000), minRange: 0, maxRange: 1000000000, sliderColumnOffset: 140, inputColumnWidth: 80, "£");
            ClubTransferBudgetRemaining = new RangeFilterCriterion<ClubSearchResultItem, long>("Transfer Budget (Remaining)", c => c.ReadFinance(1996), minRange: 0, maxRange: 1000000000, sliderColumnOffset: 140, inputColumnWidth: 80, "£");
            ClubWageBudget = new RangeFilterCriterion<ClubSearchResultItem, long>("Wage Budget", c => c.ReadFinance(2064), minRange: 0, maxRange: 50000000, sliderColumnOffset: 130, inputColumnWidth: 80, "£");

            // Same registration rule as the other engines: a new club criterion needs an
            // AddCriterion call here as well.
            ClubEngine.AddCriterion(ClubName); ClubEngine.AddCriterion(ClubNation); ClubEngine.AddCriterion(ClubManager);
            ClubEngine.AddCriterion(ClubReputation); ClubEngine.AddCriterion(ClubPlayerCount); ClubEngine.AddCriterion(ClubCorporateFacilities);
            ClubEngine.AddCriterion(ClubTrainingFacilities); ClubEngine.AddCriterion(ClubYouthFacilities); ClubEngine.AddCriterion(ClubJuniorCoaching);
            ClubEngine.AddCriterion(ClubYouthRecruitment); ClubEngine.AddCriterion(ClubYouthImportance); ClubEngine.AddCriterion(ClubMorale);
            ClubEngine.AddCriterion(ClubBalance); ClubEngine.AddCriterion(ClubTransferBudgetSeason); ClubEngine.AddCriterion(ClubTransferBudgetRemaining);
            ClubEngine.AddCriterion(ClubWageBudget);
        }

        /// <summary>
        /// Returns every filter to its starting state: the criteria in all three engines, the pitch
        /// positions, PosAtLeast, the trait selection, the match mode and the trait search text.
        /// SelectedEntityType and SelectedCategory are left as they are, so the user stays on the
        /// same tab.
        /// </summary>
        public void ResetAllFilters()
        {
            PlayerEngine.ResetAll();
            StaffEngine.ResetAll();
            ClubEngine.ResetAll();
            // Goes through the level setters, so each position that was set raises its brush,
            // tooltip and HasPitchPositionFilter notifications.
            ClearAllPositions();
            PosAtLeast = true;
            // Trait selection is cleared before the search text is reset. ClearAllPreferredMoves
            // reaches hidden traits too, so this order does not change the result.
            ClearAllPreferredMoves();
            PreferredMovesMatchAll = false;
            // Setting an empty text reruns FilterPreferredMovesList only if the text was not
            // already empty; when it does, every trait becomes visible again.
            PreferredMovesSearchText = string.Empty;
        }

        /// <summary>
        /// Assigns the value and raises PropertyChanged only when it differs under
        /// EqualityComparer&lt;T&gt;.Default. The bool result lets setters raise dependent names
        /// only on a real change. CallerMemberName supplies the calling property's name, so setters
        /// omit that argument.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            // For strings this is ordinal, case-sensitive equality, so changing only the case of
            // SelectedCategory counts as a change.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            // The event is raised after the field is written, so handlers that read the property
            // see the new value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        /// <summary>
        /// Used for computed properties that have no field of their own, whose names SetField
        /// cannot raise.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
