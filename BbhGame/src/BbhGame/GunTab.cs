namespace BbhGame
{
    /// <summary>
    /// Tab of the gun screen: the primary or the secondary weapon.
    /// </summary>
    public enum GunTab
    {
        Primary,
        Secondary,
    }
}
