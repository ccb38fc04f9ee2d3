namespace BbhGame
{
    /// <summary>
    /// Gun model (Guns.GunModel and GunSkins.GunModel columns, the saved gun's "Model"). Skin ids
    /// follow GunSkin_{GunModel}_{GunSkinType}.
    /// </summary>
    public enum GunModel
    {
        /// <summary>
        /// What a missing model reads as.
        /// </summary>
        None = 0,
        /// <summary>
        /// Same value as None: a gun saved without a model reads as None and is then matched as
        /// UNSET when the login fills in its model.
        /// </summary>
        UNSET = None,
        Rifle_Economy,
        Rifle_Standard,
        Rifle_Pinpoint,
        Rifle_PeaShooter,
        Rifle_Huntmaster,
        Rifle_MSG,
        Shotgun_Economy,
        Shotgun_Standard,
        Shotgun_Havok,
        Shotgun_Spaz,
    }
}
