using System;
using System.Collections.Generic;
using FM26Studio.Models;

namespace FM26Studio.Services;

/// <summary>
/// Youth academy settings of a club: bytes of the facilities object at club +0x100, laid out as
/// HydrateClubDetails reads them (GameEngineService.cs, offsets in Club.cs).
/// The upgrade flag's offset (Club.OffsetYouthUpgradeFlag, +0x121) is the byte that holds the
/// club's ownership type (GameEngineService.cs, GameEngineService.Staff.cs), so, as in
/// HydrateClubDetails, the flag is never read (always 0) and never written.
/// </summary>
public class ClubYouthService
{
    // Player potential ability, as the player editor reads it (PlayerEditorView.LoadAndSave.cs).
    private const int OffsetPlayerPa = 614;

    private readonly GameEngineService _engine;

    public ClubYouthService(GameEngineService engine)
    {
        _engine = engine;
    }

    private nint ResolveFacilities(long clubBase)
    {
        if (!_engine.IsAttached || clubBase == 0) return IntPtr.Zero;
        ulong facilities = _engine.Memory.ReadU64((nint)clubBase + Club.OffsetFacilitiesBridge);
        return facilities > 0x10000 ? (nint)facilities : IntPtr.Zero;
    }

    /// <summary>
    /// All zeros when detached or when the facilities object is missing.
    /// </summary>
    public (byte f, byte c, byte r, byte i, byte active, byte upgrade, byte category) ReadYouthAcademySetup(long clubBase)
    {
        nint fPtr = ResolveFacilities(clubBase);
        if (fPtr == IntPtr.Zero) return default;

        var mem = _engine.Memory;
        return (mem.ReadU8(fPtr + Club.OffsetYouthFacilities),
                mem.ReadU8(fPtr + Club.OffsetJuniorCoaching),
                mem.ReadU8(fPtr + Club.OffsetYouthRecruitment),
                mem.ReadU8(fPtr + Club.OffsetYouthImportance),
                mem.ReadU8(fPtr + Club.OffsetYouthAcademyActive),
                (byte)0,
                mem.ReadU8(fPtr + Club.OffsetAcademyCategory));
    }

    /// <summary>
    /// Ratings to 20, academy active, no pending upgrade, category 1: the values the view model
    /// shows after the call.
    /// </summary>
    public void MaximizeYouthInfrastructure(long clubBase)
    {
        WriteYouthAcademySetup(clubBase, 20, 20, 20, 20, 1, 0, 1);
    }

    public bool WriteYouthAcademySetup(long clubBase, byte facilities, byte coaching, byte recruitment,
        byte importance, byte active, byte upgrade, byte category)
    {
        nint fPtr = ResolveFacilities(clubBase);
        if (fPtr == IntPtr.Zero) return false;

        var mem = _engine.Memory;
        bool ok = mem.WriteBytes(fPtr + Club.OffsetYouthFacilities, new[] { facilities });
        ok &= mem.WriteBytes(fPtr + Club.OffsetJuniorCoaching, new[] { coaching });
        ok &= mem.WriteBytes(fPtr + Club.OffsetYouthRecruitment, new[] { recruitment });
        ok &= mem.WriteBytes(fPtr + Club.OffsetYouthImportance, new[] { importance });
        ok &= mem.WriteBytes(fPtr + Club.OffsetYouthAcademyActive, new[] { active });
        ok &= mem.WriteBytes(fPtr + Club.OffsetAcademyCategory, new[] { category });
        return ok;
    }

    /// <summary>
    /// Gives each player a potential ability drawn from minPa..maxPa. Returns how many writes
    /// succeeded.
    /// </summary>
    public int ApplyGoldenGeneration(IEnumerable<long> playerAddresses, int minPa, int maxPa)
    {
        if (!_engine.IsAttached) return 0;

        int count = 0;
        foreach (long addr in playerAddresses)
        {
            ushort pa = (ushort)Random.Shared.Next(minPa, maxPa + 1);
            if (_engine.Memory.WriteBytes((nint)addr + OffsetPlayerPa, BitConverter.GetBytes(pa))) count++;
        }
        return count;
    }
}
