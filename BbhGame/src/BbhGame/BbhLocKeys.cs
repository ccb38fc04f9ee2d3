namespace BbhGame
{
    /// <summary>
    /// Localisation keys. Each value is the key itself, spelled as the constant's name, which is
    /// how the Strings sheet's Key column and the splash screen's "LoadingTexts" children name
    /// them (the same strings as BbhMainFsm's SPLASHTEXT_ constants).
    /// </summary>
    public static class BbhLocKeys
    {
        #region Loading texts

        public const string LoadingText_NewPlayerInstall = "LoadingText_NewPlayerInstall";
        public const string LoadingText_LoadingBundles = "LoadingText_LoadingBundles";
        public const string LoadingText_RetrievingSaveGame = "LoadingText_RetrievingSaveGame";
        public const string LoadingText_SyncCurrencies = "LoadingText_SyncCurrencies";

        #endregion
    }
}
