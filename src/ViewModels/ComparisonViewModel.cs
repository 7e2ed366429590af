/*
 * Builds a side-by-side comparison of two players from live game memory. LoadSlotFromPlayer reads
 * CA, PA and the listed attributes into a new snapshot and assigns it to a slot property. Each
 * slot setter raises its change and rebuilds AttributeRows, which stays an empty list until both
 * slots hold a snapshot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.ViewModels;

/// <summary>
/// Two-slot player comparison for PlayerComparisonView. Each slot is a snapshot read from the
/// player's record when it is loaded; AttributeRows pairs the two slots once both are filled.
/// </summary>
public class ComparisonViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The compared attributes with their scaled record offsets (the same offsets as
    /// PlayerEditorView.RegisterAttributeMaps).
    /// </summary>
    private static readonly (PlayerAttribute Attr, string Category, int Offset)[] ComparedAttributes =
    {
        (PlayerAttribute.Dribbling, "Technical", 352),
        (PlayerAttribute.Finishing, "Technical", 353),
        (PlayerAttribute.FirstTouch, "Technical", 373),
        (PlayerAttribute.Passing, "Technical", 358),
        (PlayerAttribute.Technique, "Technical", 374),
        (PlayerAttribute.Aggression, "Mental", 396),
        (PlayerAttribute.Anticipation, "Mental", 368),
        (PlayerAttribute.Composure, "Mental", 403),
        (PlayerAttribute.Decisions, "Mental", 369),
        (PlayerAttribute.Determination, "Mental", 402),
        (PlayerAttribute.OffTheBall, "Mental", 357),
        (PlayerAttribute.Teamwork, "Mental", 379),
        (PlayerAttribute.Vision, "Mental", 361),
        (PlayerAttribute.WorkRate, "Mental", 380),
        (PlayerAttribute.Acceleration, "Physical", 385),
        (PlayerAttribute.Pace, "Physical", 389),
        (PlayerAttribute.Stamina, "Physical", 388),
    };

    private readonly GameEngineService _engine;
    /// <summary>
    /// Null until a slot is loaded. The null! only quiets the nullable checks, so RebuildRows tests
    /// both fields before pairing them.
    /// </summary>
    private ComparisonPlayerModel _player1 = null!;
    private ComparisonPlayerModel _player2 = null!;
    private List<ComparisonAttributeRow> _attributeRows = new();

    public ComparisonViewModel(GameEngineService engine)
    {
        _engine = engine;
    }

    public ComparisonPlayerModel Player1
    {
        get => _player1;
        // Every assignment rebuilds the rows. Filling the first slot gives an empty list, and
        // filling the second gives the paired rows.
        set { _player1 = value; OnPropertyChanged(nameof(Player1)); RebuildRows(); }
    }

    public ComparisonPlayerModel Player2
    {
        get => _player2;
        set { _player2 = value; OnPropertyChanged(nameof(Player2)); RebuildRows(); }
    }

    public List<ComparisonAttributeRow> AttributeRows
    {
        get => _attributeRows;
        private set { _attributeRows = value; OnPropertyChanged(nameof(AttributeRows)); }
    }

    /// <summary>Slot 1 fills Player1; any other slot fills Player2.</summary>
    public void LoadSlotFromPlayer(int slotIndex, Player player)
    {
        // Without a base pointer or an attached game, both slots stay as they were and no error is
        // raised.
        if (player == null || player.BasePointer == 0 || !_engine.IsAttached) return;

        var mem = _engine.Memory;
        nint basePtr = player.BasePointer;
        var model = new ComparisonPlayerModel
        {
            Uid = player.Uid,
            Name = player.Name,
            Club = player.Club,
            Age = player.Age,
            // CA and PA are read live at the offsets PlayerEditorView.LoadDataFromMemory uses.
            Ca = mem.ReadU16(basePtr + 612),
            Pa = mem.ReadU16(basePtr + 614),
            BasePointer = basePtr
        };
        foreach (var (attr, _, offset) in ComparedAttributes)
        {
            // Each attribute is one byte at the base plus its offset. For example, stored 73 gives
            // (73+4)/5 = 15, stored 3 gives 1, and 255 gives 51, which is clamped to 20.
            byte raw = mem.ReadU8(basePtr + offset);
            // Same rounding as the editor: stored value*5, shown 1-20.
            model.Attributes[(int)attr] = (byte)(raw == 0 ? 1 : Math.Clamp((raw + 4) / 5, 1, 20));
        }

        // Assigning through the property rather than the field is what raises the change and
        // rebuilds the rows.
        if (slotIndex == 1) Player1 = model;
        else Player2 = model;
    }

    private void RebuildRows()
    {
        // A fresh empty list, rather than the old rows, clears the grid while a slot is empty.
        if (_player1 == null || _player2 == null)
        {
            AttributeRows = new List<ComparisonAttributeRow>();
            return;
        }
        // Rows keep the order of ComparedAttributes: technical, then mental, then physical. Each
        // row is labelled with its enum name, such as OffTheBall.
        AttributeRows = ComparedAttributes
            .Select(a => new ComparisonAttributeRow(a.Attr.ToString(), a.Category, _player1.GetAttribute(a.Attr), _player2.GetAttribute(a.Attr)))
            .ToList();
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
