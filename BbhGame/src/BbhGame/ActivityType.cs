namespace BbhGame
{
    /// <summary>
    /// What a map node or minigame row starts (HuntData.Type and MiniGame.Type columns).
    /// </summary>
    public enum ActivityType
    {
        None,
        Hunt,
        Minigame_Pappys,
        Minigame_DuckHunt,
        Minigame_TireFire,
        Minigame_ShootingShack,
        Minigame_SodaPult,
        Minigame_NightOfTheGnomes,
    }
}
