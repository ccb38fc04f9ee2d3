namespace BbhGame
{
    /// <summary>
    /// What a price is paid in (PriceType, CostType and Currency columns).
    /// </summary>
    public enum CurrencyType
    {
        None,
        /// <summary>
        /// Soft currency.
        /// </summary>
        Cash,
        /// <summary>
        /// Hard currency.
        /// </summary>
        Jugs,
        /// <summary>
        /// Store packs bought with money.
        /// </summary>
        RealMoney,
    }
}
