/*
 * Dialog window that edits a SearchFilterViewModel, which also serves as its data context. The
 * constructor subscribes to the view model's PropertyChanged. Whenever the entity type or category
 * changes, the window shows the container for the selected entity and, inside it, the page whose
 * category name matches. Button and pitch handlers pass straight through to view-model methods. OK
 * and Cancel set DialogResult before closing, so ShowDialog's return value carries the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FM26Studio.ViewModels;

namespace FM26Studio.Views
{
    public partial class CustomizeSearchView : Window
    {
        public SearchFilterViewModel ViewModel { get; }

        public CustomizeSearchView(SearchFilterViewModel viewModel)
        {
            InitializeComponent();
            // The null check runs before DataContext and the event subscription, so a null
            // argument throws before any binding or handler is set up.
            ViewModel = viewModel ?? throw new ArgumentNullException(nameof(viewModel));
            DataContext = ViewModel;

            // Listen to ViewModel property changes to update view visibility
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Initial visibility
            UpdateViewVisibility();
        }

        private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these two property names trigger a refresh, and any other change leaves
            // visibility as it is.
            if (e.PropertyName == nameof(SearchFilterViewModel.SelectedEntityType) ||
                e.PropertyName == nameof(SearchFilterViewModel.SelectedCategory))
            {
                UpdateViewVisibility();
            }
        }

        /// <summary>
        /// Each container's visibility comes straight from its Is...Selected flag. Pages inside a
        /// container are updated only while that container is selected, so pages in hidden
        /// containers keep their last state. Example: entity Coach with category "Coaching/Mental"
        /// shows CoachContainer and CoachCoachingMentalView and collapses CoachGeneralView.
        /// </summary>
        private void UpdateViewVisibility()
        {
            PlayerContainer.Visibility = ViewModel.IsPlayerSelected ? Visibility.Visible : Visibility.Collapsed;
            CoachContainer.Visibility = ViewModel.IsCoachSelected ? Visibility.Visible : Visibility.Collapsed;
            ClubContainer.Visibility = ViewModel.IsClubSelected ? Visibility.Visible : Visibility.Collapsed;

            if (ViewModel.IsPlayerSelected)
            {
                // Category names must match the entries in AvailableCategories exactly; an unmatched name
                // collapses every page in the container.
                PlayerGeneralView.Visibility = ViewModel.SelectedCategory == "General" ? Visibility.Visible : Visibility.Collapsed;
                PlayerContractView.Visibility = ViewModel.SelectedCategory == "Contract" ? Visibility.Visible : Visibility.Collapsed;
                PlayerTechnicalGkView.Visibility = ViewModel.SelectedCategory == "Technical/Gk" ? Visibility.Visible : Visibility.Collapsed;
                PlayerMentalView.Visibility = ViewModel.SelectedCategory == "Mental Attributes" ? Visibility.Visible : Visibility.Collapsed;
                PlayerPhysicalHiddenView.Visibility = ViewModel.SelectedCategory == "Physical/Hidden" ? Visibility.Visible : Visibility.Collapsed;
                PlayerPreferredMovesView.Visibility = ViewModel.SelectedCategory == "Preferred Moves" ? Visibility.Visible : Visibility.Collapsed;
                PlayerRelationshipsView.Visibility = ViewModel.SelectedCategory == "Relationships" ? Visibility.Visible : Visibility.Collapsed;
            }

            if (ViewModel.IsCoachSelected)
            {
                CoachGeneralView.Visibility = ViewModel.SelectedCategory == "General" ? Visibility.Visible : Visibility.Collapsed;
                CoachCoachingMentalView.Visibility = ViewModel.SelectedCategory == "Coaching/Mental" ? Visibility.Visible : Visibility.Collapsed;
            }

            if (ViewModel.IsClubSelected)
            {
                ClubGeneralView.Visibility = ViewModel.SelectedCategory == "General" ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void BtnSelectAllPreferredMoves_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectAllPreferredMoves();
        }

        private void BtnClearPreferredMoves_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearAllPreferredMoves();
        }

        private void PitchPos_Click(object sender, RoutedEventArgs e)
        {
            // The element's Tag holds the position abbreviation passed to the view model, and an
            // element without a string Tag is ignored.
            if (sender is FrameworkElement el && el.Tag is string abbr)
                ViewModel.CyclePosition(abbr);
        }

        private void PitchPos_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement el && el.Tag is string abbr)
            {
                ViewModel.ResetPosition(abbr);
                // Marking the event handled stops the right-click from bubbling further up the
                // element tree once a position has been reset.
                e.Handled = true;
            }
        }

        private void BtnClearPitch_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ClearAllPositions();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // With DialogResult set to true, ShowDialog returns true to the code that opened this
            // window.
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // With DialogResult set to false, ShowDialog returns false, and the caller can tell a
            // cancel from a confirm.
            DialogResult = false;
            Close();
        }
    }
}
