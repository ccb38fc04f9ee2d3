namespace BbhGame
{
    /// <summary>
    /// Look of a gun skin (GunSkins.GunSkinType column). Default is what a missing value reads as.
    /// </summary>
    public enum GunSkinType
    {
        Default,
        BlackLeather,
        GreenCamo,
        BlueCamo,
        RedCamo,
        WhiteCamo,
        Championship,
    }
}
