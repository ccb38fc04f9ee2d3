/*
 * Tracks a player's daily safari event: tickets, friends' ticket gifts and requests, per-hunt
 * scores and bullet reward tiers, all held in a JSON-backed record that persists when the game is
 * saved. SetupEventsData builds today's and tomorrow's events from per-weekday tunables and copies
 * the one that covers the current server time into shared Bbh fields. It then calls
 * CheckEventStatus, which wipes the stored progress once that event's end date no longer matches.
 * A small state machine goes straight to IdleState, which every 10 seconds revalidates event
 * timing and refreshes open screens, and every 30 seconds asks Facebook for pending ticket
 * requests. The SetMeta methods add to per-safari metric counters only while an event is active
 * and a safari id is stored.
 */
using UnityEngine;
using System.Collections.Generic;
using BelviMex;
using BelviMex.CoreClasses;
using LgFacebookManager;
using static LgFacebookManager.LgFacebookManagerMessages;

namespace BbhGame
{
    /// <summary>
    /// State machine with a single instance held in Bbh.SafariProgressFsm. Create builds it only
    /// when that field is null, and Destroy clears the field so a later Create makes a fresh one.
    /// </summary>
    public class BbhSafariProgressFsm : LgFsm
    {
        /// <summary>
        /// Each property reads or writes one named entry of the underlying JSON dictionary, and the
        /// getter returns the shown default when the entry is absent. Changes persist only when
        /// Bbh.Server.SaveGame runs, which several methods here call directly.
        /// </summary>
        public class SafariProgressInfo : LgJsonDictionary
        {
            // Id and Database Entries
            public string SafariId  {get{return GetValue<string>("SafariId",                string.Empty);}         set{SetValue<System.String>("SafariId",                               value);}}
            /// <summary>
            /// Holds the end timestamp of the event that the stored progress belongs to.
            /// CheckEventStatus compares it with Bbh.SafariEndDate to tell whether a different
            /// event has begun.
            /// </summary>
            private double EndDate  {get{return GetValue<double>("EndDate",                  0);}                    set{SetValue<double>("EndDate",    value);}}

            public int TicketCost           {get{return GetValue<int>("TicketCost",             5);}    set{SetValue<int>("TicketCost",             value);}}
            public int BestTotalScore       {get{return GetValue<int>("BestTotalScore",         0);}    set{SetValue<int>("BestTotalScore",         value);}}
            /// <summary>
            /// The three thresholds default to 10000/20000/30000. When an event is found,
            /// SetupEventsData overwrites them from the area's tunable, and SetGameScore counts how
            /// many of them the total score reaches.
            /// </summary>
            public int BulletScoreReq_1     {get{return GetValue<int>("BulletScoreReq_1",       10000);} set{SetValue<int>("BulletScoreReq_1",       value);}}
            public int BulletScoreReq_2     {get{return GetValue<int>("BulletScoreReq_2",       20000);} set{SetValue<int>("BulletScoreReq_2",       value);}}
            public int BulletScoreReq_3     {get{return GetValue<int>("BulletScoreReq_3",       30000);} set{SetValue<int>("BulletScoreReq_3",       value);}}
            public bool bGotSpecialReward   {get{return GetValue<bool>("bGotSpecialReward",     false);} set{SetValue<bool>("bGotSpecialReward",     value);}}
            public bool bHaveSeenIntroduction{get{return GetValue<bool>("bHaveSeenIntroduction",false);} set{SetValue<bool>("bHaveSeenIntroduction",value);}}
            /// <summary>
            /// Guards the one-time "Safari has ended" dialog in IdleState. It is reset only by
            /// CheckEventStatus.
            /// </summary>
            public bool bHaveSeenSafriEnded {get{return GetValue<bool>("bHaveSeenSafriEnded",   false);} set{SetValue<bool>("bHaveSeenSafriEnded",   value);}}
            public bool bHaveAddedToParticipation{get{return GetValue<bool>("bHaveAddedToParticipation",false);} set{SetValue<bool>("bHaveAddedToParticipation",value);}}
            /// <summary>
            /// Read only through HaveTicket, which also requires the event to be still running.
            /// CheckEventStatus sets it to true for each new event, and StartSafari sets it to
            /// false.
            /// </summary>
            private bool bHaveTicket        {get{return GetValue<bool>("bHaveTicket",           false);} set{SetValue<bool>("bHaveTicket",           value);}}

            /// <summary>
            /// Incoming ticket gifts and ticket requests from friends. SaveRequest keeps at most
            /// one entry per sender for each gift/request flag combination.
            /// </summary>
            private LgJsonArray<SafariTicketRequest> TicketRequests 
            {get{return GetNode<LgJsonArray<SafariTicketRequest>>("TicketRequests");}      set{SetNode<LgJsonArray<SafariTicketRequest>>("TicketRequests",value);}}
                
            /// <summary>
            /// Friend ids that have already been asked. CanAskThisFriend scans this list, and
            /// CheckEventStatus empties it.
            /// </summary>
            private LgJsonArray<string> FriendsAsked 
            {get{return GetNode<LgJsonArray<string>>("FriendsAsked");}                     set{SetNode<LgJsonArray<string>>("FriendsAsked",value);}}

            /// <summary>
            /// Set by StartSafari and cleared by ClearLast or CheckEventStatus. Callers outside
            /// this class read it through IsSafariGameInProgress.
            /// </summary>
            private bool bSafariInProgress {get{return GetValue<bool>("bSafariInProgress",false);} set{SetValue<bool>("bSafariInProgress",value);}}

            /// <summary>
            /// Ranges from 0 to 3. SetGameScore recomputes it from scratch on every call, so it is
            /// never adjusted incrementally.
            /// </summary>
            public int RewardBullets {get{return GetValue<int>("RewardBullets",  0);} set{SetValue<int>("RewardBullets",  value);}}
            public int CurrentHuntIndex{get{return GetValue<int>("CurrentHuntIndex",0);} set{SetValue<int>("CurrentHuntIndex",value);}}
            public int CurrentTotalScore   {get{return GetValue<int>("CurrentTotalScore",  0);} set{SetValue<int>("CurrentTotalScore",  value);}}
            /// <summary>
            /// Keeps the id of the safari that was just cleared, provided it had a positive best
            /// score. The clear empties SafariId but leaves this value in place.
            /// </summary>
            public string SafariResultsId {get{return GetValue<string>("SafariResultsId",string.Empty);} set{SetValue<string>("SafariResultsId",value);}}

            /// <summary>
            /// Holds one score per hunt, in play order. The stored total is always recomputed from
            /// the whole list.
            /// </summary>
            private LgJsonArray<int> Scores {get{return GetNode<LgJsonArray<int>>("Scores");}      set{SetNode<LgJsonArray<int>>("Scores",value);}}
            
            /// <summary>
            /// Makes SetMeta_Init send its set-once properties at most once per safari.
            /// CheckEventStatus resets it.
            /// </summary>
            public bool bSetMeta_Init   {get{return GetValue<bool>("bSetMeta_Init",false);} set{SetValue<bool>("bSetMeta_Init",value);}}
            /// <summary>
            /// Makes StartSafari count the player for UniquePlayers only on the first start within
            /// an event. CheckEventStatus resets it.
            /// </summary>
            private bool bHaveParticipated {get{return GetValue<bool>("bHaveParticipated",false);}  set{SetValue<bool>("bHaveParticipated",value);}}

            //  Public general use methods
            public bool IsSafariGameInProgress()
            {
                return bSafariInProgress;
            }

            /// <summary>
            /// Null or empty ids are ignored. Other ids are appended as they are, so asking the
            /// same friend twice stores the id twice.
            /// </summary>
            public void SaveAskedFriend(string fId)
            {
                if (!string.IsNullOrEmpty(fId))
                {
                    FriendsAsked.Add(fId);
                }
            }

            /// <summary>
            /// Linear scan that returns true when the id is not found, including when the list is
            /// empty.
            /// </summary>
            public bool CanAskThisFriend(string fId)
            {
                bool bResult = true;
                for (int i = 0; i < FriendsAsked.Count; ++i)
                {
                    if (FriendsAsked[i] == fId)
                    {
                        bResult = false;
                        break;
                    }
                }

                return bResult;
            }

            /// <summary>
            /// A request is stored only when it names today's leaderboard id and a safari is
            /// active; anything else is dropped. Duplicates are matched on sender plus both flags.
            /// For example, a second gift from the same sender is dropped, but a request from that
            /// sender is kept next to the gift.
            /// </summary>
            public void SaveRequest(SafariTicketRequest request)
            {
                bool bSave = true;
                if (request.SafariId == Bbh.LeaderboardId_TodaysSafariEvent &&
                    Bbh.IsSafariActive())
                {
                    for (int i = 0; i < TicketRequests.Count; ++i)
                    {
                        SafariTicketRequest existingRequest = TicketRequests[i];
                        if (existingRequest.SenderFbId == request.SenderFbId &&
                            existingRequest.IsGift == request.IsGift &&
                            existingRequest.IsRequest == request.IsRequest)
                        {
                            bSave = false;
                            break;
                        }
                    }
                }
                else
                {
                    bSave = false;
                }

                if (bSave)
                {
                    TicketRequests.Add(request);
                }
            }

            /// <summary>
            /// Returns true on the first gift-flagged entry from this sender. Request-only entries
            /// from the same sender do not count.
            /// </summary>
            public bool HaveGiftedTicketFrom(string fId)
            {
                bool bResult = false;
                for (int i = 0; i < TicketRequests.Count; ++i)
                {
                    SafariTicketRequest request = TicketRequests[i];
                    if (request.SenderFbId == fId &&
                        request.IsGift)
                    {
                        bResult = true;
                        break;
                    }
                }

                return bResult;
            }

            /// <summary>
            /// Mirrors HaveGiftedTicketFrom but matches request-flagged entries instead of gifts.
            /// </summary>
            public bool HaveRequestFrom(string fId)
            {
                bool bResult = false;
                for (int i = 0; i < TicketRequests.Count; ++i)
                {
                    SafariTicketRequest request = TicketRequests[i];
                    if (request.SenderFbId == fId &&
                        request.IsRequest)
                    {
                        bResult = true;
                        break;
                    }
                }

                return bResult;
            }

            /// <summary>
            /// With no id, the ticket is granted outright. With an id, the ticket is granted only
            /// if RemoveGift finds and consumes a gift from that sender; otherwise the ticket state
            /// stays unchanged.
            /// </summary>
            public void SetTicket(string fId = "")
            {
                if (!string.IsNullOrEmpty(fId))
                {
                    if (RemoveGift(fId))
                    {
                        bHaveTicket = true;
                    }
                }
                else
                {
                    bHaveTicket = true;
                }                
            }

            /// <summary>
            /// Removes only the first matching gift and breaks right away, so removing at index i
            /// inside the loop never skips an element. Returns whether a gift was found.
            /// </summary>
            public bool RemoveGift(string fId)
            {
                bool bResult = false;
                for (int i = 0; i < TicketRequests.Count; ++i)
                {
                    var request = TicketRequests[i];
                    if (request.SenderFbId == fId &&
                        request.IsGift)
                    {
                        bResult = true;
                        TicketRequests.RemoveAt(i);
                        break;
                    }
                }

                return bResult;
            }

            /// <summary>
            /// Removes at most one request-flagged entry from this sender. Any gift from the same
            /// sender is left in place.
            /// </summary>
            public void RemoveRequest(string fId)
            {
                for (int i = 0; i < TicketRequests.Count; ++i)
                {
                    var request = TicketRequests[i];
                    if (request.SenderFbId == fId &&
                        request.IsRequest)
                    {
                        TicketRequests.RemoveAt(i);
                        break;
                    }
                }
            }

            /// <summary>
            /// Returns false once server time reaches Bbh.SafariEndDate, even if the stored flag is
            /// true. Because SetupEventsData sets SafariEndDate to 0 when no event covers the
            /// current time, this also returns false between events.
            /// </summary>
            public bool HaveTicket()
            {
                bool bResult = false;
                if (Bbh.SafariEndDate > Bbh.Server.GetMostRecentServerTimestamp())
                {
                    bResult = bHaveTicket;
                }

                return bResult;
            }

            /// <summary>
            /// An index of -1 appends a new score, while an existing index replaces that score on a
            /// retry. For example, with Scores [4000, 7000], SetGameScore(5000) appends to give a
            /// total of 16000 and 1 bullet at the default thresholds. Calling SetGameScore(9000, 1)
            /// then replaces 7000, giving a total of 18000 and still 1 bullet. Any index at or
            /// beyond the count appends.
            /// </summary>
            public void SetGameScore(int score, int index = -1)
            {
                if (index == -1)
                {
                    index = Scores.Count;
                }

                if (index < Scores.Count && Scores.Count > 0)
                {
                    // Score is set already, this is a retry
                    Scores[index] = score;
                }
                else
                {
                    // This is a new score
                    Scores.Add(score, Scores.Count);
                }

                // Recalcalc the total score
                CurrentTotalScore = 0;
                // Summing the whole list means a replaced retry score is not counted twice.
                for (int i = 0; i < Scores.Count; ++i)
                {
                    CurrentTotalScore += Scores[i];
                }

                // check what level of bullet reward we are at
                RewardBullets = 0;
                // Each threshold is checked independently. A total of 25000 meets the first two
                // default thresholds, so RewardBullets becomes 2.
                if (CurrentTotalScore >= BulletScoreReq_1)
                {
                    ++RewardBullets;
                }

                if (CurrentTotalScore >= BulletScoreReq_2)
                {
                    ++RewardBullets;
                }

                if (CurrentTotalScore >= BulletScoreReq_3)
                {
                    ++RewardBullets;
                }
            }

            /// <summary>
            /// Copies the scores into a plain List, so callers can change the result without
            /// touching the stored JSON array.
            /// </summary>
            public List<int> GetScores()
            {
                List<int> scores = new List<int>();
                for (int i = 0; i < Scores.Count; ++i)
                {
                    scores.Add(Scores[i]);
                }

                return scores;
            }

            /// <summary>
            /// Wipes progress when no event is running (SafariEndDate at or before server time,
            /// including 0) or when the running event's end date differs from the stored EndDate.
            /// Storing the new EndDate means that later calls during the same event do nothing.
            /// While no event is running, every call clears and saves again.
            /// </summary>
            public void CheckEventStatus()
            {
                bool bClearRequired = false;
                if (Bbh.SafariEndDate > Bbh.Server.GetMostRecentServerTimestamp())
                {
                    if (EndDate != Bbh.SafariEndDate)
                    {
                        bClearRequired = true;
                    }
                }
                else
                {
                    bClearRequired = true;
                }

                if (bClearRequired)
                {
                    LgBaseClass.LogError("Clearing old safari data...");

                    // Remembers the finished safari's id for results, but only if it produced a
                    // positive best score, before SafariId is emptied below.
                    if (!string.IsNullOrEmpty(SafariId) &&
                        BestTotalScore > 0)
                    {
                        SafariResultsId = SafariId;
                        LgBaseClass.LogError("Set SafariResultsId: " + SafariResultsId);
                    }

                    SafariId = string.Empty;
                    EndDate = Bbh.SafariEndDate;
                    BestTotalScore = 0;
                    bSafariInProgress = false;

                    Scores.Clear();
                    // The player starts every new event holding one ticket.
                    bHaveTicket = true;
                    CurrentTotalScore = 0;
                    CurrentHuntIndex = 0;
                    bGotSpecialReward = false;
                    bHaveSeenIntroduction = false;
                    bHaveSeenSafriEnded = false;
                    bHaveAddedToParticipation = false;
                    TicketRequests.Clear();
                    FriendsAsked.Clear();

                    bSetMeta_Init = false;
                    bHaveParticipated = false;
                    // Saves immediately so the cleared state survives a restart even if nothing
                    // else saves.
                    Bbh.Server.SaveGame();
                }
            }
            
            /// <summary>
            /// Parses the tier tunable into the shared Bbh.SafariTierRewardList once, then reuses
            /// it. Each "min,max,value" tier is stored in a Vector3 as x=min rank, y=max rank,
            /// z=reward. The first tier that contains the rank wins, and a rank that no tier covers
            /// returns 1. With the default list, rank 30 falls in 11–50 and gets 50, while rank 600
            /// gets 1.
            /// </summary>
            public int TrophyRewardByRank(int rank)
            {
                int reward = 1;

                if (Bbh.SafariTierRewardList == null || Bbh.SafariTierRewardList.Count < 1)
                {
                    Bbh.SafariTierRewardList = new List<Vector3>();
                    string defaultList = "1,1,200|2,2,150|3,3,125|4,4,100|5,5,90|6,6,85|7,7,80|8,8,75|9,9,70|10,10,60|11,50,50|51,100,25|101,250,10|251,500,5";
                    string tunableList = Bbh.GameTunables.TryGetValue("SafariRewardTiers", defaultList);
                    foreach (string token in tunableList.Split('|'))
                    {
                        string[] parts = token.Split(',');
                        int min = 0;
                        int max = 0;
                        int val = 0;
                        // A token without exactly three parts still adds a tier, but as (0,0,0).
                        // That tier can only match rank 0.
                        if (parts.Length == 3)
                        {
                            int.TryParse(parts[0], out min);
                            int.TryParse(parts[1], out max);
                            int.TryParse(parts[2], out val);
                        }

                        Vector3 newTier = new Vector3(min,max,val);
                        Bbh.SafariTierRewardList.Add(newTier);
                    }
                }

                for (int i = 0; i < Bbh.SafariTierRewardList.Count; ++i)
                {
                    Vector3 tier = Bbh.SafariTierRewardList[i];
                    int min = (int)tier.x;
                    int max = (int)tier.y;
                    int val = (int)tier.z;

                    if (rank >= min &&
                        rank <= max)
                    {
                        reward = val;
                        break;
                    }
                }

                return reward;
            }

            /// <summary>
            /// SafariId is assigned before the metric calls so that bCanSetMeta passes and the
            /// counters are keyed by the new safari. bHaveAddedToParticipation is set here, and the
            /// game is saved at the end.
            /// </summary>
            public void StartSafari()
            {
                SafariId = Bbh.LeaderboardId_TodaysSafariEvent;
                EndDate = Bbh.SafariEndDate;
                Scores.Clear();
                bSafariInProgress = true;
                bHaveTicket = false;
                CurrentHuntIndex = 0;
                bHaveAddedToParticipation = true;

                ++Bbh.CurrentPlayer.Metrics.SafariTicketsUsed;
                Bbh.SafariProgressFsm.SetMeta_TicketsUsed();

                // Counts the player for UniquePlayers only on their first start in this event,
                // because bHaveParticipated stays true until CheckEventStatus clears it.
                if (!Bbh.CurrentPlayer.SafariProgress.bHaveParticipated)
                {
                    Bbh.CurrentPlayer.SafariProgress.bHaveParticipated = true;
                    Bbh.SafariProgressFsm.SetMeta_UniquePlayers();
                }

                Bbh.Server.SaveGame();
            }

            /// <summary>
            /// Returns a "startHour,endHour,areaId,rewardCode" string for the given weekday, with
            /// hours that may be fractional. The default gives an event from 16:00 to 20:00 in
            /// Area_0002, and it is used when a weekday's tunable is missing.
            /// </summary>
            private string GetEventDetailsByDayOfWeek(System.DayOfWeek day)
            {
                string defaultValues = "16,20,Area_0002,Jug_25";
                string returnVal = defaultValues;
                switch (day)
                {
                    case System.DayOfWeek.Monday:
                        returnVal = Bbh.GameTunables.TryGetValue("SafariEvent_Monday", defaultValues);
                    break;
                    case System.DayOfWeek.Tuesday:
                        returnVal = Bbh.GameTunables.TryGetValue("SafariEvent_Tuesday", defaultValues);
                    break;
                    case System.DayOfWeek.Wednesday:
                        returnVal = Bbh.GameTunables.TryGetValue("SafariEvent_Wednesday", defaultValues);
                    break;
                    case System.DayOfWeek.Thursday:
                        returnVal = Bbh.GameTunables.TryGetValue("SafariEvent_Thursday", defaultValues);
                    break;
                    case System.DayOfWeek.Friday:
                        returnVal = Bbh.GameTunables.TryGetValue("SafariEvent_Friday", defaultValues);
                    break;
                    case System.DayOfWeek.Saturday:
                        returnVal = Bbh.GameTunables.TryGetValue("SafariEvent_Saturday", defaultValues);
                    break;
                    case System.DayOfWeek.Sunday:
                        returnVal = Bbh.GameTunables.TryGetValue("SafariEvent_Sunday", defaultValues);
                    break;
                }

                return returnVal;
            }

            /// <summary>
            /// Rebuilds the event list from scratch, selects the event that covers the current
            /// server time, and updates the ticket and bullet settings for it. It finishes with
            /// CheckEventStatus, which may wipe the player's progress. Validate reruns this method
            /// once the current event ends or the upcoming one starts.
            /// </summary>
            public void SetupEventsData()
            {
                Bbh.CurrentSafariEventInfo = null;
                Bbh.UpcomingSafariEventInfo = null;
                // Shifting by SafariEpochOffset makes the calendar day, weekday and time of day
                // below refer to the offset clock rather than to raw server time.
                double currentServerEpoch = Bbh.SafariEpochOffset() + Bbh.Server.GetMostRecentServerTimestamp();

                System.DateTime offset = new System.DateTime(1970, 1, 1);
                System.DateTime d = offset.AddSeconds(currentServerEpoch);
                // Seconds elapsed since midnight on the shifted clock; for example, 14:30:05 gives
                // 52205. Subtracting this from the shifted time gives the start of the day, and
                // removing the offset again gives timeOffset, so event times can be compared
                // directly with GetMostRecentServerTimestamp. The leaderboard id joins the shifted
                // year with a three-digit day of the year, so day 5 appears as "005d".
                int todayOfTheServerCycle = d.Second + (d.Minute * 60) + (d.Hour * 60 * 60);

                // The start of today as an epoch timestamp
                int todayStartTimestamp = (int)currentServerEpoch - todayOfTheServerCycle;

                // Different server modes can mess up the timestamp offset hours, so we add this back in
                double timeOffset = todayStartTimestamp - Bbh.SafariEpochOffset();

                // ----------------------------------------------------------------------
                // TODAY - SafariEvent based on the server Day Number
                // ----------------------------------------------------------------------
                // The LeaderboardId is the best way to tell the Safaris apart, 
                //we store cached Facebook results using this id
                Bbh.LeaderboardId_TodaysSafariEvent = "SafariEvent_" + d.Year + "y" + d.DayOfYear.ToString("000") + "d";

                // Today
                string Today = string.Empty;
                // Tomorrow
                string Tomorrow = string.Empty;
                // Tomorrow wraps from Sunday to Monday. Only these two days are ever built, so the
                // list holds at most two events.
                switch (d.DayOfWeek)
                {
                    case System.DayOfWeek.Monday:
                        Today = GetEventDetailsByDayOfWeek(System.DayOfWeek.Monday);
                        Tomorrow = GetEventDetailsByDayOfWeek(System.DayOfWeek.Tuesday);
                        break;
                    case System.DayOfWeek.Tuesday:
                        Today = GetEventDetailsByDayOfWeek(System.DayOfWeek.Tuesday);
                        Tomorrow = GetEventDetailsByDayOfWeek(System.DayOfWeek.Wednesday);
                        break;
                    case System.DayOfWeek.Wednesday:
                        Today = GetEventDetailsByDayOfWeek(System.DayOfWeek.Wednesday);
                        Tomorrow = GetEventDetailsByDayOfWeek(System.DayOfWeek.Thursday);
                        break;
                    case System.DayOfWeek.Thursday:
                        Today = GetEventDetailsByDayOfWeek(System.DayOfWeek.Thursday);
                        Tomorrow = GetEventDetailsByDayOfWeek(System.DayOfWeek.Friday);
                        break;
                    case System.DayOfWeek.Friday:
                        Today = GetEventDetailsByDayOfWeek(System.DayOfWeek.Friday);
                        Tomorrow = GetEventDetailsByDayOfWeek(System.DayOfWeek.Saturday);
                        break;
                    case System.DayOfWeek.Saturday:
                        Today = GetEventDetailsByDayOfWeek(System.DayOfWeek.Saturday);
                        Tomorrow = GetEventDetailsByDayOfWeek(System.DayOfWeek.Sunday);
                        break;
                    case System.DayOfWeek.Sunday:
                        Today = GetEventDetailsByDayOfWeek(System.DayOfWeek.Sunday);
                        Tomorrow = GetEventDetailsByDayOfWeek(System.DayOfWeek.Monday);
                        break;
                }

                Bbh.SafariEventList = new List<Bbh.SafariEvent>();

                // This is specific so that you guarantee the same Safari areas/rewards will 
                // be shown for every safari when custom reward codes are enabled (and nothing
                // is getting overwritten while testing). 
                string debugEventStr = Bbh.GameTunables.TryGetValue("SafariEvent_DEV", string.Empty);
                // For dev users with a SafariEvent_DEV tunable, a single event replaces today and
                // tomorrow and uses a fixed leaderboard id. This keeps the same safari for every
                // test run.
                if (Bbh.bIsDevUser && !string.IsNullOrEmpty(debugEventStr))
                {
                    Bbh.LeaderboardId_TodaysSafariEvent = "SafariEvent_DEV";
                    debugEventStr = debugEventStr.Replace(" ", string.Empty);
                    string[] tokens = debugEventStr.Split(',');
                    if (tokens.Length == 4)
                    {
                        Bbh.SafariEvent events = new Bbh.SafariEvent();
                        float startTime = 0;
                        float endTime = 0;
                        float.TryParse(tokens[0], out startTime);
                        float.TryParse(tokens[1], out endTime);
                        // A fractional hour becomes whole minutes. For example, 16.5 gives 16 h 30
                        // min, so startDate = timeOffset + 57600 + 1800 = timeOffset + 59400.
                        int startHour = Mathf.FloorToInt(startTime);
                        int startMinute = Mathf.FloorToInt((startTime-startHour) * 60);
                        events.startDate = timeOffset + startHour * 60 * 60 + startMinute * 60;

                        int endHour = Mathf.FloorToInt(endTime);
                        int endMinute = Mathf.FloorToInt((endTime-endHour) * 60);
                        events.endDate = timeOffset + endHour * 60 * 60 + endMinute * 60;
                        events.areaId = tokens[2];
                        events.rewardCode = tokens[3];
                        // An area id that AreaData does not recognise falls back to Area_0002, so
                        // an event is never built on an unknown area.
                        if (AreaData.GetAreaInfo(events.areaId) == null)
                        {
                            events.areaId = "Area_0002";
                        }

                        Bbh.SafariEventList.Add(events);
                    }
                }
                else
                {
                    // TODAY
                    string eventValStr = Today;
                    // Spaces are stripped before splitting. A string that does not give exactly
                    // four tokens adds no event for today.
                    eventValStr = eventValStr.Replace(" ", string.Empty);
                    string[] eventVals = eventValStr.Split(',');
                    if (eventVals.Length == 4)
                    {
                        Bbh.SafariEvent events = new Bbh.SafariEvent();
                        float startTime = 0;
                        float endTime = 0;
                        float.TryParse(eventVals[0], out startTime);
                        float.TryParse(eventVals[1], out endTime);
                        int startHour = Mathf.FloorToInt(startTime);
                        int startMinute = Mathf.FloorToInt((startTime-startHour) * 60);
                        events.startDate = timeOffset + startHour * 60 * 60 + startMinute * 60;

                        int endHour = Mathf.FloorToInt(endTime);
                        int endMinute = Mathf.FloorToInt((endTime-endHour) * 60);
                        events.endDate = timeOffset + endHour * 60 * 60 + endMinute * 60;
                        events.areaId = eventVals[2];
                        events.rewardCode = eventVals[3];
                        if (AreaData.GetAreaInfo(events.areaId) == null)
                        {
                            events.areaId = "Area_0002";
                        }

                        Bbh.SafariEventList.Add(events);
                    }

                    // TOMORROW
                    string eventValStr2 = Tomorrow;
                    eventValStr2 = eventValStr2.Replace(" ", string.Empty);
                    string[] eventVals2 = eventValStr2.Split(',');
                    // Tomorrow's event is built the same way as today's.
                    if (eventVals2.Length == 4)
                    {
                        Bbh.SafariEvent events = new Bbh.SafariEvent();
                        float startTime = 0;
                        float endTime = 0;
                        float.TryParse(eventVals2[0], out startTime);
                        float.TryParse(eventVals2[1], out endTime);
                        int startHour = Mathf.FloorToInt(startTime);
                        int startMinute = Mathf.FloorToInt((startTime-startHour) * 60);
                        // Adds a full day (86400 s) to today's start, so hours in tomorrow's
                        // string are read against tomorrow's midnight.
                        events.startDate = timeOffset + 24*60*60 + startHour * 60 * 60 + startMinute * 60;

                        int endHour = Mathf.FloorToInt(endTime);
                        int endMinute = Mathf.FloorToInt((endTime-endHour) * 60);
                        events.endDate = timeOffset + 24*60*60 +  endHour * 60 * 60 + endMinute * 60;
                        events.areaId = eventVals2[2];
                        events.rewardCode = eventVals2[3];
                        if (AreaData.GetAreaInfo(events.areaId) == null)
                        {
                            events.areaId = "Area_0002";
                        }

                        Bbh.SafariEventList.Add(events);
                    }
                }

                // These are reset before the search, so when no event covers the current time they
                // stay at 0 and an empty reward. HaveTicket and CheckEventStatus then treat that
                // as no active event.
                Bbh.SafariStartDate = 0;
                Bbh.SafariEndDate = 0;
                Bbh.SafariSpecialReward = string.Empty;
                double nextAvailableSafariStart = -1;
                string areaId = string.Empty;
                // The first event that covers the current time wins and ends the loop. Otherwise
                // the loop keeps the earliest future start as the upcoming event, which Validate
                // later watches.
                for (int i = 0; i < Bbh.SafariEventList.Count; ++i)
                {
                    Bbh.SafariEvent eventDetail = Bbh.SafariEventList[i];
                    double eventStart = eventDetail.startDate;
                    double eventEnd = eventDetail.endDate;
                    double serverNow = Bbh.Server.GetMostRecentServerTimestamp();

                    if (serverNow >= eventStart &&
                        serverNow < eventEnd)
                    {
                        Bbh.SafariStartDate = eventStart;
                        Bbh.SafariEndDate = eventEnd;
                        Bbh.SafariSpecialReward = eventDetail.rewardCode;
                        Bbh.CurrentSafariEventInfo = eventDetail;

                        string eventName = "SafariHunts_" + eventDetail.areaId;
                        if (Bbh.bIsDevUser && !string.IsNullOrEmpty(debugEventStr))
                        {
                            eventName = "SafariHuntsDEV";
                        }

                        // SafariHuntIds is replaced only when the area's (or dev) hunt tunable
                        // exists; otherwise the previous value stays.
                        if (!string.IsNullOrEmpty(Bbh.GameTunables.TryGetValue<string>(eventName, string.Empty)))
                        {
                            Bbh.SafariHuntIds = Bbh.GameTunables.GetAsStringArray(eventName);
                        }

                        string defaultBulletVal = "10000,20000,30000";
                        // Per-area bullet thresholds come from a tunable, and a value that does
                        // not split into three parts falls back to the defaults. int.TryParse sets
                        // its output to 0 on failure, so a part that does not parse makes that
                        // threshold 0 rather than keeping the old one.
                        string tunableBulletVal = Bbh.GameTunables.TryGetValue<string>("SafariBulletReqs_"+eventDetail.areaId, defaultBulletVal);
                        string[] parts = tunableBulletVal.Split(',');
                        if (parts.Length != 3)
                        {
                            parts = defaultBulletVal.Split(',');
                        }

                        int val1 = BulletScoreReq_1;
                        int val2 = BulletScoreReq_2;
                        int val3 = BulletScoreReq_3;
                        int.TryParse(parts[0], out val1);
                        int.TryParse(parts[1], out val2);
                        int.TryParse(parts[2], out val3);
                        BulletScoreReq_1 = val1;
                        BulletScoreReq_2 = val2;
                        BulletScoreReq_3 = val3;


                        // Were done here!
                        break;
                    }
                    else if (eventStart < nextAvailableSafariStart ||
                             nextAvailableSafariStart < 0)
                    {
                        // Only events still in the future qualify. An event that already ended
                        // passes the earliest-start test but is skipped here.
                        if (eventStart > serverNow)
                        {
                            // Grab the info for the next SN event start
                            nextAvailableSafariStart = eventStart;
                            areaId = eventDetail.areaId;
                            Bbh.UpcomingSafariEventInfo = eventDetail;
                        }
                    }
                }

                // Runs after the shared start and end dates are updated, so the stale-data check
                // compares against the event just selected.
                CheckEventStatus();
            }

            /// <summary>
            /// Ends the current run without clearing the ticket, the ids or the friend lists, then
            /// saves.
            /// </summary>
            public void ClearLast()
            {
                Scores.Clear();
                bSafariInProgress = false;
                CurrentHuntIndex = 0;

                Bbh.Server.SaveGame();
            }
        }

        /// <summary>
        /// One gift or request item, parsed from the data of an incoming Facebook request in
        /// RequestListener. SaveRequest and the lookups match on SafariId, SenderFbId and the two
        /// flags.
        /// </summary>
        public class SafariTicketRequest : LgJsonDictionary
        {
            public string SafariId {get{return GetValue<string>("SafariId",               string.Empty);} set{SetValue<string>("SafariId",value);}}
            public string SenderFbId  {get{return GetValue<string>("SenderFbId",          string.Empty);} set{SetValue<string>("SenderFbId",value);}}
            public bool IsGift      {get{return GetValue<bool>("IsGift",                  false);}        set{SetValue<bool>("IsGift",value);}}
            public bool IsRequest    {get{return GetValue<bool>("IsRequest",               false);}        set{SetValue<bool>("IsRequest",value);}}
        }

        private bool _bBlockValidating;

        //  Init
        private BbhSafariProgressFsm() 
        {
            // The machine starts in InitState, which moves straight on to IdleState.
            SwapState(new InitState());
        }
        
        public static BbhSafariProgressFsm Create()
        {
            if (Bbh.SafariProgressFsm == null)
            {
                Bbh.SafariProgressFsm = new BbhSafariProgressFsm();
            }
            
            return Bbh.SafariProgressFsm;
        }
        
        /// <summary>
        /// Refreshes the ticket display only when the menu HUD exists.
        /// </summary>
        public void SetAllTickets()
        {
            if (Bbh.MenuHudFsm != null)
            {
                Bbh.MenuHudFsm.SetSafariTicket();
            }
        }

//  Meta stats for Safari

        //Send key data - calls setonce
        private void SetMeta_Init()
        {
            // Sends the two set-once user properties keyed by the current safari id once per
            // safari. The flag is persisted and is reset by CheckEventStatus.
            if (!Bbh.CurrentPlayer.SafariProgress.bSetMeta_Init)
            {
                Bbh.CurrentPlayer.SafariProgress.bSetMeta_Init = true;
                
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.SetOnceMetaUserProperty("$first_name","MetaUser",safariID);
                Bbh.Metrics.SetOnceMetaUserProperty("$last_name",safariID,safariID);
            }
        }

        /// <summary>
        /// Spaces are stripped from the display name to form the key. For example, "Double Shot"
        /// increments "PowerupUsed_DoubleShot" by 1 under the current safari id.
        /// </summary>
        public void SetMeta_PowerupUsed(PowerupData.PowerupInfo pInfo)
        {
            if(
                bCanSetMeta() &&
                pInfo != null
            )
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                string name = pInfo.DisplayName;
                name = name.Replace(" ", string.Empty);
                Bbh.Metrics.IncrementMetaUserProperty("PowerupUsed_" + name,1,safariID);
            }
        }
        
        /// <summary>
        /// Follows the same pattern as the other counters: check bCanSetMeta, make sure the init
        /// properties are sent, then increment the named counter for the current safari.
        /// </summary>
        public void SetMeta_SpentCash_Powerups(int total)
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("SpentCash_Powerups",total,safariID);
            }
        }
        
        public void SetMeta_SpentJugs_GunUpgrades(int total)
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("SpentJugs_GunUpgrades",total,safariID);
            }
        }

        public void SetMeta_Collected_Cash(int total)
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("Collected_Cash",total,safariID);
            }
        }
        
        public void SetMeta_Collected_Jugs(int total)
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("Collected_Jugs",total,safariID);
            }
        }

        public void SetMeta_Collected_SpecialReward()
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("Collected_SpecialReward",1,safariID);
            }
        }
        
        public void SetMeta_Forfeits()
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("Forfeits",1,safariID);
            }
        }

        public void SetMeta_UniquePlayers()
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("UniquePlayers",1,safariID);
            }
        }

        //Tickets
        public void SetMeta_TicketsUsed()
        {
            // Called from StartSafari after SafariId is set, so the ticket is counted under the
            // safari it opens.
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("TicketsUsed",1,safariID);
            }
        }

        public void SetMeta_TicketsUsed_FromGift()
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("TicketsUsed_FromGift",1,safariID);
            }
        }

        public void SetMeta_TicketsRequested(int total)
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("TicketsRequested",total,safariID);
            }
        }

        public void SetMeta_TicketsGifted()
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("TicketsGifted",1,safariID);
            }
        }

        public void SetMeta_TicketsPurchased()
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("TicketsPurchased",1,safariID);
            }
        }

        //Store related
        public void SetMeta_PurchasesMade()
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("PurchasesMade",1,safariID);
            }
        }

        /// <summary>
        /// Unlike the other counters, this one increments by a float amount.
        /// </summary>
        public void SetMeta_PurchasesValue(float total)
        {
            if(bCanSetMeta())
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                Bbh.Metrics.IncrementMetaUserProperty("PurchasesValue",total,safariID);
            }
        }

        /// <summary>
        /// Only totals from 0 to 3, the range of RewardBullets, are recorded. Each bullet level has
        /// its own key; for example, 2 increments "BulletsEarned_2".
        /// </summary>
        public void SetMeta_BulletsEarned(int total)
        {
            if(
                bCanSetMeta() &&
                total >= 0 && 
                total <= 3
            )
            {
                SetMeta_Init();
            
                string safariID = Bbh.CurrentPlayer.SafariProgress.SafariId;
                string key = "BulletsEarned_" + total.ToString();
                Bbh.Metrics.IncrementMetaUserProperty(key,1,safariID);
            }
        }

        /// <summary>
        /// True only while an event is active and a safari id is stored. After CheckEventStatus
        /// empties SafariId, every SetMeta call is skipped until StartSafari runs again.
        /// </summary>
        public bool bCanSetMeta()
        {
            bool bResult = false;
            if(
                Bbh.IsSafariActive() && 
                !string.IsNullOrEmpty(Bbh.CurrentPlayer.SafariProgress.SafariId)
            )
            {
                bResult = true;
            }
            
            return bResult;
        }
        
        /// <summary>
        /// Reruns SetupEventsData when the current event's end has passed or the upcoming event's
        /// start has arrived. When both event infos are null, nothing triggers, so this method
        /// never does the first setup.
        /// </summary>
        public void Validate()
        {
            if (Bbh.Server != null &&
                Bbh.CurrentPlayer != null &&
                Bbh.SafariModeFsm == null) // We cannot validate (which will clear any data) if we are playing a safari already
            {
                bool bUpdateSafariEventInfo = false;
                if (Bbh.CurrentSafariEventInfo != null && 
                    Bbh.CurrentSafariEventInfo.endDate < Bbh.Server.GetMostRecentServerTimestamp())
                {
                    bUpdateSafariEventInfo = true;
                }

                if (Bbh.UpcomingSafariEventInfo != null &&
                    Bbh.UpcomingSafariEventInfo.startDate <= Bbh.Server.GetMostRecentServerTimestamp())
                {
                    bUpdateSafariEventInfo = true;
                }

                if (bUpdateSafariEventInfo)
                {
                    Bbh.CurrentPlayer.SafariProgress.SetupEventsData();
                }
            }
        }

        /// <summary>
        /// Returns (hours, minutes) until SafariEndDate, with minutes rounded up, and (0,0) when no
        /// event is active. For example, 5400 s left gives (1,30). Under an hour, at least one
        /// minute is shown, so 30 s gives (0,1).
        /// </summary>
        public Vector2 GetTimeLeft_HrsMins()
        {
            Vector2 time = new Vector2(0,0);

            if (Bbh.IsSafariActive())
            {
                int secondsLeft = (int)(Bbh.SafariEndDate) - (int)Bbh.Server.GetMostRecentServerTimestamp();

                secondsLeft = Mathf.Abs(secondsLeft);
                int hours = Mathf.FloorToInt((secondsLeft / 60.0f)/60.0f);
                secondsLeft -= hours * 60 * 60;
                int minsLeft = Mathf.CeilToInt(secondsLeft / 60.0f);
                if (hours < 1)
                {
                    minsLeft = Mathf.Max(minsLeft,1);
                }

                time = new Vector2(hours,minsLeft);
            }

            return time;
        }

        /// <summary>
        /// Clearing the shared reference lets Create build a new instance afterwards.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            Bbh.SafariProgressFsm = null;
        }

        //------------------------------------------------------------------------------------------------
        //  Base FSM State
        //------------------------------------------------------------------------------------------------
        private class BaseState : LgNguiFsmState<BbhSafariProgressFsm>
        {
            //  Construct
            public BaseState() { }
        }

        //------------------------------------------------------------------------------------------------
        //  Init
        //------------------------------------------------------------------------------------------------
        private class InitState : BaseState
        {
            //  Construct
            public InitState() { }
    
            //------------------------------------------------------------------------------------------------
            protected override void EnterState()
            {
                // IdleState does all the work, so this state only hands over.
                base.EnterState();
                
                SwapState(new IdleState());
            }
        }

        /// <summary>
        /// Runs two frame-time timers: validation every 10 s and request retrieval every 30 s.
        /// </summary>
        private class IdleState : BaseState
        {
            /// <summary>
            /// validateDelay starts at 0, so the first validation runs about 10 s after entry.
            /// requestsDelay starts at 20, so the first retrieval comes after about 10 s as well.
            /// </summary>
            private float validateDelay = 0.0f;
            private float requestsDelay = 20.0f;
            //  Construct
            public IdleState() { }
            
            protected override void EnterState()
            {
                // The handler is registered on entry, so retrieved request lists are handled only
                // while in this state.
                AddMessageHandler<LgFacebookManagerMessages.RequestsListRetrieved>(RequestListener);
            }

            /// <summary>
            /// Validation runs before retrieval within each frame.
            /// </summary>
            protected override void FrameUpdate()
            {
                Validate();
                RetreaveRequests();
            }

            private void Validate()
            {
                // Accumulates frame time, then on expiry revalidates the events through the parent
                // machine's Validate (a different method with the same name) and refreshes
                // whichever screens currently exist.
                validateDelay += Time.deltaTime;
                if (validateDelay > 10.0f)
                {
                    validateDelay = 0.0f;
                    
                    ((BbhSafariProgressFsm)parentFsm).Validate();
                    
                    Bbh.SafariProgressFsm.SetAllTickets();

                    if (Bbh.HuntMapScreenFsm != null)
                    {
                        Bbh.HuntMapScreenFsm.SetSafariButton();
                    }
                    
                    if (Bbh.SafariEntranceFsm != null)
                    {
                        Bbh.SafariEntranceFsm.SetTimer();
                    }

                    if (Bbh.MenuHudFsm != null)
                    {
                        Bbh.MenuHudFsm.SetFriendRequests();
                    }

                    // Shown once per safari, and only while the safari map is open after the event
                    // has ended. The flag is set before the dialog is created, so the next
                    // 10-second pass does not create it again.
                    if(!Bbh.CurrentPlayer.SafariProgress.bHaveSeenSafriEnded &&
                        Bbh.SafariMapFsm != null && 
                        !Bbh.IsSafariActive())
                    {
                        Bbh.CurrentPlayer.SafariProgress.bHaveSeenSafriEnded = true;
                        string title = "Safari has ended";
                        string message = "The safari has concluded. You can finish this safari but you score will not be posted to the leaderboard.";
                        string button = "OK";
                        BbhDialogPromptFsm.Create(title, message, button, string.Empty);
                    }
                }
            }

            /// <summary>
            /// Asks only while an event is active and Facebook is enabled. The reply arrives as
            /// RequestsListRetrieved and is handled by RequestListener.
            /// </summary>
            private void RetreaveRequests()
            {
                requestsDelay += Time.deltaTime;
                if (requestsDelay > 30.0f)
                {
                    requestsDelay = 0.0f;

                    if (Bbh.IsSafariActive() && Bbh.bFacebookEnabled)
                    {
                        LgFacebookManager.ILgFacebookManager.FacebookManager.RequestsRetrieveList(parentFsm.InstanceId);
                    }
                }
            }

            /// <summary>
            /// Each request is parsed into a SafariTicketRequest and stored through SaveRequest
            /// when valid. It is then removed from Facebook whether or not it parsed, so it is not
            /// retrieved again.
            /// </summary>
            private void RequestListener(LgFacebookManagerMessages.RequestsListRetrieved m)
            {
                if (m.Requests.Count > 0)
                {
                    for (int i = 0; i < m.Requests.Count; ++i)
                    {
                        LgFacebookManagerImpl.RequestCache request = m.Requests[i];
                        SafariTicketRequest incomingRequest = LgJsonNode.CreateFromJsonString<SafariTicketRequest>(request.Data);
                        LgBaseClass.DebugAssert(incomingRequest != null, "could not read the ticket request properly: " + request.Data);
                        if (incomingRequest != null && !incomingRequest.IsNullOrEmpty())
                        {
                            Bbh.CurrentPlayer.SafariProgress.SaveRequest(incomingRequest);
                        }

                        LgFacebookManager.ILgFacebookManager.FacebookManager.RequestsRemove(parentFsm.InstanceId, request.RequestId);
                    }

                    // Any value above 10 makes the validation timer fire on the next frame, so the
                    // screens reflect the new requests at once. The game is saved to keep the
                    // stored requests.
                    validateDelay = 60.0f;
                    Bbh.Server.SaveGame();
                }
            }
        }
    }
}
