namespace BbhGame
{
    /// <summary>
    /// Upgradeable gun part, in the order of the Guns sheet's PartsNeededId_ columns. The name is
    /// also the prefix of the model's variant children ("Barrel_3").
    /// </summary>
    public enum GunPartType
    {
        None,
        Stock,
        Action,
        Trigger,
        Barrel,
        Sight,
        Magazine,
    }
}
