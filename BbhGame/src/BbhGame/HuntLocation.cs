namespace BbhGame
{
    /// <summary>
    /// Hunt map location (HuntData.Location column). SpawnDataLoader reads one Resources file
    /// "{name}_Environment" for EVERY value, None included, and ExperienceData looks up
    /// "Xp{name}HuntComplete"; values must stay distinct.
    /// </summary>
    public enum HuntLocation
    {
        None,
        WestVirginia,
        Illinois,
        BritishColumbia,
        Minnesota,
        Idaho,
        Montana,
        Nevada,
        Saskatchewan,
        Wyoming,
    }
}
