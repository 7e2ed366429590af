namespace FM26Studio.ViewModels
{
    /// <summary>
    /// The kind of record the Customize Search panel filters; each has its own FilterEngine.
    /// </summary>
    public enum SearchEntityType
    {
        Player,
        Coach,
        Club
    }
}
