namespace BbhGame
{
    /// <summary>
    /// Kind of player icon (Icons.IconType column).
    /// </summary>
    public enum IconType
    {
        /// <summary>
        /// An ordinary icon; also what a missing value reads as.
        /// </summary>
        None,
        /// <summary>
        /// A free starter icon: listed first and never offered for sale.
        /// </summary>
        Default,
        /// <summary>
        /// Same value as Default; the sheet may spell it either way.
        /// </summary>
        DefaultIcon = Default,
    }
}
