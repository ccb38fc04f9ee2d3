namespace BbhGame
{
    /// <summary>
    /// Named LgUniqueId values of GUI prefab objects.
    /// </summary>
    public static class BbhGui
    {
        /// <summary>
        /// Where another screen already looks the same object up by a literal id, the value is that
        /// literal; the others are the FNV-1a 32-bit hash of "BbhGui.Id.&lt;member&gt;" with the top bit
        /// cleared (checked against every literal id in the code for clashes).
        /// </summary>
        public enum Id
        {
            #region Gun store

            View_Upgrade_Bg = 33555467,
            /// <summary>
            /// As BbhGunStoreFsm looks up its gun collider.
            /// </summary>
            Gun_Collider = 1436381062,
            GunSkin_Collider = 1205473341,
            Gun_SpinContainer = 1275756509,
            Gun_SpinTargetLookat = 1028208977,

            #endregion

            #region Halloween effects

            MainPrefab = 1168527994,
            CobWebPanel = 1911180679,

            #endregion
        }
    }
}
