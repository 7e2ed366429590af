using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FM26Studio.Core;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    /// <summary>
    /// The player list and the player reader, and the services behind the players grid's quick
    /// actions.
    /// </summary>
    public partial class GameEngineService
    {
        private PlayerFreezer? _freezer;
        private PlayerMemoryService? _playerMemory;

        public PlayerFreezer Freezer => _freezer ??= new PlayerFreezer(this);

        public PlayerMemoryService PlayerMemory => _playerMemory ??= new PlayerMemoryService(this);

        /// <summary>
        /// Reads every player of the entity list whose begin/end pair sits at ModuleBase +
        /// 0x4E49678 / + 0x4E49680, the list FindNationEntityPointer and the city scans walk
        /// (GameEngineService.DetailsAndCities.cs). Entries with no readable player are skipped. Progress
        /// runs from 0 to 100; detached or with an empty list the result is empty.
        /// </summary>
        public async Task<List<Player>> ScanPlayersAsync(IProgress<int> progress)
        {
            return await Task.Run(() =>
            {
                var players = new List<Player>();
                int reported = 0;
                progress?.Report(0);
                if (IsAttached && ModuleBase != IntPtr.Zero)
                {
                    ulong begin = Memory.ReadU64(ModuleBase + 0x4E49678);
                    ulong end = Memory.ReadU64(ModuleBase + 0x4E49680);
                    int count = IsCanonicalPtr(begin) && end > begin ? (int)((end - begin) / 8) : 0;
                    byte[]? entries = count > 0 ? Memory.ReadBytes((IntPtr)begin, count * 8) : null;
                    if (entries != null)
                    {
                        // The human manager's club, compared with each player's club through the
                        // chain ResolveClubName follows (+304, then +48).
                        nint humanClub = GetClubBase();
                        for (int i = 0; i < count; i++)
                        {
                            var p = ReadPlayer((IntPtr)BitConverter.ToUInt64(entries, i * 8));
                            if (p != null)
                            {
                                p.IsCurrentClubPlayer = humanClub != IntPtr.Zero &&
                                    (nint)Memory.ReadU64((IntPtr)Memory.ReadU64(p.BasePointer + 304) + 48) == humanClub;
                                players.Add(p);
                            }
                            int percent = (int)((i + 1L) * 100 / count);
                            if (percent != reported) progress?.Report(reported = percent);
                        }
                    }
                }
                if (reported != 100) progress?.Report(100);
                return players;
            });
        }

        /// <summary>
        /// Reads the fields the players grid, the search and the filters use. Null when detached,
        /// for an implausible address, or when no name can be read there. The person block sits at
        /// +648, 248 bytes further in the "shifted player" layout, as HydratePlayerPersonalDetails
        /// reads it; StructShift keeps that shift for the attribute helpers and HydrateSquadDetails.
        /// </summary>
        public Player? ReadPlayer(nint playerPtr)
        {
            if (!IsAttached || !IsCanonicalPtr((ulong)playerPtr.ToInt64())) return null;

            try
            {
                int shift = ModuleBase != IntPtr.Zero && Memory.ReadU64(playerPtr) == (ulong)(ModuleBase.ToInt64() + 0x4785308) ? 248 : 0;
                nint person = playerPtr + 648 + shift;

                // Name fields as HydratePlayerPersonalDetails reads them (person +80, +88, +64).
                string first = CleanDisplayString(ReadSizedNameString(person + 80));
                string last = CleanDisplayString(ReadSizedNameString(person + 88));
                string common = CleanDisplayString(ReadSizedNameString(person + 64));
                string name = !string.IsNullOrEmpty(common) ? common : $"{first} {last}".Trim();
                if (name.Length == 0) return null;

                string club = ResolveClubName(playerPtr);
                var (position, weight) = ResolvePositions(playerPtr);
                string nation = ResolveNationEntityName(Memory.ReadU64(person + 104));

                // Uid, CA, PA and birth year where the player editor reads them
                // (PlayerEditorView.LoadAndSave.cs: +660, +612, +614, +786); the uid and the
                // birth year are person fields (+12, +138), so they move with the shift.
                ushort ca = Memory.ReadU16(playerPtr + 612);
                ushort pa = Memory.ReadU16(playerPtr + 614);
                ushort birthYear = Memory.ReadU16(person + 138);
                ushort height = Memory.ReadU16(playerPtr + 558);
                uint price = Memory.ReadU32(playerPtr + 564);

                return new Player
                {
                    BasePointer = playerPtr,
                    StructShift = shift,
                    Uid = Memory.ReadU32(person + 12),
                    Name = name,
                    NormalizedName = StringUtils.RemoveDiacritics(name),
                    FirstName = first,
                    LastName = last,
                    CommonName = common,
                    Club = club,
                    NormalizedClub = StringUtils.RemoveDiacritics(club),
                    Position = position,
                    PositionWeight = weight,
                    Ca = ca <= 200 ? ca : (ushort)0,
                    Pa = pa <= 200 ? pa : (ushort)0,
                    Age = birthYear >= 1960 && birthYear <= 2015 ? 2026 - birthYear : 0,
                    Nationalities = nation.Length > 0 ? nation : "-",
                    // The person's female flag, as ReadStaffFromPointer reads it (.2.cs:715).
                    IsFemale = (Memory.ReadU8(person + 25) & 0x10) != 0,
                    // Height, caps and goals as HydratePlayerPersonalDetails reads them; condition
                    // and asking price as HydrateSquadDetails does.
                    Height = height >= 140 && height <= 220 ? height : (ushort)0,
                    Caps = Memory.ReadU8(person + 308),
                    Goals = Memory.ReadU8(person + 310),
                    Condition = Memory.ReadU16(playerPtr + 600),
                    AskingPrice = price == uint.MaxValue || price > 2000000000 ? 0 : price
                };
            }
            catch { return null; }
        }
    }
}
