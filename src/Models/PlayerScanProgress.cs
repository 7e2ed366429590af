namespace FM26Studio.Models;

/// <summary>
/// Represents the progress of a player memory scan.
/// </summary>
public class PlayerScanProgress
{
    /// <summary>
    /// Gets or sets the completion percentage (0-100).
    /// </summary>
    public int Percentage { get; set; }
    /// <summary>
    /// Gets or sets the current status message (e.g., "Scanning Uid Index...", "Parsing records...").
    /// </summary>
    public string CurrentStatus { get; set; } = string.Empty;
    /// <summary>
    /// Gets or sets the number of processed players.
    /// </summary>
    public long ProcessedPlayers { get; set; }
    /// <summary>
    /// Gets or sets the total number of players in the database.
    /// </summary>
    public long TotalPlayers { get; set; }
    /// <summary>
    /// Gets or sets the last parsed Player object for real-time grid streaming.
    /// </summary>
    public Player? LastParsedPlayer { get; set; }
}
