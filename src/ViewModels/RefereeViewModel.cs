/*
 * Edits the attributes of one match official held in a RefereeModel, reading them from game memory
 * and writing them back through the engine's RefereeMemory. The Referee setter moves the
 * PropertyChanged subscription to the new model, so only the current model is observed. When
 * AutoSync is on, a change to any listed attribute writes all attributes back at once. Loading
 * either reuses the model's entity base or looks up a global one, and saving refuses to run
 * without a base.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FM26Studio.Core;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.ViewModels;

/// <summary>
/// MVVM ViewModel managing the Match Official Directory (EntityReferee) editor state,
/// listening to model edits, and providing synchronization commands.
/// </summary>
public class RefereeViewModel : INotifyPropertyChanged
{
    private readonly GameEngineService _engine;
    /// <summary>
    /// Given a model by the constructor; the methods other than QuickSetPreset use it without null
    /// checks.
    /// </summary>
    private RefereeModel? _referee;
    /// <summary>
    /// Off by default, so edits stay in the model until SaveReferee runs.
    /// </summary>
    private bool _autoSync;
    private string _statusNotification = "Ready";

    /// <summary>
    /// The currently loaded official's details.
    /// </summary>
    public RefereeModel? Referee
    {
        get => _referee;
        set
        {
            if (_referee != null)
            {
                // Unsubscribes before replacing, so edits to a discarded model no longer cause
                // writes. Assigning the same instance unsubscribes and then resubscribes, which
                // leaves exactly one handler.
                _referee.PropertyChanged -= OnRefereePropertyChanged;
            }

            _referee = value;

            if (_referee != null)
            {
                _referee.PropertyChanged += OnRefereePropertyChanged;
            }

            OnPropertyChanged(nameof(Referee));
        }
    }

    public bool AutoSync
    {
        get => _autoSync;
        set
        {
            if (_autoSync != value)
            {
                _autoSync = value;
                OnPropertyChanged(nameof(AutoSync));
            }
        }
    }

    /// <summary>
    /// Status text shown in the status bar.
    /// </summary>
    public string StatusNotification
    {
        get => _statusNotification;
        set
        {
            if (_statusNotification != value)
            {
                _statusNotification = value;
                OnPropertyChanged(nameof(StatusNotification));
            }
        }
    }

    public ICommand LoadRefereeCommand { get; }
    public ICommand SaveRefereeCommand { get; }
    public ICommand QuickSetPresetCommand { get; }

    public RefereeViewModel(GameEngineService engine, RefereeModel? initialReferee = null)
    {
        _engine = engine ?? throw new ArgumentNullException(nameof(engine));

        // Ensure initial instance is assigned so XAML bindings resolve safely before load completes
        _referee = initialReferee ?? new RefereeModel();
        // Subscribes through the field rather than the setter, so no notification is raised during
        // construction.
        _referee.PropertyChanged += OnRefereePropertyChanged;

        LoadRefereeCommand = new RelayCommand(_ => LoadReferee());
        SaveRefereeCommand = new RelayCommand(_ => SaveReferee());
        // The command parameter is passed through unchanged, for example "15", "+" or "-".
        QuickSetPresetCommand = new RelayCommand(param => QuickSetPreset(param));

        // A supplied model that already has a base is only reported. Otherwise LoadReferee runs,
        // and for a fresh model with a zero base it performs the global lookup.
        if (initialReferee != null && initialReferee.EntityBase != IntPtr.Zero)
        {
            StatusNotification = $"Loaded official {Referee.FullName} (UID: {Referee.UniqueId})";
        }
        else
        {
            LoadReferee();
        }
    }

    private void OnRefereePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (!_autoSync)
            return;

        // Only write back when a tactical/physical attribute changes
        if (e.PropertyName == nameof(RefereeModel.CurrentAbility) ||
            e.PropertyName == nameof(RefereeModel.PotentialAbility) ||
            e.PropertyName == nameof(RefereeModel.Reputation) ||
            e.PropertyName == nameof(RefereeModel.AllowingFlow) ||
            e.PropertyName == nameof(RefereeModel.Discipline) ||
            e.PropertyName == nameof(RefereeModel.ImportantMatches) ||
            e.PropertyName == nameof(RefereeModel.Pressure) ||
            e.PropertyName == nameof(RefereeModel.Refereeing) ||
            e.PropertyName == nameof(RefereeModel.RunningLine) ||
            e.PropertyName == nameof(RefereeModel.TimeKeeping) ||
            e.PropertyName == nameof(RefereeModel.IsEliteListOfficial) ||
            e.PropertyName == nameof(RefereeModel.IsContinentalOfficial) ||
            e.PropertyName == nameof(RefereeModel.EuropeanCategory))
        {
            // Skips the write when no entity is resolved, so edits made before loading stay in the
            // model only.
            if (Referee.EntityBase != IntPtr.Zero)
            {
                _engine.RefereeMemory.SaveAllAttributes(Referee);
                StatusNotification = $"Auto-saved changes at {DateTime.Now:T}";
            }
        }
    }

    /// <summary>
    /// Resolves the global pointer to the active match official and loads it.
    /// </summary>
    public void LoadReferee()
    {
        try
        {
            // An existing base is reused, so a refresh rereads the same entity; the global lookup
            // runs only when the base is zero.
            var currentBase = Referee.EntityBase;
            if (currentBase == IntPtr.Zero)
            {
                currentBase = _engine.RefereeMemory.GetRefereeBaseAddress();
            }

            if (currentBase != IntPtr.Zero)
            {
                _engine.RefereeMemory.ReadRefereeEntity(currentBase, Referee);
                StatusNotification = $"Successfully refreshed {Referee.FullName} at {DateTime.Now:T}";
            }
            else
            {
                // Clears the base, so SaveReferee and auto-sync both refuse to write until a later
                // load resolves one.
                Referee.EntityBase = IntPtr.Zero;
                Referee.IsActive = false;
                Referee.StatusText = "No Active Official Detected";
                StatusNotification = "Could not resolve match official entity in memory.";
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the lookup or the read are reported as status text instead of
            // propagating to the command.
            StatusNotification = "Error reading official: " + ex.Message;
        }
    }

    /// <summary>
    /// Writes back all edited attributes to game memory.
    /// </summary>
    public void SaveReferee()
    {
        if (Referee.EntityBase == IntPtr.Zero)
        {
            StatusNotification = "Cannot save: No official entity pointer is currently resolved.";
            return;
        }

        try
        {
            bool success = _engine.RefereeMemory.SaveAllAttributes(Referee);
            // A false return from the service produces the permissions message.
            StatusNotification = success
                ? $"Saved changes for {Referee.FullName} at {DateTime.Now:T}"
                : "Write failed. Check game process permissions.";
        }
        catch (Exception ex)
        {
            StatusNotification = "Error saving official: " + ex.Message;
        }
    }

    /// <summary>
    /// Applies a preset value (1-20), or steps up ("+") or down ("-"), all seven tactical attributes.
    /// </summary>
    public void QuickSetPreset(object? param)
    {
        // A command invoked without a parameter does nothing.
        if (param == null || Referee == null)
            return;

        string paramStr = param.ToString() ?? "";
        // Values that parse are clamped: "0" gives 1 and "25" gives 20. "300" fails to parse as a
        // byte and is neither "+" nor "-", so nothing changes.
        if (byte.TryParse(paramStr, out byte val))
        {
            byte clamped = (byte)Math.Clamp((int)val, 1, 20);
            Referee.AllowingFlow = clamped;
            Referee.Discipline = clamped;
            Referee.ImportantMatches = clamped;
            Referee.Pressure = clamped;
            Referee.Refereeing = clamped;
            Referee.RunningLine = clamped;
            Referee.TimeKeeping = clamped;

            StatusNotification = $"Applied preset {clamped} to all tactical attributes.";
        }
        else if (paramStr == "+")
        {
            // Each attribute is raised on its own and capped at 20, so an attribute already at 20
            // stays there. This branch leaves the status text unchanged.
            Referee.AllowingFlow = (byte)Math.Min(20, Referee.AllowingFlow + 1);
            Referee.Discipline = (byte)Math.Min(20, Referee.Discipline + 1);
            Referee.ImportantMatches = (byte)Math.Min(20, Referee.ImportantMatches + 1);
            Referee.Pressure = (byte)Math.Min(20, Referee.Pressure + 1);
            Referee.Refereeing = (byte)Math.Min(20, Referee.Refereeing + 1);
            Referee.RunningLine = (byte)Math.Min(20, Referee.RunningLine + 1);
            Referee.TimeKeeping = (byte)Math.Min(20, Referee.TimeKeeping + 1);
        }
        else if (paramStr == "-")
        {
            // Each attribute is lowered on its own with a floor of 1. A value of 0 gives
            // Math.Max(1, -1) = 1.
            Referee.AllowingFlow = (byte)Math.Max(1, Referee.AllowingFlow - 1);
            Referee.Discipline = (byte)Math.Max(1, Referee.Discipline - 1);
            Referee.ImportantMatches = (byte)Math.Max(1, Referee.ImportantMatches - 1);
            Referee.Pressure = (byte)Math.Max(1, Referee.Pressure - 1);
            Referee.Refereeing = (byte)Math.Max(1, Referee.Refereeing - 1);
            Referee.RunningLine = (byte)Math.Max(1, Referee.RunningLine - 1);
            Referee.TimeKeeping = (byte)Math.Max(1, Referee.TimeKeeping - 1);
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    /// <summary>
    /// List of sorted official nations for the binding ComboBox.
    /// </summary>
    public static List<string> AvailableNations { get; } =
        NationDatabase.Nations.Values
            .Distinct()
            .OrderBy(n => n)
            .ToList();
}
