namespace BbhGame
{
    /// <summary>
    /// Every animal a hunt can spawn. Names double as prefab names in AnimalsBundle, sheet values
    /// (Animals.Type, AreaData.MonsterType, SpawnableCritters, TrophyExtendedData.Animal) and
    /// tunable suffixes (RackPoints_{name}), so they must match the data exactly. The hunt loader
    /// instantiates every value except INVALID and the Rare_ ones, which is why None and INVALID
    /// share one value.
    /// </summary>
    public enum AnimalType
    {
        /// <summary>
        /// No animal; also what a missing sheet value reads as.
        /// </summary>
        None = 0,
        /// <summary>
        /// Same value as None, so the hunt loader's INVALID skip also skips None.
        /// </summary>
        INVALID = None,
        WhiteTail_Female,
        WhiteTail_Buck,
        WhiteTail_BigBuck,
        WhiteTail_MonsterBuck,
        Elk_Female,
        Elk_Buck,
        Elk_BigBuck,
        Elk_MonsterBuck,
        BigHorn_Female,
        BigHorn_Buck,
        BigHorn_BigBuck,
        BigHorn_MonsterBuck,
        BlueBird,
        Cougar,
        Fox,
        Pigeon,
        Possum,
        Rabbit,
        Raccoon,
        Skunk,
        Squirrel,
        Wolf,
        /// <summary>
        /// Rare variants use the model of their base critter (Fox, BlueBird, Cougar) and are never
        /// loaded on their own.
        /// </summary>
        Rare_White_Fox,
        Rare_Cardinal,
        Rare_Black_Cougar,
    }
}
