/*
 * Presents a searchable list of id and name pairs and returns the one the user confirms through
 * SelectedItem. The constructor shows every item, and the search box narrows the list by name.
 * Either OK or a double-click confirms the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace FM26Studio.Views;

/// <summary>
/// Simple entity container for picking from generic lists.
/// </summary>
public class NamedEntity
{
    public ulong Id { get; set; }
    public string Name { get; set; } = string.Empty;

    public NamedEntity(ulong id, string name)
    {
        Id = id;
        Name = name;
    }
}

public partial class SearchPickerDialog : Window
{
    public NamedEntity? SelectedItem { get; private set; }

    private readonly List<NamedEntity> _allItems;

    public SearchPickerDialog(string title, List<NamedEntity> items)
    {
        InitializeComponent();
        TxtTitle.Text = title;
        // A null list is replaced by an empty one, so binding and filtering still have a list to
        // work on.
        _allItems = items ?? new List<NamedEntity>();
        LstItems.ItemsSource = _allItems;
        TxtSearch.Focus();
    }

    private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
    {
        string query = TxtSearch.Text.Trim();
        if (string.IsNullOrEmpty(query))
        {
            LstItems.ItemsSource = _allItems;
            return;
        }

        // Only Name is searched, as a case-insensitive substring. Id is never matched.
        var filtered = _allItems.Where(x =>
            x.Name.Contains(query, StringComparison.OrdinalIgnoreCase)
        ).ToList();

        LstItems.ItemsSource = filtered;
    }

    private void BtnOk_Click(object sender, RoutedEventArgs e)
    {
        ConfirmSelection();
    }

    private void LstItems_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        ConfirmSelection();
    }

    private void ConfirmSelection()
    {
        // With nothing selected, OK and double-click do nothing and the dialog stays open without
        // a message.
        var selected = LstItems.SelectedItem as NamedEntity;
        if (selected != null)
        {
            SelectedItem = selected;
            DialogResult = true;
            Close();
        }
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
