/*
 * Shows one nation for editing and writes it back to the attached game through GameEngineService.
 * The constructor and LoadDataFromMemory both end in ShowNation, which reads the agreements again
 * and makes the Nation the DataContext that the bindings read. Save runs the engine's four nation
 * writers in turn and reports by name each one that returned false. The agreement buttons change
 * only the Nation's Agreements list, which goes to the game on the next Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views
{
    public partial class NationEditorView : UserControl
    {
        private readonly GameEngineService _engine;
        private Nation _nation;

        public NationEditorView(GameEngineService engine, Nation nation)
        {
            InitializeComponent();
            _engine = engine;
            _nation = nation;

            // Each combo lists every value of its enum, so any value the nation holds has an item
            // to select.
            CmbGainNationalityType.ItemsSource = Enum.GetValues<GainNationalityType>();
            CmbStateOfDevelopment.ItemsSource = Enum.GetValues<NationDevelopmentState>();
            CmbGameImportance.ItemsSource = Enum.GetValues<NationGameImportance>();

            ShowNation();
        }

        public void LoadDataFromMemory()
        {
            // A failed read keeps the last snapshot on screen.
            var fresh = _engine.ReadNation(_nation.BasePointer, _nation.SecondaryPointer);
            if (fresh != null) _nation = fresh;
            // ShowNation runs even when the read failed, so the agreements are read again either
            // way.
            ShowNation();
        }

        private void ShowNation()
        {
            // ReadNation leaves the agreements empty; they are read on their own.
            _nation.Agreements = _engine.NationMemory.ReadNationAgreements(_nation.BasePointer, _nation.Name, _nation.Uid);
            // Reading again here drops any agreement added, edited or removed since the last save.
            AgreementsGrid.ItemsSource = _nation.Agreements;
            DataContext = _nation;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!_engine.IsAttached || _nation.BasePointer == IntPtr.Zero)
            {
                MessageBox.Show("Game engine is not attached!", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var failed = new List<string>();
            // Every writer runs even after one fails, so a single Save can write some parts and
            // still report the others as not saved.
            if (!_engine.SaveNationDetails(_nation)) failed.Add("details");
            if (!_engine.SaveNationRivals(_nation)) failed.Add("rivals");
            if (!_engine.SaveNationTransferValues(_nation)) failed.Add("transfer values");
            if (!_engine.SaveNationAgreements(_nation)) failed.Add("foreign rules (only rules read from the game fit)");

            if (failed.Count == 0)
                MessageBox.Show("Nation saved to game memory.", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show("Not saved: " + string.Join(", ", failed) + ".", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Builds a new list of every nation in NationDatabase, sorted by name, for each dialog.
        /// </summary>
        private static List<NamedEntity> AllNations() =>
            NationDatabase.Nations.Select(kvp => new NamedEntity(kvp.Key, kvp.Value)).OrderBy(n => n.Name).ToList();

        private void BtnAddAgreement_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new AddAgreementDialog(AllNations()) { Owner = Window.GetWindow(this) };
            // Only a confirmed dialog adds its result; cancelling leaves the list as it was.
            if (dlg.ShowDialog() == true)
                _nation.Agreements.Add(dlg.ResultAgreement);
        }

        private void BtnEditAgreement_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless an agreement row is selected.
            if (AgreementsGrid.SelectedItem is not NationAgreement agreement) return;
            // The dialog edits the agreement in place.
            var dlg = new AddAgreementDialog(AllNations(), agreement, agreement.Category, agreement.ItemType) { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
        }

        private void BtnRemoveAgreement_Click(object sender, RoutedEventArgs e)
        {
            if (AgreementsGrid.SelectedItem is NationAgreement agreement)
                _nation.Agreements.Remove(agreement);
        }
    }
}
