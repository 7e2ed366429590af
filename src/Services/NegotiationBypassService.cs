using System;

namespace FM26Studio.Services;

/// <summary>
/// The negotiation toggles of the club editor. Only "all players interested" has a known place:
/// bit 0 of the human manager's staff flags at +1028 (StaffEditorView.xaml.cs:552, 837). Forced
/// transfer and contract acceptance have none in the program, so those report failure.
/// </summary>
public class NegotiationBypassService
{
    private readonly GameEngineService _engine;

    public NegotiationBypassService(GameEngineService engine)
    {
        _engine = engine;
    }

    public bool SetForceTransferAcceptance(bool enabled) => false;

    public bool SetForceContractAcceptance(bool enabled) => false;

    /// <summary>
    /// False when detached or before the human manager has been found (CachedHumanStaffBase).
    /// </summary>
    public bool SetAllPlayersInterested(bool enabled)
    {
        nint staffBase = _engine.CachedHumanStaffBase;
        if (!_engine.IsAttached || staffBase == IntPtr.Zero) return false;

        byte flags = _engine.Memory.ReadU8(staffBase + 1028);
        flags = enabled ? (byte)(flags | 1) : (byte)(flags & ~1);
        return _engine.Memory.WriteBytes(staffBase + 1028, new[] { flags });
    }
}
