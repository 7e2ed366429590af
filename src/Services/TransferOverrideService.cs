namespace FM26Studio.Services;

/// <summary>
/// Transfer override toggles of the club editor. The editor only creates it; it has no members.
/// </summary>
public class TransferOverrideService
{
    public TransferOverrideService(GameEngineService engine)
    {
    }
}
