namespace FM26Studio.Services
{
    /// <summary>
    /// The services the engine's other parts read through. Each is made the first time it is read
    /// and kept: they hold this engine's Memory, which stays the same instance across Attach.
    /// </summary>
    public partial class GameEngineService
    {
        private NationMemoryService? _nationMemory;
        private RefereeMemoryService? _refereeMemory;
        private RelationshipManager? _relationships;

        public NationMemoryService NationMemory => _nationMemory ??= new NationMemoryService(this);
        public RefereeMemoryService RefereeMemory => _refereeMemory ??= new RefereeMemoryService(this);
        public RelationshipManager Relationships => _relationships ??= new RelationshipManager(this);
    }
}
