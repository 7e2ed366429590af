using System;
using System.Collections.Generic;
using System.Linq;
using FM26Studio.Core;

namespace FM26Studio.Models;

/// <summary>
/// Represents the outcome of a single memory operation against the native game process.
/// Encapsulates whether the read/write succeeded, the resulting value or error context, and any OS-level Win32 error code.
/// </summary>
public class MemoryOperationResult<T>
{
	/// <summary>
	/// Fixed by the constructor that was used and never changes afterwards; Value is only
	/// meaningful when this is true.
	/// </summary>
	public bool IsSuccess { get; }
	private readonly T? _value;
	/// <summary>
	/// On failure this is default(T): null for reference types, zero or false for value types.
	/// Check IsSuccess rather than inspecting Value.
	/// </summary>
	public T? Value => _value;
	public string? ErrorMessage { get; }

	/// <summary>
	/// Win32 error code from the OS when a read or write fails.
	/// 0 indicates no error (unknown); positive values map to Win32 error codes (e.g., 5 = access denied, 299 = partial read).
	/// </summary>
	public int Win32ErrorCode { get; }

	/// <summary>
	/// Constructs a successful operation result wrapping the read/write value and Win32 success status.
	/// </summary>
	public MemoryOperationResult(T value)
	{
		IsSuccess = true;
		_value = value;
		ErrorMessage = null;
		// A success always reports 0.
		Win32ErrorCode = 0; // ERROR_SUCCESS
	}

	/// <summary>
	/// Constructs a failed operation result wrapping the error message and Win32 error code.
	/// </summary>
	public MemoryOperationResult(string errorMessage, int win32ErrorCode = 0)
	{
		// The code defaults to 0 when the caller has none, so 0 alone does not separate success
		// from failure; IsSuccess does.
		IsSuccess = false;
		// The failure result carries no partial data, even when a read partly completed.
		_value = default;
		ErrorMessage = errorMessage;
		Win32ErrorCode = win32ErrorCode;
	}

	/// <summary>
	/// Convenience static factory for constructing a successful result instance.
	/// </summary>
	public static MemoryOperationResult<T> Success(T value) => new(value);

	/// <summary>
	/// Convenience static factory for constructing a failed result instance.
	/// </summary>
	public static MemoryOperationResult<T> Fail(string message, int win32ErrorCode = 0) => new(message, win32ErrorCode);
}

/// <summary>
/// View model of a single player within the internal Player Comparison Window.
/// </summary>
public class ComparisonPlayerModel
{
    /// <summary>
    /// A null override means the score is computed from Attributes. Once set, the override replaces
    /// the formula until null is assigned again.
    /// </summary>
    private double? _overrideTikiTaka;
    private double? _overrideGegenpress;
    private double? _overrideCounterAttack;

    /// <summary>
    /// Gets or sets the unique identifier (UID) of the player.
    /// </summary>
    public uint Uid { get; set; }

    public string Name { get; set; } = string.Empty;
    public string Club { get; set; } = string.Empty;
    public int Age { get; set; }

    public ushort Ca { get; set; }
    public ushort Pa { get; set; }

    /// <summary>
    /// Keys are PlayerAttribute values cast to int.
    /// </summary>
    public Dictionary<int, byte> Attributes { get; set; } = new Dictionary<int, byte>();
    public nint BasePointer { get; set; }

    public byte GetAttribute(PlayerAttribute attr)
    {
        // A missing attribute counts as 1, the scale minimum, rather than 0.
        return Attributes.TryGetValue((int)attr, out var val) ? val : (byte)1;
    }

    public double TikiTakaDna
    {
        // Seven attributes at a maximum of 20 sum to 140, so the score is a percentage to one
        // decimal. All at 15 gives 105 / 140 = 75.0, and all missing gives 7 / 140 = 5.0.
        get => _overrideTikiTaka ?? Math.Round(
            (
                GetAttribute(PlayerAttribute.Passing) +
                GetAttribute(PlayerAttribute.FirstTouch) +
                GetAttribute(PlayerAttribute.Technique) +
                GetAttribute(PlayerAttribute.Decisions) +
                GetAttribute(PlayerAttribute.Vision) +
                GetAttribute(PlayerAttribute.Composure) +
                GetAttribute(PlayerAttribute.Teamwork)
            ) / 140.0 * 100.0, 1);
        set => _overrideTikiTaka = value;
    }

    public double GegenpressDna
    {
        get => _overrideGegenpress ?? Math.Round(
            (
                GetAttribute(PlayerAttribute.WorkRate) +
                GetAttribute(PlayerAttribute.Stamina) +
                GetAttribute(PlayerAttribute.Aggression) +
                GetAttribute(PlayerAttribute.Anticipation) +
                GetAttribute(PlayerAttribute.Acceleration) +
                GetAttribute(PlayerAttribute.Pace) +
                GetAttribute(PlayerAttribute.Determination)
            ) / 140.0 * 100.0, 1);
        set => _overrideGegenpress = value;
    }

    public double CounterAttackDna
    {
        get => _overrideCounterAttack ?? Math.Round(
            (
                GetAttribute(PlayerAttribute.Pace) +
                GetAttribute(PlayerAttribute.Acceleration) +
                GetAttribute(PlayerAttribute.OffTheBall) +
                GetAttribute(PlayerAttribute.Finishing) +
                GetAttribute(PlayerAttribute.Dribbling) +
                GetAttribute(PlayerAttribute.Passing) +
                GetAttribute(PlayerAttribute.Composure)
            ) / 140.0 * 100.0, 1);
        set => _overrideCounterAttack = value;
    }
}

/// <summary>
/// Read-only view model representing a side-by-side attribute difference row.
/// </summary>
public class ComparisonAttributeRow
{
    public string Name { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public byte Val1 { get; set; }
    public byte Val2 { get; set; }

    /// <summary>
    /// Bytes are widened to int before subtracting, so 12 vs 15 gives -3 rather than wrapping.
    /// </summary>
    public int Diff => Val1 - Val2;
    /// <summary>
    /// Positive values get a "+"; zero shows "0" and negative values keep their own sign.
    /// </summary>
    public string DiffDisplay => Diff > 0 ? $"+{Diff}" : Diff.ToString();

    /// <summary>
    /// Each column is coloured from its own side: higher green, lower red, equal grey.
    /// </summary>
    public string Val1Color => Val1 > Val2 ? "#10B981" : (Val1 < Val2 ? "#EF4444" : "#CBD5E1");
    public string Val2Color => Val2 > Val1 ? "#10B981" : (Val2 < Val1 ? "#EF4444" : "#CBD5E1");
    public string DiffColor => Diff > 0 ? "#10B981" : (Diff < 0 ? "#EF4444" : "#64748B");

    public ComparisonAttributeRow(string name, string category, byte val1, byte val2)
    {
        Name = name;
        Category = category;
        Val1 = val1;
        Val2 = val2;
    }
}
