/*
 * Moves one person's relationship records between an attached process's memory and the editor's
 * list, and switches header controls when a sub-tab is picked. Loading clears the shared list and
 * refills it through the relationship manager from the person pointer. Saving walks that same list
 * and writes each valued entry back at its index. Load should run before save, since save writes
 * only what the list holds.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views
{
    public partial class PlayerEditorView : UserControl
    {
        private void LoadPlayerRelationshipsFromMemory(nint personPtr)
        {
            // Clearing first means a zero pointer or detached engine leaves an empty list rather
            // than the previous person's records.
            _playerRelationships.Clear();

            if (personPtr == IntPtr.Zero || !_engine.IsAttached)
            {
                if (TxtRelationshipCount != null) TxtRelationshipCount.Text = "0 records";
                return;
            }

            ulong basePtr = (ulong)personPtr.ToInt64();
            var items = _relationshipManager.ReadRelationships(basePtr);
            foreach (var item in items)
            {
                _playerRelationships.Add(item);
            }

            if (TxtRelationshipCount != null)
                TxtRelationshipCount.Text = $"{_playerRelationships.Count} records found";
        }

        private void SavePlayerRelationshipsToMemory(nint personPtr)
        {
            if (personPtr == IntPtr.Zero || !_engine.IsAttached) return;

            ulong basePtr = (ulong)personPtr.ToInt64();

            foreach (var rel in _playerRelationships)
            {
                // Entries without a value are skipped, so their memory is left unchanged.
                if (!rel.HasValue) continue;

                // The cast keeps only the low eight bits, so 300 would be written as 44.
                byte flags = (byte)rel.Value;
                _relationshipManager.WriteRelationshipIntensity(basePtr, rel.Index, flags);
            }
        }

        private void PlayerSubTabs_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Only selection changes whose source is a TabControl are handled.
            if (e.Source is TabControl tabControl)
            {
                var selectedTab = tabControl.SelectedItem as TabItem;
                // A tab counts as the comparison tab if it hosts ComparisonView or its header text
                // contains "Comparison".
                bool isComparisonTab = selectedTab != null &&
                                       (selectedTab.Content == (object)ComparisonView || 
                                       (selectedTab.Header?.ToString()?.Contains("Comparison") == true));

                // Toggle visibilities
                if (TopHeaderBar != null)
                {
                    TopHeaderBar.Visibility = isComparisonTab ? Visibility.Collapsed : Visibility.Visible;
                }

                if (BtnComparisonSidebarSave != null)
                {
                    BtnComparisonSidebarSave.Visibility = isComparisonTab ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }
}
