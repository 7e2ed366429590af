namespace FM26Studio.Services;

/// <summary>
/// The matchday squad eligibility bypass. It needs a code patch in the game, and no file of the
/// program shows where that patch goes or what it holds, so nothing is installed: every member
/// reports that the bypass is not active.
/// </summary>
public class EligibilityHookService
{
    public bool InstallHook(bool enableBypass, bool forceReinstall) => false;

    public bool IsEligibilityBypassActive() => false;

    public bool SetBypassEnabled(bool enabled) => false;
}
