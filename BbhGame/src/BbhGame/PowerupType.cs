namespace BbhGame
{
    /// <summary>
    /// Powerup (Powerups.Type, LevelData.PowerupUnlock and FastModePowerupUnlock columns). Owned
    /// powerups are keyed by the name.
    /// </summary>
    public enum PowerupType
    {
        /// <summary>
        /// What a missing value reads as.
        /// </summary>
        None = 0,
        /// <summary>
        /// Same value as None, so a level row whose powerup reads as None unlocks nothing; the
        /// sheet may spell it either way.
        /// </summary>
        NONE = None,
        RentedRifle,
        RentedShotgun,
        Coffee,
        DoubleEspresso,
        Birdshot,
        Rifle_HighPoweredRounds,
        ExtendClipRifle1,
        ExtendClipRifle2,
        ExtendClipShotgun,
        Headshot2X,
        Headshot3X,
        KillStreakBoost,
        KillStreakBoost2,
        DoubleXp,
        BuckSent,
        DoeTag,
        CritterBait,
    }
}
