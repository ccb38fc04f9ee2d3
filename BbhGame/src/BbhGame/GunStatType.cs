namespace BbhGame
{
    /// <summary>
    /// Gun stat shown and upgraded in the gun screens, in the order of the Guns sheet's _Levels
    /// columns.
    /// </summary>
    public enum GunStatType
    {
        None,
        Damage,
        FireRate,
        Recoil,
        Magazine,
        ReloadSpeed,
        AimSpeed,
    }
}
