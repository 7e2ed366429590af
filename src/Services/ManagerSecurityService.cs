namespace FM26Studio.Services;

/// <summary>
/// Job security of the human manager. No file of the program shows where the board's sacking
/// state lives, so SetUnsackable writes nothing and reports failure.
/// </summary>
public class ManagerSecurityService
{
    public static ManagerSecurityService Instance { get; } = new();

    public bool SetUnsackable(bool unsackable) => false;
}
