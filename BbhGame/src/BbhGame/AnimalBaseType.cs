namespace BbhGame
{
    /// <summary>
    /// Species family of a trophy animal (Animals.BaseType and HuntData.TrophyBaseType columns).
    /// </summary>
    public enum AnimalBaseType
    {
        None,
        Whitetail,
        Elk,
        Bighorn,
    }
}
