/*
 * Defines the abstract leaderboard manager that the core registers, plus the JSON dictionary
 * shapes it works with: a score update, a leaderboard query and a cached leaderboard with its
 * fetch time. Each shape stores its fields under fixed string keys, and its getter returns a
 * default when a key is absent. Subclasses implement the fetch and update methods. Load makes sure
 * the node server manager is loaded first, then registers one BbhLeaderboardManagerImpl if none is
 * registered yet.
 */
using System;

using static BbhGame.BbhFsmMessages.Server;
using BelviMex;
using BelviMex.CoreClasses;

namespace BbhGame
{
	public abstract class IBbhLeaderboardManager : LgCoreManagerFsm
	{
		internal class UpdateRequest : LgJsonDictionary
		{
			public UpdateRequest()
		  {
		  }

			public string Name
			{
				get
				{
					return GetValue<string>("name", string.Empty);
				}

				set
				{
					SetValue<string>("name", value);
				}
			}

			public int Score
			{
				get
				{
					// An absent "score" key reads as -1 rather than 0.
					return GetValue<int>("score", -1);
				}

				set
				{
					SetValue<int>("score", value);
				}
			}

			public static UpdateRequest Create(string name, int score)
			{
				UpdateRequest request = Create<UpdateRequest>();
				request.Name = name;
				request.Score = score;
				return request;
			}
		}

		internal class LeaderboardRequest : LgJsonDictionary
		{
			public LeaderboardRequest()
		  {
		  }

			public string Name
			{
				get
				{
					return GetValue<string>("name", string.Empty);
				}

				set
				{
					SetValue<string>("name", value);
				}
			}

			public int FsmId
			{
				get
				{
					return GetValue<int>("fsmid", 0);
				}

				set
				{
					SetValue<int>("fsmid", value);
				}
			}

			public bool FriendOnly
			{
				get
				{
					return GetValue<bool>("friend", false);
				}

				set
				{
					SetValue<bool>("friend", value);
				}
			}

			public bool IsHuntNode
			{
				get
				{
					// An absent "huntnode" key reads as true, so a request counts as a hunt-node
					// query unless it is set to false.
					return GetValue<bool>("huntnode", true);
				}

				set
				{
					SetValue<bool>("huntnode", value);
				}
			}

			/// <summary>
			/// Only "name" and "fsmid" are written here, so FriendOnly reads false and IsHuntNode
			/// reads true until set.
			/// </summary>
			public static LeaderboardRequest Create(string name, int id)
			{
				LeaderboardRequest leaderboardRequest = Create<LeaderboardRequest>();
				leaderboardRequest.Name = name;
				leaderboardRequest.FsmId = id;
				return leaderboardRequest;
			}
		}

		internal class CachedLeaderboard : LgJsonDictionary
		{
			public CachedLeaderboard()
		  {
		  }

			public LgJsonArray<LeaderboardEntry> Leaderboard
			{
				get
				{
					return GetNode<LgJsonArray<LeaderboardEntry>>("leaderboard");
				}

				set
				{
					SetNode<LgJsonArray<LeaderboardEntry>>("leaderboard", value);
				}
			}

			public double Timestamp
			{
				get
				{
					// The 0L default widens to 0.0, so a missing timestamp reads as the epoch
					// itself.
					return GetValue<double>("timestamp", 0L);
				}

				set
				{
					SetValue<double>("timestamp", value);
				}
			}

			public bool Latest
			{
				get
				{
					return GetValue<bool>("latest", true);
				}

				set
				{
					SetValue<bool>("latest", value);
				}
			}

			public static CachedLeaderboard Create()
			{
				CachedLeaderboard cachedLeaderboard = Create<CachedLeaderboard>();
				// Stores fractional seconds since the Unix epoch in UTC, for example 90.5 for
				// ninety and a half seconds past it; a new cache is also marked as latest.
				cachedLeaderboard.Timestamp = DateTime.Now.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
				cachedLeaderboard.Latest = true;
				return cachedLeaderboard;
			}
		}

		protected IBbhLeaderboardManager()
		{
		}

		public abstract void GetFriendHuntNodeLeaderboard(int fsmCallback, string name, out bool cached, out bool willRequest);

		public abstract void GetFriendAreaLeaderboard(int fsmCallback, string name, out bool cached, out bool willRequest);

		public abstract void GetGlobalLeaderboard(int fsmCallback, string name);

		public abstract void UpdateScoreForLeaderboard(string name, int score);

		public static void Load()
		{
			// The node server manager is loaded before this manager is registered.
			IBbhNodeServerManager.Load();

			// Calling Load again keeps the registered manager and does not add a second instance.
			if (LgCoreLoader.GetCore().TryGetManager<IBbhLeaderboardManager>() == null)
			{
				BbhLeaderboardManagerImpl manager = new BbhLeaderboardManagerImpl();
				LgCoreLoader.GetCore().RegisterManager(manager);
			}
		}
	}
}
