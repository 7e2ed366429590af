/*
 * Code-behind for a referee editor control that builds a RefereeViewModel from the engine service
 * and an optional referee, sets it as the DataContext, and turns button clicks into edits. Reload
 * and save pass through to the view model's LoadReferee and SaveReferee. The other handlers change
 * the view model's Referee in place, keeping abilities within 1..200 and tactical attributes
 * within 1..20. Handlers that edit fields do nothing while Referee is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Services;
using FM26Studio.Models;
using FM26Studio.ViewModels;

namespace FM26Studio.Views
{
    public partial class OfficialEditorView : UserControl
    {
        /// <summary>
        /// Assigned once in the constructor and never replaced, so the DataContext and this
        /// property always refer to the same instance.
        /// </summary>
        public RefereeViewModel ViewModel { get; }

        public OfficialEditorView(GameEngineService engine, RefereeModel? referee = null)
        {
            InitializeComponent();
            // The referee argument may be null and is passed to the view model unchanged.
            ViewModel = new RefereeViewModel(engine, referee);
            DataContext = ViewModel;
        }

        /// <summary>
        /// Public so code outside the control can trigger a refresh; the Reload button uses this
        /// same path.
        /// </summary>
        public void LoadDataFromMemory()
        {
            ViewModel?.LoadReferee();
        }

        private void BtnReload_Click(object sender, RoutedEventArgs e)
        {
            LoadDataFromMemory();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.SaveReferee();
        }

        private void CopyUid_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.Referee != null)
            {
                // The same UniqueId is copied as text and echoed in the status message, so the
                // user can see which value went to the clipboard.
                Clipboard.SetText(ViewModel.Referee.UniqueId.ToString());
                ViewModel.StatusNotification = $"Copied Unique ID ({ViewModel.Referee.UniqueId}) to clipboard.";
            }
        }

        private void IncrementCA_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.Referee != null)
            {
                // The addition gives an int, so the result is capped at 200 and then cast back to
                // short; at 200 the value stays 200.
                ViewModel.Referee.CurrentAbility = (short)Math.Min(200, ViewModel.Referee.CurrentAbility + 1);
            }
        }

        private void DecrementCA_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.Referee != null)
            {
                // Floor of 1: at 1, 1 - 1 = 0 and Math.Max brings it back to 1.
                ViewModel.Referee.CurrentAbility = (short)Math.Max(1, ViewModel.Referee.CurrentAbility - 1);
            }
        }

        private void IncrementPA_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.Referee != null)
            {
                ViewModel.Referee.PotentialAbility = (short)Math.Min(200, ViewModel.Referee.PotentialAbility + 1);
            }
        }

        private void DecrementPA_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.Referee != null)
            {
                ViewModel.Referee.PotentialAbility = (short)Math.Max(1, ViewModel.Referee.PotentialAbility - 1);
            }
        }

        private void IncrementBothAbility_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.Referee != null)
            {
                // Steps of five, each capped on its own: a CA of 198 becomes 203 and is then
                // capped to 200.
                ViewModel.Referee.CurrentAbility = (short)Math.Min(200, ViewModel.Referee.CurrentAbility + 5);
                ViewModel.Referee.PotentialAbility = (short)Math.Min(200, ViewModel.Referee.PotentialAbility + 5);
            }
        }

        private void DecrementBothAbility_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.Referee != null)
            {
                // Each value is floored separately, for example a PA of 3 becomes -2 and is then
                // set to 1.
                ViewModel.Referee.CurrentAbility = (short)Math.Max(1, ViewModel.Referee.CurrentAbility - 5);
                ViewModel.Referee.PotentialAbility = (short)Math.Max(1, ViewModel.Referee.PotentialAbility - 5);
            }
        }

        private void IncrementAttr_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag names the attribute and must be a string that matches a case in
            // ModifyTacticalAttribute; other senders or tags are ignored.
            if (sender is Button btn && btn.Tag is string attrName)
            {
                if (ViewModel?.Referee != null)
                {
                    ModifyTacticalAttribute(attrName, 1);
                }
            }
        }

        private void DecrementAttr_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string attrName)
            {
                if (ViewModel?.Referee != null)
                {
                    ModifyTacticalAttribute(attrName, -1);
                }
            }
        }

        /// <summary>
        /// Changes one of seven byte attributes by delta. Callers must check that Referee is
        /// non-null first, because ViewModel is dereferenced with the null-forgiving operator. A
        /// name that matches no case changes nothing.
        /// </summary>
        private void ModifyTacticalAttribute(string attrName, int delta)
        {
            var ref_ = ViewModel!.Referee;
            switch (attrName)
            {
                // Clamping happens on the int sum before the byte cast, so 1 - 1 = 0 becomes 1 and
                // 20 + 1 = 21 becomes 20, with no byte wraparound.
                case "AllowingFlow": ref_.AllowingFlow = (byte)Math.Clamp(ref_.AllowingFlow + delta, 1, 20); break;
                case "Discipline": ref_.Discipline = (byte)Math.Clamp(ref_.Discipline + delta, 1, 20); break;
                case "ImportantMatches": ref_.ImportantMatches = (byte)Math.Clamp(ref_.ImportantMatches + delta, 1, 20); break;
                case "Pressure": ref_.Pressure = (byte)Math.Clamp(ref_.Pressure + delta, 1, 20); break;
                case "Refereeing": ref_.Refereeing = (byte)Math.Clamp(ref_.Refereeing + delta, 1, 20); break;
                case "RunningLine": ref_.RunningLine = (byte)Math.Clamp(ref_.RunningLine + delta, 1, 20); break;
                case "TimeKeeping": ref_.TimeKeeping = (byte)Math.Clamp(ref_.TimeKeeping + delta, 1, 20); break;
            }
        }

        private void IncrementAllTactical_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.Referee != null)
            {
                var ref_ = ViewModel.Referee;
                // All seven attributes go up by one; any already at 20 stay at 20.
                ref_.AllowingFlow = (byte)Math.Min(20, ref_.AllowingFlow + 1);
                ref_.Discipline = (byte)Math.Min(20, ref_.Discipline + 1);
                ref_.ImportantMatches = (byte)Math.Min(20, ref_.ImportantMatches + 1);
                ref_.Pressure = (byte)Math.Min(20, ref_.Pressure + 1);
                ref_.Refereeing = (byte)Math.Min(20, ref_.Refereeing + 1);
                ref_.RunningLine = (byte)Math.Min(20, ref_.RunningLine + 1);
                ref_.TimeKeeping = (byte)Math.Min(20, ref_.TimeKeeping + 1);
            }
        }

        private void DecrementAllTactical_Click(object sender, RoutedEventArgs e)
        {
            if (ViewModel?.Referee != null)
            {
                var ref_ = ViewModel.Referee;
                // All seven attributes go down by one; any already at 1 stay at 1.
                ref_.AllowingFlow = (byte)Math.Max(1, ref_.AllowingFlow - 1);
                ref_.Discipline = (byte)Math.Max(1, ref_.Discipline - 1);
                ref_.ImportantMatches = (byte)Math.Max(1, ref_.ImportantMatches - 1);
                ref_.Pressure = (byte)Math.Max(1, ref_.Pressure - 1);
                ref_.Refereeing = (byte)Math.Max(1, ref_.Refereeing - 1);
                ref_.RunningLine = (byte)Math.Max(1, ref_.RunningLine - 1);
                ref_.TimeKeeping = (byte)Math.Max(1, ref_.TimeKeeping - 1);
            }
        }
    }
}
