/*
 * Checks two startup pieces: AobScanner finding a wildcard byte pattern in the fixture's game
 * process, and a signature file deserializing into SignatureConfig.
 */
using System.Diagnostics;
using System.Text.Json;
using FM26Studio.Models;
using FM26Studio.Services;
using Xunit;

namespace FM26Studio.Tests;

[Collection("Game")]
public class StartTests
{
    private readonly GameStandIn _game;

    public StartTests(GameStandIn game) => _game = game;

    [Fact]
    public void AobScanFindsAWildcardPatternAndNothingForAbsentOne()
    {
        nint address = _game.Alloc(16);
        // The bytes start 3 in, so a match must report address + 3 and not the block start.
        _game.Memory.WriteBytes(address + 3, new byte[] { 0xDE, 0xAD, 0xBE, 0xEF, 0x13, 0x37, 0x42, 0x99, 0x5A, 0xA5, 0xC3, 0x3C });
        var process = Process.GetProcessById(_game.GamePid);

        // Both ?? and ? act as one-byte wildcards here, skipping 0x13 and 0x99.
        Assert.Equal(address + 3, AobScanner.ScanProcess(process, "DE AD BE EF ?? 37 42 ? 5A A5 C3 3C"));
        // Only the last byte differs, so the near match must still be rejected and IntPtr.Zero
        // returned.
        Assert.Equal(IntPtr.Zero, AobScanner.ScanProcess(process, "DE AD BE EF 13 37 42 99 5A A5 C3 3D"));
    }

    [Fact]
    public void SignaturesFileInTheReadmeFormLoads()
    {
        const string json = """
            { "Signatures": [
                { "Name": "PrimaryBasePointer", "Pattern": "48 8B 05 ?? ?? ?? ??", "Offset": 3, "InstructionLength": 7 },
                { "Name": "Other", "Pattern": "E8 ?? ?? ?? ??", "Offset": 1, "InstructionLength": 5 } ] }
            """;
        var config = JsonSerializer.Deserialize<SignatureConfig>(json);

        var sig = config!.Signatures.First(s => s.Name == "PrimaryBasePointer");
        // Both entries load, and the numeric Offset and InstructionLength come through unchanged.
        Assert.Equal(2, config.Signatures.Count());
        Assert.Equal("48 8B 05 ?? ?? ?? ??", sig.Pattern);
        Assert.Equal(3, sig.Offset);
        Assert.Equal(7, sig.InstructionLength);
    }
}
