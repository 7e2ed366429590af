using System;
using System.Collections.Generic;
using System.Threading;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    /// <summary>
    /// Locks a player's attributes, condition, sharpness and morale: the bytes read at freeze time
    /// are written back on a timer until the player is unfrozen. Players are keyed by base pointer.
    /// </summary>
    public class PlayerFreezer
    {
        // Attribute blocks past StructShift, as Player.ReadScaledAttribute reads them: the scaled
        // attributes 351-404 and the direct ones 760-767 (PlayerEditorView.AttributesAndOlderVersions.cs).
        private static readonly (int Offset, int Length)[] AttributeBlocks = { (351, 54), (760, 8) };
        // Condition, sharpness and morale (PlayerEditorView.LoadAndSave.cs).
        private static readonly (int Offset, int Length)[] StateFields = { (600, 2), (604, 2), (620, 1) };

        private const int WriteBackIntervalMs = 500;

        private readonly GameEngineService _engine;
        private readonly Dictionary<ulong, List<(nint Address, byte[] Value)>> _frozen = new();
        private readonly Timer _timer;

        public PlayerFreezer(GameEngineService engine)
        {
            _engine = engine;
            _timer = new Timer(_ => WriteBackFrozenValues(), null, WriteBackIntervalMs, WriteBackIntervalMs);
        }

        public void FreezePlayer(Player player)
        {
            if (player == null || player.BasePointer == IntPtr.Zero) return;

            var values = new List<(nint, byte[])>();
            void Take(nint address, int length)
            {
                byte[]? bytes = _engine.Memory.ReadBytes(address, length);
                if (bytes != null) values.Add((address, bytes));
            }
            foreach (var (offset, length) in AttributeBlocks) Take(player.BasePointer + player.StructShift + offset, length);
            foreach (var (offset, length) in StateFields) Take(player.BasePointer + offset, length);

            lock (_frozen) _frozen[(ulong)player.BasePointer.ToInt64()] = values;
        }

        public void UnfreezePlayer(ulong basePtr)
        {
            lock (_frozen) _frozen.Remove(basePtr);
        }

        public bool IsFrozen(ulong basePtr)
        {
            lock (_frozen) return _frozen.ContainsKey(basePtr);
        }

        /// <summary>
        /// One write-back pass over every frozen player. MemoryReader skips bytes that still hold
        /// the frozen value, so only changed fields are written.
        /// </summary>
        internal void WriteBackFrozenValues()
        {
            lock (_frozen)
            {
                foreach (var values in _frozen.Values)
                    foreach (var (address, value) in values)
                        _engine.Memory.WriteBytes(address, value);
            }
        }
    }
}
