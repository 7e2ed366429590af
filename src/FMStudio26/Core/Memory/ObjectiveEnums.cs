namespace FMStudio26.Core.Memory;

/// <summary>
/// How much the board cares about an objective: the raw byte at objective +45.
/// </summary>
public enum ObjectiveImportance : byte
{
    Optional = 1,
    Preferred = 4,
    Desired = 5,
    Important = 7,
    Required = 8,
    NonNegotiable = 10
}

/// <summary>
/// Progress of an objective: the raw byte at objective +56.
/// </summary>
public enum ObjectiveStatus : byte
{
    Active,
    OnTrack,
    Completed,
    Failed
}
