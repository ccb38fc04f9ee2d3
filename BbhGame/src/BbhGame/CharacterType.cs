namespace BbhGame
{
    /// <summary>
    /// Character shown in popups and hints: the nine ranger poses and Pappy.
    /// </summary>
    public enum CharacterType
    {
        Ranger01,
        Ranger02,
        Ranger03,
        Ranger04,
        Ranger05,
        Ranger06,
        Ranger07,
        Ranger08,
        Ranger09,
        Pappy,
    }
}
