using System.Text;

namespace FM26Studio.Tests;

/// <summary>The game's common shapes, laid out in the stand-in.</summary>
internal static class Layout
{
    public static nint Module(this GameStandIn game, long offset) => game.Engine.ModuleBase + (nint)offset;

    /// <summary>A length-prefixed UTF-8 string, zeroed room after it.</summary>
    public static nint Text(this GameStandIn game, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        nint s = game.Alloc(132);
        game.Memory.WriteU32(s, (uint)bytes.Length);
        game.Memory.WriteBytes(s + 4, bytes);
        return s;
    }

    /// <summary>A name object: a slot holding the string's address.</summary>
    public static nint TextSlot(this GameStandIn game, string text)
    {
        nint slot = game.Alloc(8);
        game.Memory.WriteU64(slot, (ulong)game.Text(text));
        return slot;
    }

    /// <summary>A begin/end pair at root over a new array of the given pointers.</summary>
    public static void Vector(this GameStandIn game, nint root, params nint[] entries)
    {
        nint arr = game.Alloc(8 * entries.Length);
        for (int i = 0; i < entries.Length; i++) game.Memory.WriteU64(arr + i * 8, (ulong)entries[i]);
        game.Memory.WriteU64(root, (ulong)arr);
        game.Memory.WriteU64(root + 8, (ulong)(arr + 8 * entries.Length));
    }

    /// <summary>A new zeroed object whose address is written at slot.</summary>
    public static nint Link(this GameStandIn game, nint slot, int size)
    {
        nint obj = game.Alloc(size);
        game.Memory.WriteU64(slot, (ulong)obj);
        return obj;
    }
}
