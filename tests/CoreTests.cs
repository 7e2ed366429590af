/*
 * Checks the engine's attach against the GameStandIn process: its process id, its module base and
 * a memory round trip. It then checks that attaching to a process that does not exist fails.
 */
using FM26Studio.Services;
using Xunit;

namespace FM26Studio.Tests;

[Collection("Game")]
public class CoreTests
{
    private readonly GameStandIn _game;

    public CoreTests(GameStandIn game) => _game = game;

    [Fact]
    public void AttachFindsTheGameAndItsModule()
    {
        var engine = _game.Engine;
        Assert.True(engine.IsAttached);
        Assert.Equal(_game.GamePid, engine.ProcessId);

        // The module base must equal the hex start address of the mapping that ends in
        // game_plugin.dll, read from the process's /proc maps.
        string maps = File.ReadAllText($"/proc/{_game.GamePid}/maps");
        string moduleLine = maps.Split('\n').First(l => l.EndsWith("/game_plugin.dll"));
        Assert.Equal(Convert.ToInt64(moduleLine.Split('-')[0], 16), (long)engine.ModuleBase);

        nint address = _game.Alloc(8);
        engine.Memory.WriteU32(address, 0xC0FFEE42);
        Assert.Equal(0xC0FFEE42u, engine.Memory.ReadU32(address));
    }

    [Fact]
    public void AttachToAMissingProcessFails()
    {
        var engine = new GameEngineService();
        try
        {
            Assert.False(engine.Attach("no-such-game-process", 0));
            Assert.False(engine.IsAttached);
        }
        finally
        {
            // Models reach memory through Instance: hand it back to the attached engine.
            GameEngineService.Instance = _game.Engine;
        }
    }
}
