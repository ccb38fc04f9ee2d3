namespace BbhGame
{
    /// <summary>
    /// LgUniqueId values of hunt report objects looked up by name rather than by a bare number.
    /// Where BbhHuntReportFsm (same prefab) or another screen already looks the object up by a
    /// literal id, the value is that literal; the others are the FNV-1a 32-bit hash of
    /// "BbhGuiObjectUIDs.&lt;member&gt;" with the top bit cleared (checked against every literal id in
    /// the code for clashes).
    /// </summary>
    public enum BbhGuiObjectUIDs
    {
        /// <summary>
        /// The NGUI camera under UIRoot, as BbhAnimalFsm and HuntMapHelperFsm look it up.
        /// </summary>
        GuiCamera = 1430168513,
        ScrollAnimalCamera = 857572202,
        KillCamScrollAnimal = 1432173402,
        HuntReportTallyLabel = 724257503,
        /// <summary>
        /// As BbhHuntReportFsm looks up its star requirement label.
        /// </summary>
        HuntReportStarReqLabel = 1438019137,
        HuntReportStar1 = 256436346,
        HuntReportStar2 = 239658727,
        HuntReportStar3 = 222881108,
        /// <summary>
        /// As BbhHuntReportFsm looks up its animal scroll view.
        /// </summary>
        ScrollAnimalScrollView = 1438622350,
        /// <summary>
        /// As BbhHuntReportFsm looks up its scroll animals container.
        /// </summary>
        ScrollKillCamAnimalsContainer = 1438634165,
    }
}
