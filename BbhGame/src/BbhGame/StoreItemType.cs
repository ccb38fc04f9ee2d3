namespace BbhGame
{
    /// <summary>
    /// What a store pack gives (Store.ItemType column).
    /// </summary>
    public enum StoreItemType
    {
        None,
        /// <summary>
        /// Cash.
        /// </summary>
        SoftCurrency,
        /// <summary>
        /// Jugs.
        /// </summary>
        HardCurrency,
    }
}
