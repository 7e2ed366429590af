using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FM26Studio.Models;

namespace FM26Studio.Services
{
    /// <summary>
    /// Finds the players' agents and writes an agent's fields. No code in the project shows where
    /// a player's agent, or an agent's own fields, live in the game's memory, so the scan finds no
    /// agent and a save writes nothing.
    /// </summary>
    public class AgentService
    {
        private readonly GameEngineService _engine;
        // Used when a scan is given no progress of its own.
        private readonly IProgress<string>? _progress;

        public AgentService(GameEngineService engine, IProgress<string>? progress = null)
        {
            _engine = engine;
            _progress = progress;
        }

        public Task<List<AgentModel>> ScanAllAgentsAsync(List<Player> players, IProgress<string> progress)
        {
            (progress ?? _progress)?.Report(_engine.IsAttached
                ? "Agents: their place in the game's memory is unknown."
                : "Agents: not attached.");
            return Task.FromResult(new List<AgentModel>());
        }

        /// <summary>
        /// Writes Scope, Patience, Business, AgencySize and ToutingClients. Returns false: where
        /// they live is unknown.
        /// </summary>
        public bool SaveAgent(AgentModel agent)
        {
            return false;
        }
    }
}
