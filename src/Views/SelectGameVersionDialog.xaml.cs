/*
 * Lets the user choose one running game process to connect to. The caller supplies process and
 * version pairs, and each pair becomes an FmProcessOption. Each option carries a display title, a
 * subtitle describing the engine, and the process id. The dialog preselects the first FM26 entry,
 * or the first entry if there is none, and returns the confirmed option through SelectedOption.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Models;

namespace FM26Studio.Views;

public class FmProcessOption
{
    public Process Process { get; set; } = null!;
    public GameVersion Version { get; set; }
    public string DisplayTitle { get; set; } = string.Empty;
    public string Subtitle { get; set; } = string.Empty;
    public string PidDisplay => $"PID: {Process.Id}";

    public FmProcessOption(Process proc, GameVersion version)
    {
        Process = proc;
        Version = version;
        DisplayTitle = version switch
        {
            GameVersion.FM26 => "Football Manager 2026",
            GameVersion.FM23 => "Football Manager 2023",
            GameVersion.FM17 => "Football Manager 2017",
            GameVersion.FM27 => "Football Manager 2027",
            _ => "Football Manager (fm.exe)"
        };

        // For a version not listed here, the subtitle falls back to the path of the process's main
        // module file, or to "Unknown engine" when that is null.
        Subtitle = version switch
        {
            GameVersion.FM26 => "64-bit Modular Engine (game_plugin.dll)",
            GameVersion.FM23 => "64-bit Monolithic Engine",
            GameVersion.FM17 => "64-bit Monolithic Engine",
            GameVersion.FM27 => "Dynamic AOB Engine",
            _ => proc.MainModule?.FileName ?? "Unknown engine"
        };
    }
}

public partial class SelectGameVersionDialog : Window
{
    public FmProcessOption? SelectedOption { get; private set; }

    /// <summary>
    /// Options keep the order of the passed list. An empty list leaves nothing selected, so Connect
    /// only shows the selection notice.
    /// </summary>
    public SelectGameVersionDialog(List<(Process Proc, GameVersion Version)> processes)
    {
        InitializeComponent();

        var options = new List<FmProcessOption>();
        foreach (var item in processes)
        {
            var proc = item.Proc;
            var version = item.Version;
            options.Add(new FmProcessOption(proc, version));
        }

        LstProcesses.ItemsSource = options;
        if (options.Count > 0)
        {
            // Find returns the first FM26 entry, so when several FM26 processes are listed, the
            // earliest one is preselected.
            var best = options.Find(x => x.Version == GameVersion.FM26);
            LstProcesses.SelectedItem = best ?? options[0];
        }
    }

    private void BtnConnect_Click(object sender, RoutedEventArgs e)
    {
        if (LstProcesses.SelectedItem is FmProcessOption selected)
        {
            SelectedOption = selected;
            DialogResult = true;
            Close();
        }
        else
        {
            MessageBox.Show("Please select a game version from the list.", "Selection Required", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void LstProcesses_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // A double-click goes through the same selection check as the Connect button.
        BtnConnect_Click(sender, e);
    }

    private void BtnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
