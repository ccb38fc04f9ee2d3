namespace BbhGame
{
    /// <summary>
    /// Weapon class (Guns.GunType and HuntData.PrimaryWeapon columns).
    /// </summary>
    public enum GunType
    {
        None,
        Rifle,
        Shotgun,
    }
}
