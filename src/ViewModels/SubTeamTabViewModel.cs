using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FM26Studio.Models;

namespace FM26Studio.ViewModels
{
    /// <summary>
    /// One team of a club (first team, reserves, youth sides) as a tab of the club editor's squad
    /// page.
    /// </summary>
    public class SubTeamTabViewModel : INotifyPropertyChanged
    {
        private bool _isSelected;

        public string Name { get; set; } = string.Empty;
        public List<Player> Players { get; set; } = new();

        /// <summary>
        /// The tab label: the team's name and its head count.
        /// </summary>
        public string Header => $"{Name} ({Players.Count})";

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
