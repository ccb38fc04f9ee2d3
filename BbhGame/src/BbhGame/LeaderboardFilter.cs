namespace BbhGame
{
    /// <summary>
    /// Board shown on the global leaderboard screen, one per LeaderboardId_ tunable.
    /// </summary>
    public enum LeaderboardFilter
    {
        None,
        Stars,
        Level,
        Hunts,
        HuntScore,
        SafariTrophies,
    }
}
