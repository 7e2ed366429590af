namespace FM26Studio.Models
{
    /// <summary>
    /// Attribute keys of ComparisonPlayerModel.Attributes (cast to int).
    /// </summary>
    public enum PlayerAttribute
    {
        Acceleration,
        Aggression,
        Anticipation,
        Composure,
        Decisions,
        Determination,
        Dribbling,
        Finishing,
        FirstTouch,
        OffTheBall,
        Pace,
        Passing,
        Stamina,
        Teamwork,
        Technique,
        Vision,
        WorkRate
    }

    /// <summary>
    /// Nation byte +491 (GameEngineService.CompetitionsAndNations.cs: 0 reads as Accumulative, saved as the enum value).
    /// </summary>
    public enum GainNationalityType : byte
    {
        Accumulative = 0,
        Continuous = 1
    }

    /// <summary>
    /// Nation byte +492: 1 Developed, 2 Developing, anything else Third World.
    /// </summary>
    public enum NationDevelopmentState : byte
    {
        Developed = 1,
        Developing = 2,
        ThirdWorld = 3
    }

    /// <summary>
    /// Secondary nation byte +1949: 1 very important to 4 useless.
    /// </summary>
    public enum NationGameImportance : byte
    {
        VeryImportant = 1,
        Important = 2,
        Unimportant = 3,
        Useless = 4
    }

    /// <summary>
    /// Game build of a detected process; the name is "FM" plus the executable's major version.
    /// </summary>
    public enum GameVersion
    {
        FM17,
        FM23,
        FM26,
        FM27
    }
}
