namespace BbhGame
{
    /// <summary>
    /// Re-engagement notification; DaysOut_N fires N days after the last session.
    /// </summary>
    public enum NotificationType
    {
        Test,
        DaysOut_1,
        DaysOut_2,
        DaysOut_3,
        DaysOut_4,
        DaysOut_5,
        DaysOut_10,
        DaysOut_15,
        DaysOut_20,
        DaysOut_25,
        DaysOut_30,
        DaysOut_35,
        DaysOut_40,
        DaysOut_50,
        DaysOut_60,
        TournamentResults,
    }
}
