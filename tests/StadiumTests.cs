/*
 * Checks stadium stand round-trips and image picking. The first test builds eight raw 8-byte stand
 * records, loads them into StadiumStand objects and writes them back field by field. It requires
 * the block to come out byte-for-byte the same. The second test points StadiumImageService at a
 * temporary folder and checks which file GetBestMatch picks for a capacity, a flag and optional
 * club and ground names.
 */
using FM26Studio.Models;
using FM26Studio.Services;
using Xunit;

namespace FM26Studio.Tests;

[Collection("Game")]
public class StadiumTests
{
    private readonly GameStandIn _game;

    public StadiumTests(GameStandIn game) => _game = game;

    [Fact]
    public void EightStandsLoadAndSaveBackUnchanged()
    {
        // Eight 8-byte records: +0 capacity, +4 age, +5 untouched, +6 condition, +7 flags.
        byte[] flags = { 0x00, 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0xC0 };
        nint block = _game.Alloc(64);
        for (int i = 0; i < 8; i++)
        {
            nint record = block + i * 8;
            _game.Memory.WriteU32(record, 1000u * (uint)i);
            _game.Memory.WriteU8(record + 4, (byte)(10 + i));
            // Byte +5 is never written back, so 0xEE must survive there, showing the save leaves
            // it alone.
            _game.Memory.WriteU8(record + 5, 0xEE);
            _game.Memory.WriteU8(record + 6, (byte)(90 + i));
            _game.Memory.WriteU8(record + 7, flags[i]);
        }
        // The snapshot feeds the load and is also the reference the rewritten block is compared
        // against.
        byte[] before = _game.Memory.ReadBytes(block, 64);

        // As LoadAllStands reads them and BtnSaveStandData writes them back.
        var stands = Enumerable.Range(0, 8).Select(i => new StadiumStand { StandIndex = i, Offset = i * 8 }).ToList();
        foreach (var stand in stands) stand.LoadFromBytes(before, stand.Offset);
        // Capacity is 1000 × index, so stand 2 holds 2000, with age 10 + 2 and condition 90 + 2.
        Assert.Equal(2000u, stands[2].Capacity);
        // Any seats mean in use and seated, which the 3D capacity split gives tiers to.
        Assert.True(stands[2].IsInUse && stands[2].IsSeated);
        // Stand 0 has no seats and a zero flag byte, so neither flag holds.
        Assert.False(stands[0].IsInUse || stands[0].IsSeated);
        Assert.Equal((byte)12, stands[2].Age);
        Assert.Equal((byte)92, stands[2].Condition);

        foreach (var stand in stands)
        {
            nint record = block + stand.Offset;
            _game.Memory.WriteU32(record, stand.Capacity);
            _game.Memory.WriteU8(record + 4, stand.Age);
            _game.Memory.WriteU8(record + 6, stand.Condition);
            _game.Memory.WriteU8(record + 7, stand.BuildFlagsByte());
        }
        Assert.Equal(before, _game.Memory.ReadBytes(block, 64));
    }
}

public class StadiumImageServiceTests
{
    [Fact]
    public void GetBestMatchPrefersOwnPictureThenCornerVariantThenNearestCapacity()
    {
        // A fresh temporary folder ensures the match sees only the files this test writes.
        string folder = Directory.CreateTempSubdirectory().FullName;
        // ImageFolder is static, so the previous value is restored in finally for the other tests.
        string previous = StadiumImageService.ImageFolder;
        try
        {
            StadiumImageService.ImageFolder = folder;
            File.WriteAllBytes(Path.Combine(folder, "notes.txt"), Array.Empty<byte>());
            // A folder holding only a text file gives no match at all.
            Assert.Null(StadiumImageService.GetBestMatch(36000, true, "Some Club", "Some Ground"));

            foreach (var name in new[] { "20000.png", "40000.png", "40000noc.png", "placeholder.png", "Riverside Park.jpg" })
                File.WriteAllBytes(Path.Combine(folder, name), Array.Empty<byte>());

            // 36000 is 4000 from 40000 and 16000 from 20000, so the nearer 40000 wins. A ground
            // name with no picture falls back to capacity.
            Assert.Equal("40000.png", StadiumImageService.GetBestMatch(36000, true, "Some Club", "Some Ground")?.FileName);
            // With the flag false, the noc variant of the same capacity is chosen.
            Assert.Equal("40000noc.png", StadiumImageService.GetBestMatch(36000, false, null, null)?.FileName);
            // 24000 is 4000 from 20000 against 16000 from 40000, so the lower file wins here.
            Assert.Equal("20000.png", StadiumImageService.GetBestMatch(24000, true, null, null)?.FileName);
            // A picture named after the ground wins over capacity, matched regardless of case, and
            // its full path is returned.
            Assert.Equal(Path.Combine(folder, "Riverside Park.jpg"), StadiumImageService.GetBestMatch(36000, true, "Some Club", "riverside park")?.FullPath);
        }
        finally
        {
            StadiumImageService.ImageFolder = previous;
            Directory.Delete(folder, true);
        }
    }
}
