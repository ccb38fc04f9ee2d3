namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Node tests that also answer for a null reference, so node.IsNullOrEmpty() is safe to call
    /// on a node that was never set.
    /// </summary>
    public static class LgJsonNodeExtensions
    {
        /// <summary>
        /// True when there is no node or the node holds no data (see LgJsonDictionary.GetNode).
        /// </summary>
        public static bool IsNull(this LgJsonNode node)
        {
            return node == null || node._GetData() == null;
        }

        /// <summary>
        /// True when there is no node, it holds no data, or it has no members or items.
        /// </summary>
        public static bool IsNullOrEmpty(this LgJsonNode node)
        {
            return node == null || node._GetData() == null || node.Count == 0;
        }
    }
}
