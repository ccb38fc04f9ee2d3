namespace BbhGame
{
    /// <summary>
    /// Size class of the screen (DeviceData.ScreenSize column); Default unless a phone screen is
    /// under 5 inches.
    /// </summary>
    public enum ScreenSize
    {
        Default,
        Small,
        Mid,
        Large,
    }
}
