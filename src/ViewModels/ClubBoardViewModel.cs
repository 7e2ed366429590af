using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.ViewModels
{
    /// <summary>
    /// The club editor's board pages: staff allowances (board control) and the board and
    /// supporter objectives (vision). Objectives are read and their weights written through the
    /// engine (GameEngineService.cs:813, 1099).
    /// </summary>
    public class ClubBoardViewModel : INotifyPropertyChanged
    {
        private readonly GameEngineService _engine = GameEngineService.Instance;
        private List<ClubBoardObjective> _objectives = new();
        private string _currentFilter = "All";
        private int _extraStaffAllowance;

        public nint CurrentTeamPointer { get; set; }
        public nint CurrentClubPointer { get; set; }

        /// <summary>
        /// "All", "Board" or "Supporter"; any other text shows every objective.
        /// </summary>
        public string CurrentFilter
        {
            get => _currentFilter;
            set
            {
                if (_currentFilter != value)
                {
                    _currentFilter = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(FilteredObjectives));
                }
            }
        }

        public List<ClubBoardObjective> FilteredObjectives => _currentFilter switch
        {
            "Board" => _objectives.Where(o => o.IsBoardObjective).ToList(),
            "Supporter" => _objectives.Where(o => o.IsSupporterObjective).ToList(),
            _ => _objectives
        };

        /// <summary>
        /// Extra staff places the board allows. The program shows no place in memory for them, so
        /// this value lives only here: nothing loads it and SaveAllowances reports failure.
        /// </summary>
        public int ExtraStaffAllowance
        {
            get => _extraStaffAllowance;
            private set
            {
                if (_extraStaffAllowance != value)
                {
                    _extraStaffAllowance = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Nothing to read: see ExtraStaffAllowance.
        /// </summary>
        public void LoadAllowances()
        {
        }

        public void SetAllStaffAllowances(int value)
        {
            ExtraStaffAllowance = value;
        }

        public bool SaveAllowances() => false;

        /// <summary>
        /// Re-reads the board control state.
        /// </summary>
        public void RefreshState()
        {
            LoadAllowances();
        }

        /// <summary>
        /// Without a club, or when the club's objectives can't be found, the engine gives its
        /// canonical ten objectives, which have no address and are never written.
        /// </summary>
        public void LoadObjectives()
        {
            _objectives = _engine?.ReadClubBoardObjectives(CurrentClubPointer) ?? new List<ClubBoardObjective>();
            OnPropertyChanged(nameof(FilteredObjectives));
        }

        /// <summary>
        /// Gives every objective the same importance (1 to 10) and writes it at once.
        /// </summary>
        public void SetAllObjectiveWeights(int weight)
        {
            foreach (var objective in _objectives)
                objective.Importance = weight;
            SaveObjectives();
        }

        public void SaveObjectives()
        {
            if (_engine == null) return;
            foreach (var objective in _objectives)
            {
                if (objective.ElementAddress != IntPtr.Zero)
                    _engine.WriteClubBoardObjectiveWeight(objective.ElementAddress, objective.Weight);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
