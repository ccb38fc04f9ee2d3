namespace BbhGame
{
    /// <summary>
    /// Content of a reward-board crate.
    /// </summary>
    public enum RewardType
    {
        Cash,
        Jugs,
        Xp,
        Gun,
        Skin,
        Icon,
    }
}
