/*
 * Code-behind for a two-slot player comparison control. Its ComparisonViewModel exists only after
 * InitializeEngine runs, either from the engine constructor or from a later call. Slot 1 can be
 * pre-filled from a supplied player or from the main window's current selection. The load buttons
 * pick players from the main window's private _allPlayers list through a search dialog, and the
 * clear buttons empty a slot. Save finds an enclosing PlayerEditorView and calls its private click
 * handler through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Services;
using FM26Studio.Models;
using FM26Studio.ViewModels;

namespace FM26Studio.Views
{
    /// <summary>
    /// Interaction logic for PlayerComparisonView.xaml
    /// </summary>
    public partial class PlayerComparisonView : UserControl
    {
        private GameEngineService? _engine;
        private ComparisonViewModel? _viewModel;

        /// <summary>
        /// Null until InitializeEngine has run.
        /// </summary>
        public ComparisonViewModel? ViewModel => _viewModel;

        /// <summary>
        /// Leaves the view model unset, so InitializeEngine must be called before the slots can be
        /// used.
        /// </summary>
        public PlayerComparisonView()
        {
            InitializeComponent();
        }

        public PlayerComparisonView(GameEngineService engine) : this()
        {
            InitializeEngine(engine);
        }

        public void InitializeEngine(GameEngineService engine, Player? activePlayer = null)
        {
            // A null engine throws before any state changes. Each later call replaces the view
            // model and DataContext, which drops any slots loaded earlier.
            _engine = engine ?? throw new ArgumentNullException(nameof(engine));
            _viewModel = new ComparisonViewModel(_engine);
            DataContext = _viewModel;

            // If an active player is provided, automatically load them into Slot 1
            var initialPlayer = activePlayer ?? GetCurrentPlayer();
            // A BasePointer of zero counts as no player, so slot 1 is left empty.
            if (initialPlayer != null && initialPlayer.BasePointer != 0)
            {
                _viewModel.LoadSlotFromPlayer(1, initialPlayer);
            }
        }

        private Player? GetCurrentPlayer()
        {
            // Lookup order: the main window's SelectedPlayer first, then the player held by a
            // PlayerEditorView in the selected tab.
            if (Application.Current.MainWindow is MainWindow mw)
            {
                if (mw.SelectedPlayer != null)
                {
                    return mw.SelectedPlayer;
                }
                
                var selectedTab = mw.MainTabControl?.SelectedItem as TabItem;
                if (selectedTab?.Content is PlayerEditorView editorView)
                {
                    // Reads the private field by name. If the field is missing or holds no Player,
                    // the method falls through to return null.
                    var playerField = typeof(PlayerEditorView).GetField("_player", 
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (playerField?.GetValue(editorView) is Player p)
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        private void PickPlayerForSlot(int slotIndex)
        {
            // Picking needs an attached engine; otherwise the user gets a warning and nothing
            // changes.
            if (_engine == null || !_engine.IsAttached)
            {
                MessageBox.Show("Please attach to fm.exe first.", "Comparison", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (Application.Current.MainWindow is MainWindow mw)
            {
                var allPlayersField = typeof(MainWindow).GetField("_allPlayers", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // The field must hold a List<Player>; any other type gives null and shows the
                // no-players message.
                var players = allPlayersField?.GetValue(mw) as List<Player>;

                if (players == null || players.Count == 0)
                {
                    MessageBox.Show("No players indexed. Please scan the database first.", "Pick Player", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Each picker entry uses the player's Uid as its Id and shows name, club and CA as
                // its label.
                var entities = players.Select(p => new NamedEntity(p.Uid, $"{p.Name} ({p.Club}) - CA: {p.Ca}")).ToList();
                var dlg = new SearchPickerDialog($"Pick Player for Slot {slotIndex}", entities);

                if (dlg.ShowDialog() == true && dlg.SelectedItem != null)
                {
                    // The selection is mapped back by Uid; if several players share one, the first
                    // match is used.
                    var selected = players.FirstOrDefault(p => p.Uid == dlg.SelectedItem.Id);
                    if (selected != null)
                    {
                        _viewModel?.LoadSlotFromPlayer(slotIndex, selected);
                    }
                }
            }
        }

        private void BtnLoadSlot1_Click(object sender, RoutedEventArgs e)
        {
            PickPlayerForSlot(1);
        }

        private void BtnLoadSlot2_Click(object sender, RoutedEventArgs e)
        {
            PickPlayerForSlot(2);
        }

        private void BtnClearSlot1_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                // The null-forgiving operator lets the non-nullable slot property be cleared.
                _viewModel.Player1 = null!;
            }
        }

        private void BtnClearSlot2_Click(object sender, RoutedEventArgs e)
        {
            if (_viewModel != null)
            {
                _viewModel.Player2 = null!;
            }
        }

        private void BtnSaveComparison_Click(object sender, RoutedEventArgs e)
        {
            // Locate parent PlayerEditorView to trigger its save methods
            DependencyObject? parent = this;
            // Walks up visual parents until it reaches a PlayerEditorView or the root; if none is
            // found, nothing is saved.
            while (parent != null && !(parent is PlayerEditorView))
            {
                parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
            }

            if (parent is PlayerEditorView editorView)
            {
                var saveMethod = typeof(PlayerEditorView).GetMethod("BtnSave_Click", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // Forwards this handler's sender and event args unchanged to the editor's save
                // handler.
                saveMethod?.Invoke(editorView, new object[] { sender, e });
            }
        }
    }
}
