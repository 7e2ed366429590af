using System;
using FM26Studio.Core;

namespace FM26Studio.Services
{
    /// <summary>
    /// The players grid's quick actions and the club editor's squad registration. Each writes the
    /// fields that ResolveStatusBadge and the player editor read.
    /// </summary>
    public class PlayerMemoryService
    {
        private readonly GameEngineService _engine;

        public PlayerMemoryService(GameEngineService engine)
        {
            _engine = engine;
        }

        private MemoryReader Memory => _engine.Memory;

        private static bool IsCanonical(ulong ptr) => ptr is >= 0x10000 and <= 0x7FFFFFFFFFFF;

        /// <summary>
        /// Morale to Superb (20) at +620, which also ends the unhappy squad state ResolveStatusBadge
        /// reads there; then, on the contract, happiness to 100 at +90 and the transfer request
        /// (0x08) and loan (0x02) bits of the transfer flags at +87 cleared. False when detached or
        /// when the player has no contract.
        /// </summary>
        public bool RemovePlayerUnhappiness(nint playerPtr)
        {
            if (!_engine.IsAttached || playerPtr == IntPtr.Zero) return false;

            Memory.WriteU8(playerPtr + 620, 20);
            nint contract = _engine.ResolvePlayerContract(playerPtr);
            if (contract == IntPtr.Zero) return false;
            Memory.WriteU8(contract + 90, 100);
            Memory.WriteU8(contract + 87, (byte)(Memory.ReadU8(contract + 87) & ~0x0A));
            return true;
        }

        /// <summary>
        /// Empties the injury list (end set to begin) of the block at +248, else +80, else +72,
        /// clears the injury byte at +22 and restores condition (+600) to full, 10000: the fields
        /// ResolveStatusBadge and Player.IsInjured read.
        /// </summary>
        public bool HealPlayer(nint playerPtr)
        {
            if (!_engine.IsAttached || playerPtr == IntPtr.Zero) return false;

            ulong block = Memory.ReadU64(playerPtr + 248);
            if (!IsCanonical(block)) block = Memory.ReadU64(playerPtr + 80);
            if (!IsCanonical(block)) block = Memory.ReadU64(playerPtr + 72);
            if (IsCanonical(block)) Memory.WriteU64((IntPtr)block + 8, Memory.ReadU64((IntPtr)block));

            Memory.WriteU8(playerPtr + 22, 0);
            Memory.WriteU16(playerPtr + 600, 10000);
            return true;
        }

        /// <summary>
        /// Condition (+600) and sharpness (+604) to 10000, the full scale the player editor's
        /// readiness uses.
        /// </summary>
        public bool MaxMatchFitness(nint playerPtr)
        {
            if (!_engine.IsAttached || playerPtr == IntPtr.Zero) return false;

            Memory.WriteU16(playerPtr + 600, 10000);
            Memory.WriteU16(playerPtr + 604, 10000);
            return true;
        }

        public (int RegisteredCount, int HomeGrownCount) RegisterSquadForUefa(nint clubPtr)
        {
            return _engine.Relationships.RegisterSquadForUefa(clubPtr);
        }

        /// <summary>
        /// No code reads a club's registration window, so there is nothing known to write: this
        /// always fails.
        /// </summary>
        public bool UnlockSquadRegistrationAnytime(nint clubPtr, bool enabled)
        {
            return false;
        }
    }
}
