namespace BelviMex.CoreClasses
{
    /// <summary>
    /// The main log's event groups.
    /// </summary>
    public static class LgMainLog
    {
        /// <summary>
        /// Phases of the application an entry belongs to. The game passes (int)GameLoop as the
        /// context level of its data asserts, which makes them report their caller's caller, the
        /// same as the default level 2.
        /// </summary>
        public enum MajorEvents
        {
            None = 0,
            Startup = 1,
            GameLoop = 2,
            Shutdown = 3,
        }
    }
}
