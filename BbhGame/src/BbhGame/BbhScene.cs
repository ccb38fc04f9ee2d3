namespace BbhGame
{
    /// <summary>
    /// Named LgUniqueId values of objects in the minigame scenes.
    /// </summary>
    public static class BbhScene
    {
        /// <summary>
        /// Each value is the FNV-1a 32-bit hash of "BbhScene.ObjectUIDs.&lt;member&gt;" with the top bit
        /// cleared (checked against every literal id in the code for clashes).
        /// </summary>
        public enum ObjectUIDs
        {
            #region Duck hunt

            MINIGAME_DUCKHUT_GAME_OBJECT = 1510090950,
            MINIGAME_DUCKHUNT_INTRO_OBJECT = 1183005982,
            DUCKHUNT_INTRO_CAMERA_POSITION_OBJECT = 1095104414,
            DUCKHUNT_PLAYING_CAMERA_POSITION_OBJECT = 999656734,
            DUCKHUNT_DUCK_SPAWN_LOCATIONS = 96250368,
            DUCKHUNT_DUCK_FINISHING_LOCATIONS = 968348234,
            DUCKHUNT_DOG = 1642253392,

            #endregion
        }
    }
}
