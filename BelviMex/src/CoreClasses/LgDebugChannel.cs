namespace BelviMex.CoreClasses
{
    /// <summary>
    /// Channel an assert or log line belongs to; its name is put in front of the message.
    /// </summary>
    public enum LgDebugChannel
    {
        /// <summary>The framework itself.</summary>
        BelviMex,
        /// <summary>The game.</summary>
        Bbh,
    }
}
