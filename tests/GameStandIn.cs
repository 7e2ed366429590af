using System.Diagnostics;
using FM26Studio.Core;
using FM26Studio.Services;
using Xunit;

namespace FM26Studio.Tests;

/// <summary>
/// Starts the game stand-in (stubs/fm.c) once for the test run and attaches the program's engine
/// to it with the real Attach. Tests lay out the game's structures in the room after the module's
/// fixed offsets, through the engine's own MemoryReader.
/// </summary>
public sealed class GameStandIn : IDisposable
{
    private const long RoomStart = 0x5000000;
    private const long RoomSize = 0x1000000;

    private readonly Process _game;
    private long _next = RoomStart;

    public GameEngineService Engine { get; } = new GameEngineService();
    public MemoryReader Memory => Engine.Memory;

    public GameStandIn()
    {
        var start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "fm")) { RedirectStandardOutput = true };
        _game = Process.Start(start)!;
        _game.StandardOutput.ReadLine(); // the module is mapped once it prints its base

        // Other stand-ins may run on this machine: take the index whose process is ours.
        for (int index = 0; Engine.Attach("fm", index); index++)
        {
            if (Engine.ProcessId == _game.Id) return;
        }
        throw new InvalidOperationException("Could not attach to the game stand-in");
    }

    public int GamePid => _game.Id;

    /// <summary>Zeroed room for one object inside the game's module.</summary>
    public nint Alloc(int size)
    {
        long offset = _next;
        _next += (size + 15) & ~15;
        if (_next > RoomStart + RoomSize) throw new InvalidOperationException("Out of room in the game stand-in");
        nint address = Engine.ModuleBase + (nint)offset;
        Memory.WriteBytes(address, new byte[size]);
        return address;
    }

    public void Dispose()
    {
        try { _game.Kill(); _game.WaitForExit(); } catch { }
    }
}

[CollectionDefinition("Game")]
public sealed class GameCollection : ICollectionFixture<GameStandIn> { }
