// Stand-in for the PlayFab client SDK's leaderboard row: a player, its place (from 0) and its statistic value.
namespace LocalPlayfab
{
    public class LeaderboardEntry
    {
        public string PlayFabId { get; set; }
        public int Position { get; set; }
        public int StatValue { get; set; }
    }
}
