using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using BbhGame;
using BelviMex;
using GameServer;
using LocalFacebook;
using UnityEngine;
using static BelviMex.LgFsmMessages;

namespace Tests
{
    /// <summary>
    /// Boots of the game for its service jobs: the Facebook stand-in's friends, settings of the
    /// shipped data changed in the boot's copy before the core reads it, the player's user on the
    /// server stand-in, and a clean Facebook and notification stand-in afterwards.
    /// </summary>
    internal static class GameServices
    {
        /// <summary>
        /// Starts the boot with these Facebook friends and settings ("Sheet/Key" → value), lets
        /// setUp add to the server before the core starts, runs it to the end of the login, and
        /// lets the main fsm go on into the menus.
        /// </summary>
        public static GameBoot Login(FacebookAnswer facebook, UserProfile[] friends = null, Dictionary<string, object> settings = null, Action<GameBoot> setUp = null)
        {
            Clear();
            FacebookSdk.Friends.AddRange(friends ?? new UserProfile[0]);
            GameBoot boot = GameBoot.Start(facebook);
            foreach (KeyValuePair<string, object> setting in settings ?? new Dictionary<string, object>())
            {
                string[] at = setting.Key.Split('/');
                SetSetting(boot, at[0], at[1], setting.Value);
            }
            if (setUp != null)
            {
                setUp(boot);
            }
            if (!boot.RunUntil(() => boot.bLoginFinished && boot.MainState == "MenuModeState", 30))
            {
                string tail = boot.Tail(30);
                Stop(boot);
                throw new InvalidOperationException("The boot did not reach the menus. Log tail:\n" + tail);
            }
            return boot;
        }

        public static void Stop(GameBoot boot)
        {
            boot.Stop();
            Clear();
        }

        /// <summary>The signed-in player's user on the server stand-in.</summary>
        public static GameServerData.User Player(GameBoot boot)
        {
            return boot.Server.Data.Users[Bbh.Server.UserId];
        }

        /// <summary>Another player of the game on the server, with a save whose icon is iconId.</summary>
        public static GameServerData.User AddPlayer(GameBoot boot, string uid, string facebookId, string name, string iconId)
        {
            GameServerData.User user = new GameServerData.User { Uid = uid, FacebookId = facebookId, Name = name, Created = GameServerData.Now() };
            user.SaveData = "{\"ProfilesArray\":[{\"PlayerName\":\"OnlyPlayerAccount\",\"CurrentIconId\":\"" + iconId + "\"}]}";
            boot.Server.Data.Users[uid] = user;
            return user;
        }

        /// <summary>An entry of a node leaderboard on the server.</summary>
        public static void SetScore(GameBoot boot, string board, GameServerData.User user, int score)
        {
            Dictionary<string, JsonObject> entries;
            if (!boot.Server.Data.Leaderboards.TryGetValue(board, out entries))
            {
                entries = boot.Server.Data.Leaderboards[board] = new Dictionary<string, JsonObject>();
            }
            entries[user.Uid] = new JsonObject { ["uid"] = user.Uid, ["name"] = user.Name ?? string.Empty, ["fbid"] = user.FacebookId ?? string.Empty, ["score"] = score };
        }

        /// <summary>Runs the boot's frames until seconds of engine time have passed.</summary>
        public static void WaitEngineSeconds(GameBoot boot, float seconds)
        {
            float until = Time.time + seconds;
            boot.RunUntil(() => Time.time >= until, 30);
        }

        /// <summary>
        /// Sets a Key/Value row of a sheet in the boot's copy of the shipped data (the sheet's data
        /// may be plain or base64 JSON); the core reads the copy a few frames after the start.
        /// </summary>
        private static void SetSetting(GameBoot boot, string sheetName, string key, object value)
        {
            string path = Path.Combine(boot.Root, "StreamingAssets", "Resources", "SerializedGameData.txt");
            JsonObject root = JsonNode.Parse(File.ReadAllText(path)).AsObject();
            foreach (JsonNode sheet in root["Contents"].AsArray())
            {
                if ((string)sheet["Class"] != sheetName)
                {
                    continue;
                }
                string data = (string)sheet["SerializedData"];
                bool bBase64 = !data.TrimStart().StartsWith("{");
                JsonObject rows = JsonNode.Parse(bBase64 ? Encoding.UTF8.GetString(Convert.FromBase64String(data)) : data).AsObject();
                JsonArray contents = rows["Contents"].AsArray();
                JsonObject row = null;
                foreach (JsonNode existing in contents)
                {
                    if ((string)existing["Key"] == key)
                    {
                        row = existing.AsObject();
                    }
                }
                if (row == null)
                {
                    row = new JsonObject { ["Key"] = key };
                    contents.Add(row);
                }
                row["Value"] = value is bool ? JsonValue.Create((bool)value) : value is int ? JsonValue.Create((int)value) : value is double ? JsonValue.Create((double)value) : JsonValue.Create(value.ToString());
                string json = rows.ToJsonString();
                sheet["SerializedData"] = bBase64 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) : json;
            }
            File.WriteAllText(path, root.ToJsonString());
        }

        /// <summary>What the Facebook and notification stand-ins keep between runs.</summary>
        private static void Clear()
        {
            FacebookSdk.LogOut();
            FacebookSdk.Friends.Clear();
            FacebookSdk.InvitableFriends.Clear();
            FacebookSdk.AppRequests.Clear();
            FacebookSdk.Posts.Clear();
            FacebookSdk.AppEvents.Clear();
            Prime31.EtceteraAndroid.cancelAllNotifications();
        }
    }
}
