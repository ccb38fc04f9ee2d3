/*
 * Keeps friend leaderboards for hunt nodes and areas in two caches and serves them through a state
 * machine that runs one server job at a time. Public calls only enqueue score updates and
 * leaderboard requests. IdleState drains this work each frame: pending area and node retrievals
 * come first, then score updates, then requests. Three helper state machines built in InitState
 * feed the manager: one turns MovedToNewNode messages into node and area ids, and two scan the
 * caches for entries that are not latest or have passed a timeout. Fetched lists pass through
 * NodeUpdated or AreaUpdated, which add the player's own best score when the list lacks it and
 * replace the cache entry; AreaUpdated also notifies friends the player has overtaken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static BbhGame.BbhFsmMessages.Leaderboards;
using static BbhGame.BbhFsmMessages.Server;
using LgFacebookManager;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using UnityEngine;

namespace BbhGame
{
    public partial class BbhLeaderboardManagerImpl : IBbhLeaderboardManager
    {
        /// <summary>
        /// Binds every manager state to BbhLeaderboardManagerImpl, so parentFsm reaches the queues,
        /// caches and pending names.
        /// </summary>
        private class BaseState : LgFsmState<BbhLeaderboardManagerImpl>
        {
        }

        /// <summary>
        /// Runs once, from the constructor. It builds the three helper state machines and
        /// subscribes the manager's handlers to their events before switching to IdleState. After
        /// that the helpers reach the manager only through these event subscriptions.
        /// </summary>
        private class InitState : BaseState
        {
            protected override void EnterState()
            {
                base.EnterState();

                //construct listener fsms

                var nodeFsm = new HuntNodeChangeListenerFsm(this.parentFsm);
                // A node or area id that is not yet cached becomes _nodeToRetrieve or
                // _areaToRetrieve, and IdleState picks it up on a later frame.
                nodeFsm.EvNodeChanged += this.parentFsm.NodeChanged;
                nodeFsm.EvAreaChanged += this.parentFsm.AreaChanged;

                // Refresh results for hunt nodes and areas go through the same NodeUpdated and
                // AreaUpdated paths as direct retrievals, so both kinds of fetch share the
                // own-score handling and the cache replacement.
                var nodeRetrieval = new HuntNodeLeaderboardUpdateFsm(this.parentFsm);
                nodeRetrieval.EvHuntNodeUpdated += this.parentFsm.NodeUpdated;

                var areaRetrieval = new AreaLeaderboardUpdateFsm(this.parentFsm);
                areaRetrieval.EvAreaLeaderboardUpdated += this.parentFsm.AreaUpdated;
                // AreaWillUpdate clears the Latest flag of an already cached area.
                areaRetrieval.EvAreaLeaderboardWillUpdate += this.parentFsm.AreaWillUpdate;

                this.SwapState(new IdleState());
            }
        }

        /// <summary>
        /// Starts at most one job per frame, checked in fixed priority order. Each branch swaps to
        /// a working state, and that state returns here when it is done.
        /// </summary>
        private class IdleState : BaseState
        {
            protected override void FrameUpdate()
            {
                base.FrameUpdate();

                // A pending area is checked before a pending node. The slot is cleared after the
                // swap so the same id is not fetched again on the next idle frame. The callback id
                // is the manager's own InstanceId, so the LeaderboardRetrieved reply is addressed
                // to the manager itself.
                if (!string.IsNullOrEmpty(parentFsm._areaToRetrieve))
                {
                    // The true argument is isArea, so a successful fetch is cached through
                    // AreaUpdated.
                    SwapState(new RetrieveFriendLeaderboard(this.parentFsm._areaToRetrieve, this.parentFsm.InstanceId, true));
                    parentFsm._areaToRetrieve = string.Empty;
                }
                else if (!string.IsNullOrEmpty(parentFsm._nodeToRetrieve))
                {
                    // isArea keeps its default of false, so the fetched list goes through
                    // NodeUpdated.
                    SwapState(new RetrieveFriendLeaderboard(this.parentFsm._nodeToRetrieve, this.parentFsm.InstanceId));
                    parentFsm._nodeToRetrieve = string.Empty;
                }
                else if (parentFsm._updates.Count > 0)
                {
                    var request = parentFsm._updates.Dequeue();
                    SwapState(new UpdateLeaderboard(request.Name, request.Score));
                }
                else if (parentFsm._requests.Count > 0)
                {
                    var request = parentFsm._requests.Dequeue();

                    if (request.FriendOnly)
                    {
                        // IsHuntNode is inverted into isArea, so area requests are cached through
                        // AreaUpdated and hunt-node requests through NodeUpdated.
                        SwapState(new RetrieveFriendLeaderboard(request.Name, request.FsmId, !request.IsHuntNode));
                    }
                }
            }
        }

        /// <summary>
        /// Uploads one score and stays in this state until LeaderboardUpdateResponse arrives, so no
        /// other queued job starts meanwhile.
        /// </summary>
        private class UpdateLeaderboard : BaseState
        {
            private string _name;
            private int _score;

            public UpdateLeaderboard(string name, int score)
            {
                this._name = name;
                this._score = score;
            }

            protected override void EnterState()
            {
                base.EnterState();

                this.AddMessageHandler<LeaderboardUpdateResponse>(UpdateResponse);

                // Reads FacebookManager.Me.Name, so the Facebook user must be set by the time an
                // update is processed.
                Bbh.Server.LeaderboardUpdateScoreForNode(this.parentFsm.InstanceId, this._name, this._score, ILgFacebookManager.FacebookManager.Me.Name);
            }

            /// <summary>
            /// The response content is not inspected, and the cache entry is marked not latest
            /// either way. The next request for the name then goes to the server, and the refresh
            /// scans queue it. Areas are checked first, so a name present in both caches only has
            /// its area entry cleared.
            /// </summary>
            private void UpdateResponse(LeaderboardUpdateResponse obj)
            {
                if (this.parentFsm._cachedAreas.ContainsKey(this._name))
                {
                    this.parentFsm._cachedAreas[this._name].Latest = false;
                }
                else if (this.parentFsm._cachedHuntNodes.ContainsKey(this._name))
                {
                    this.parentFsm._cachedHuntNodes[this._name].Latest = false;
                }

                this.SwapState(new IdleState());
            }
        }

        /// <summary>
        /// Answers one leaderboard request addressed to _callbackid. It uses the cache when the
        /// entry is latest and the server otherwise.
        /// </summary>
        private class RetrieveFriendLeaderboard : BaseState
        {
            private string _name;
            private int _callbackid;
            private bool _isArea;

            public RetrieveFriendLeaderboard(string name, int callbackId, bool isArea=false)
            {
                this._name = name;
                this._callbackid = callbackId;
                this._isArea = isArea;
            }

            protected override void EnterState()
            {
                base.EnterState();

                // Both caches are checked, areas first, whatever _isArea says. A cache hit replies
                // and returns to IdleState at once, without passing through NodeUpdated or
                // AreaUpdated.
                if (parentFsm._cachedAreas.ContainsKey(this._name) && parentFsm._cachedAreas[this._name].Latest)
                {
                    var cached = LeaderboardRetrieved.CreateEmpty();
                    cached.Name = this._name;
                    cached.Leaderboard = parentFsm._cachedAreas[this._name].Leaderboard;

                    SendMessage(cached, this._callbackid);

                    SwapState(new IdleState());
                }
                else if (parentFsm._cachedHuntNodes.ContainsKey(this._name) && parentFsm._cachedHuntNodes[this._name].Latest)
                {
                    var cached = LeaderboardRetrieved.CreateEmpty();
                    cached.Name = this._name;
                    cached.Leaderboard = parentFsm._cachedHuntNodes[this._name].Leaderboard;

                    SendMessage(cached, this._callbackid);

                    SwapState(new IdleState());
                }
                else
                {
                    // The handler is registered before the query is sent, so the reply is handled
                    // while this state is active.
                    AddMessageHandler<LeaderboardFriendResponse>(FriendResponse);

                    Bbh.Server.LeaderboardGetFriendsForNode(parentFsm.InstanceId, this._name, 50);
                }

            }

            /// <summary>
            /// On success the caller receives the list, and then it is cached through AreaUpdated
            /// or NodeUpdated. On error the reply carries IsError and no leaderboard, and the
            /// caches are untouched. The name was uncached or not latest to reach the server, so it
            /// is fetched again on a later request.
            /// </summary>
            private void FriendResponse(LeaderboardFriendResponse obj)
            {
                if (string.IsNullOrEmpty(obj.ErrorMessage))
                {
                    var response = LeaderboardRetrieved.CreateEmpty();
                    response.Name = this._name;
                    response.Leaderboard = obj.Leaderboard;

                    SendMessage(response, this._callbackid);

                    if (this._isArea)
                    {
                        this.parentFsm.AreaUpdated(this._name, obj.Leaderboard);
                    }
                    else
                    {
                        this.parentFsm.NodeUpdated(this._name, obj.Leaderboard);
                    }
                }
                else
                {
                    var response = LeaderboardRetrieved.CreateEmpty();
                    response.Name = this._name;
                    response.IsError = true;

                    SendMessage(response, this._callbackid);
                }

                // Both outcomes return to IdleState so queued work continues on the next frame.
                SwapState(new IdleState());
            }

        }

        #region Public members

        /// <summary>
        /// Caches keyed by area or hunt-node id. An entry's Latest flag decides whether
        /// RetrieveFriendLeaderboard can answer without the server. Score updates and
        /// AreaWillUpdate clear that flag.
        /// </summary>
        internal Dictionary<string, IBbhLeaderboardManager.CachedLeaderboard> _cachedAreas;
        internal Dictionary<string, IBbhLeaderboardManager.CachedLeaderboard> _cachedHuntNodes;

        /// <summary>
        /// Filled by the public methods and drained by IdleState in FIFO order, at most one item
        /// per frame.
        /// </summary>
        private Queue<IBbhLeaderboardManager.LeaderboardRequest> _requests;
        private Queue<IBbhLeaderboardManager.UpdateRequest> _updates;

        /// <summary>
        /// Single pending slots set by NodeChanged and AreaChanged. A second change that arrives
        /// while IdleState is busy overwrites the first, so only the latest id is fetched.
        /// </summary>
        private string _nodeToRetrieve;
        private string _areaToRetrieve;

        #endregion

        /// <summary>
        /// The collections are created before the first state is swapped in, because the states
        /// read them.
        /// </summary>
        public BbhLeaderboardManagerImpl()
            : base()
        {
            _cachedAreas = new Dictionary<string, IBbhLeaderboardManager.CachedLeaderboard>();
            _cachedHuntNodes = new Dictionary<string, IBbhLeaderboardManager.CachedLeaderboard>();
            _requests = new Queue<IBbhLeaderboardManager.LeaderboardRequest>();
            _updates = new Queue<IBbhLeaderboardManager.UpdateRequest>();
            this.SwapState(new InitState());
        }



        #region State Client Calls


        /// <summary>
        /// Only nodes that are not cached yet trigger a fetch. Cached nodes are revisited by the
        /// hunt-node refresh scan instead.
        /// </summary>
        private void NodeChanged(string node)
        {
            if (!this._cachedHuntNodes.ContainsKey(node))
            {
                this._nodeToRetrieve = node;
            }
        }

        private void AreaChanged(string area)
        {
            if (!_cachedAreas.ContainsKey(area))
            {
                this._areaToRetrieve = area;
            }
        }

        /// <summary>
        /// Caches a fetched hunt-node friend list under arg1. An empty list is ignored, so nothing
        /// is cached and a later change or request fetches it again. When the player has a best
        /// score above zero for this hunt but no entry in the list, the score is queued for upload
        /// and a local entry is appended. Its rank is Count+1, taken before the Add: a list of 3
        /// friends puts the player at rank 4.
        /// </summary>
        internal void NodeUpdated(string arg1, LgJsonArray<LeaderboardEntry> arg2)
        {

            if (arg2.Count > 0)
            {
                if (Bbh.CurrentPlayer.HuntProgress.BestScores.GetScoreForHunt(arg1) > 0 && !CheckForMyScore(arg2))
                {
                    UpdateScoreForLeaderboard(arg1, Bbh.CurrentPlayer.HuntProgress.BestScores.GetScoreForHunt(arg1));

                    var newScorePlayer = LgJsonNode.Create<LeaderboardEntry>(LgJsonNode.Permissions.ReadWrite);
                    newScorePlayer.FBId = ILgFacebookManager.FacebookManager.Me.Id;
                    newScorePlayer.Score = Bbh.CurrentPlayer.HuntProgress.BestScores.GetScoreForHunt(arg1);
                    newScorePlayer.Rank = arg2.Count + 1; //we ignore the rank server returns as we ar sortietd by score
                    newScorePlayer.UserName = ILgFacebookManager.FacebookManager.Me.Name;

                    arg2.Add(newScorePlayer);
                }

                // Both branches store a fresh CachedLeaderboard, replacing any earlier entry and
                // its flags. A score queued above later makes UpdateLeaderboard clear Latest on
                // this new entry, which forces a refetch.
                if (!_cachedHuntNodes.ContainsKey(arg1))
                {
                    var newCacheEntry = IBbhLeaderboardManager.CachedLeaderboard.Create();
                    newCacheEntry.Leaderboard = arg2;
                    _cachedHuntNodes.Add(arg1, newCacheEntry);
                }
                else
                {
                    var newCacheEntry = IBbhLeaderboardManager.CachedLeaderboard.Create();
                    newCacheEntry.Leaderboard = arg2;
                    _cachedHuntNodes[arg1] = newCacheEntry;
                }
            }
        }

        /// <summary>
        /// Works like NodeUpdated but uses the cumulative area score. When the area was already
        /// cached, it also compares the player's rank before and after and notifies the friends the
        /// player passed.
        /// </summary>
        internal void AreaUpdated(string arg1, LgJsonArray<LeaderboardEntry> arg2)
        {


            if (arg2.Count > 0)
            {
                // The gate checks the cumulative area score, and that same score is pushed and
                // appended below.
                if (Bbh.CurrentPlayer.HuntProgress.BestScores.GetCumulativeScoreForArea(arg1) > 0 && !CheckForMyScore(arg2))
                {
                    UpdateScoreForLeaderboard(arg1, Bbh.CurrentPlayer.HuntProgress.BestScores.GetCumulativeScoreForArea(arg1));

                    var newScorePlayer = LgJsonNode.Create<LeaderboardEntry>(LgJsonNode.Permissions.ReadWrite);
                    newScorePlayer.FBId = ILgFacebookManager.FacebookManager.Me.Id;
                    newScorePlayer.Score = Bbh.CurrentPlayer.HuntProgress.BestScores.GetCumulativeScoreForArea(arg1);
                    newScorePlayer.Rank = arg2.Count + 1; //we ignore the rank server returns as we ar sortietd by score
                    newScorePlayer.UserName = ILgFacebookManager.FacebookManager.Me.Name;

                    arg2.Add(newScorePlayer);
                }

                if (!_cachedAreas.ContainsKey(arg1))
                {
                    var newCacheEntry = IBbhLeaderboardManager.CachedLeaderboard.Create();
                    newCacheEntry.Leaderboard = arg2;
                    _cachedAreas.Add(arg1, newCacheEntry);
                }
                else
                {
                    //check friend ranking
                    var id = ILgFacebookManager.FacebookManager.Me.Id;
                    // Ranks come from the entries whose FBId matches the player's Facebook id, and
                    // 0 means no entry was found. An entry appended just above counts, so in that
                    // case newRank is the old Count+1.
                    var cached = _cachedAreas[arg1];
                    var cachedArray = cached.Leaderboard;
                    var oldRank = 0;

                    for (int index = 0; index < cachedArray.Count; ++index)
                    {
                        LeaderboardEntry entry = cachedArray[index];

                        var entryId = entry.FBId;
                        if (id.Equals(entryId))
                        {
                            oldRank = entry.Rank;
                            break;
                        }
                    }

                    int newRank = 0;

                    for (int index = 0; index < arg2.Count; ++index)
                    {
                        LeaderboardEntry entry = arg2[index];

                        var entryId = entry.FBId;
                        if (id.Equals(entryId))
                        {
                            newRank = entry.Rank;
                            break;
                        }
                    }

                    LgBaseClass.LogWarning("Old rank " + oldRank + " new rank " + newRank);

                    // Collects the beaten ids only for the log line below.
                    List<string> beatArray = new List<string>();

                    for (int index = 0; index < cachedArray.Count; ++index)
                    {
                        LeaderboardEntry entry = cachedArray[index];

                        LgBaseClass.LogWarning("Checking entry : " + entry.Rank);
                        // A friend counts as beaten when their old rank was better than the
                        // player's old rank and no better than the player's new rank. For example,
                        // old rank 5 and new rank 2 select the friends who held ranks 2, 3 and 4.
                        // The player's own old entry has rank 5 and fails Rank < oldRank. With
                        // oldRank 0, no entry with a non-negative rank qualifies.
                        if (entry.Rank < oldRank && entry.Rank >= newRank)
                        {
                            LgBaseClass.LogWarning("Adding entry as beat");
                            beatArray.Add(entry.FBId);

                            // Each beaten friend gets a notification built from the player's first
                            // and last name. Its priority comes from the BeatScorePriority
                            // tunable, 999 by default.
                            Bbh.Server.RegisterFacebookNotification(entry.FBId, ILgFacebookManager.FacebookManager.Me.FirstName + " " + ILgFacebookManager.FacebookManager.Me.LastName + " beat your score!", 0, 86400, Bbh.GameTunables.GetValue<int>("BeatScorePriority", 999), string.Empty, "score_beat", "reengagement");
                        }
                    }

                    LgBaseClass.LogWarning("Users beat : " + string.Join(" ", beatArray.ToArray()));

                    // The new list replaces the cached one only after the comparison, because the
                    // old ranks are read from the cached entry.
                    var newCacheEntry = IBbhLeaderboardManager.CachedLeaderboard.Create();
                    newCacheEntry.Leaderboard = arg2;
                    _cachedAreas[arg1] = newCacheEntry;
                }
            }
        }

        /// <summary>
        /// Clears Latest on a cached area, so the next request goes to the server and the area
        /// refresh scan queues it. Unknown names are ignored.
        /// </summary>
        internal void AreaWillUpdate(string obj)
        {
            if (this._cachedAreas.ContainsKey(obj))
            {
                this._cachedAreas[obj].Latest = false;
            }
        }

        /// <summary>
        /// Seconds since the Unix epoch, in UTC, as a double. The refresh scans subtract
        /// CachedLeaderboard.Timestamp from it and compare the result with their timeout in
        /// seconds.
        /// </summary>
        private double GetCurrentTimestamp()
        {
            return System.DateTime.Now.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Scans the whole list without stopping at the first match and returns true when any FBId
        /// equals the player's id.
        /// </summary>
        private bool CheckForMyScore(LgJsonArray<LeaderboardEntry> array)
        {
            var hasMyScore = false;

            for (int index = 0; index < array.Count; ++index)
            {
                if (array[index].FBId == ILgFacebookManager.FacebookManager.Me.Id)
                {
                    hasMyScore = true;
                }
            }

            return hasMyScore;
        }

        #endregion

        #region Interface

        /// <summary>
        /// Reports straight away whether the name is in either cache and whether a server fetch is
        /// expected, then always enqueues a request. The list arrives later as a
        /// LeaderboardRetrieved message to fsmCallback. For example, a cached entry whose Latest
        /// flag is false gives cached true and willRequest true.
        /// </summary>
        public override void GetFriendHuntNodeLeaderboard(int fsmCallback, string name, out bool cached, out bool willRequest)
        {
            cached = this._cachedAreas.ContainsKey(name) || this._cachedHuntNodes.ContainsKey(name);

            if (this._cachedHuntNodes.ContainsKey(name))
            {
                willRequest = !this._cachedHuntNodes[name].Latest;
            }
            else if (this._cachedAreas.ContainsKey(name))
            {
                willRequest = !this._cachedAreas[name].Latest;
            }
            else
            {
                // In this branch cached is false, so willRequest is true.
                willRequest = !cached;
            }

            var request = IBbhLeaderboardManager.LeaderboardRequest.Create(name, fsmCallback);
            request.FriendOnly = true;
            request.IsHuntNode = true;

            this._requests.Enqueue(request);
        }

        /// <summary>
        /// Matches the hunt-node version except that IsHuntNode is false, which sends the fetched
        /// list through AreaUpdated.
        /// </summary>
        public override void GetFriendAreaLeaderboard(int fsmCallback, string name, out bool cached, out bool willRequest)
        {
            cached = this._cachedAreas.ContainsKey(name) || this._cachedHuntNodes.ContainsKey(name);

            if (this._cachedHuntNodes.ContainsKey(name))
            {
                willRequest = !this._cachedHuntNodes[name].Latest;
            }
            else if (this._cachedAreas.ContainsKey(name))
            {
                willRequest = !this._cachedAreas[name].Latest;
            }
            else
            {
                willRequest = !cached;
            }

            var request = IBbhLeaderboardManager.LeaderboardRequest.Create(name, fsmCallback);
            request.FriendOnly = true;
            request.IsHuntNode = false;

            this._requests.Enqueue(request);
        }

        /// <summary>
        /// Enqueues a request without setting FriendOnly or IsHuntNode, leaving whatever
        /// LeaderboardRequest.Create sets.
        /// </summary>
        public override void GetGlobalLeaderboard(int fsmCallback, string name)
        {
            var request = IBbhLeaderboardManager.LeaderboardRequest.Create(name, fsmCallback);

            this._requests.Enqueue(request);
        }

        /// <summary>
        /// Only queues the upload, and IdleState sends it before any pending leaderboard request.
        /// NodeUpdated and AreaUpdated also call this when the player's score is missing from a
        /// fetched list.
        /// </summary>
        public override void UpdateScoreForLeaderboard(string name, int score)
        {
            var request = IBbhLeaderboardManager.UpdateRequest.Create(name, score);
            this._updates.Enqueue(request);
        }

        #endregion

        #region Sub Fsm
        //These fsm actually check the leaderboard info over time and retreive them from the server

        private class HuntNodeChangeListenerFsm : LgFsm
        {
            #region Base states

            private class BaseState : LgFsmState<HuntNodeChangeListenerFsm>
            {
            }

            /// <summary>
            /// The listener's only state, which handles MovedToNewNode for as long as it is active.
            /// </summary>
            private class OnlyState : BaseState
            {
                protected override void EnterState()
                {
                    base.EnterState();

                    this.AddMessageHandler<BbhFsmMessages.HuntMap.MovedToNewNode>(AreaChangeResponse);
                }

                /// <summary>
                /// Raises the node id before the area id, and skips each event that has no
                /// subscriber.
                /// </summary>
                public void AreaChangeResponse(BbhFsmMessages.HuntMap.MovedToNewNode obj)
                {
                    if (this.parentFsm.EvNodeChanged != null)
                    {
                        this.parentFsm.EvNodeChanged(obj.HuntInfo.UniqueId);
                    }

                    if (this.parentFsm.EvAreaChanged != null)
                    {
                        this.parentFsm.EvAreaChanged(obj.HuntInfo.GetAreaInfo().UniqueId);
                    }
                }
            }

            #endregion

            #region FSM Improvements

            public event Action<string> EvNodeChanged;

            public event Action<string> EvAreaChanged;

            #endregion

            private BbhLeaderboardManagerImpl _parent;

            /// <summary>
            /// Stores the manager in _parent and enters OnlyState at once.
            /// </summary>
            public HuntNodeChangeListenerFsm(BbhLeaderboardManagerImpl parent) : base()
            {
                this._parent = parent;

                this.SwapState(new OnlyState());
            }

        }

        private partial class AreaLeaderboardUpdateFsm : LgFsm
        {

            #region FsmStates

            private class BaseState : LgFsmState<AreaLeaderboardUpdateFsm>
            {
            }

            /// <summary>
            /// Reads the scan interval and staleness timeout from core params before any scan runs.
            /// The defaults are 10 and 60 seconds.
            /// </summary>
            private class InitState : BaseState
            {
                protected override void EnterState()
                {
                    base.EnterState();

                    base.parentFsm._timeout = base.Core.GetParams().GetValue<float>("BBhAreaLeaderboardTimeout", 60);
                    base.parentFsm._refresh = base.Core.GetParams().GetValue<float>("BBhAreaLeaderboardRefresh", 10);

                    base.SwapState(new WorkingState());
                }
            }

            private partial class WorkingState : BaseState
            {
                /// <summary>
                /// Frame time in seconds accumulated since the last scan.
                /// </summary>
                private float _delta = 0;

                /// <summary>
                /// Area names queued by a scan for refreshing.
                /// </summary>
                private Queue<string> _toRefresh;
                /// <summary>
                /// The area whose fetch is in flight. FriendResponse reports the list under this
                /// name.
                /// </summary>
                private string _currentWorking;

                protected override void EnterState()
                {
                    base.EnterState();

                    this._toRefresh = new Queue<string>();

                    AddMessageHandler<BbhFsmMessages.Server.LeaderboardFriendResponse>(FriendResponse);
                }

                /// <summary>
                /// Forwards the list to AreaUpdated through EvAreaLeaderboardUpdated under
                /// _currentWorking, then clears the name.
                /// </summary>
                private void FriendResponse(BbhFsmMessages.Server.LeaderboardFriendResponse obj)
                {
                    if (base.parentFsm.EvAreaLeaderboardUpdated != null)
                    {
                        base.parentFsm.EvAreaLeaderboardUpdated(this._currentWorking, obj.Leaderboard);
                    }

                    this._currentWorking = string.Empty;
                }

                /// <summary>
                /// Waits until _delta exceeds _refresh, then scans every cached area once. An entry
                /// is queued when it is not latest, or when it is latest but older than _timeout
                /// seconds. With refresh 10 and frames of 0.5 s, delta reaches 10.5 on the 21st
                /// frame and the scan runs on the 22nd.
                /// </summary>
                protected override void FrameUpdate()
                {
                    base.FrameUpdate();

                    if (_delta > base.parentFsm._refresh)
                    {
                        _delta = 0;

                        var cached = this.parentFsm._parent._cachedAreas;
                        //register stuff to refresh

                        foreach (var item in cached)
                        {
                            if (!item.Value.Latest)
                            {
                                this._toRefresh.Enqueue(item.Key);
                            }
                            else if (this.parentFsm._parent.GetCurrentTimestamp() - item.Value.Timestamp > this.parentFsm._timeout)
                            {
                                this._toRefresh.Enqueue(item.Key);
                            }
                        }

                        if (this._toRefresh.Count > 0)
                        {
                            // When the scan finds anything, SetFrameUpdateHandler installs
                            // RefreshUpdate. After an empty scan nothing is installed, and
                            // scanning repeats after the next interval.
                            this.SetFrameUpdateHandler(RefreshUpdate);
                        }

                    }
                    else
                    {
                        _delta += Time.deltaTime;
                    }
                }
            }

            #endregion

            #region Fsm Improvements

            public event Action<string, LgJsonArray<LeaderboardEntry>> EvAreaLeaderboardUpdated;

            public event Action<string> EvAreaLeaderboardWillUpdate;

            #endregion

            /// <summary>
            /// Seconds after which even a latest area is queued again.
            /// </summary>
            private float _timeout;

            /// <summary>
            /// Seconds between cache scans.
            /// </summary>
            private float _refresh;

            private BbhLeaderboardManagerImpl _parent;

            /// <summary>
            /// Stores the manager whose _cachedAreas are scanned, then enters InitState.
            /// </summary>
            public AreaLeaderboardUpdateFsm(BbhLeaderboardManagerImpl parent)
                : base()
            {
                this._parent = parent;
                this.SwapState(new InitState());
            }
        }

        private partial class HuntNodeLeaderboardUpdateFsm : LgFsm
        {
            /// <summary>
            /// Staleness timeout and scan interval in seconds, both set by InitState.
            /// </summary>
            private float _timeout;
            private float _refresh;
            /// <summary>
            /// The manager whose _cachedHuntNodes are scanned.
            /// </summary>
            private BbhLeaderboardManagerImpl _parent;

            public HuntNodeLeaderboardUpdateFsm(BbhLeaderboardManagerImpl parent)
                : base()
            {
                this._parent = parent;
                this.SwapState(new InitState());
            }


            #region FsmState

            private class BaseState : LgFsmState<HuntNodeLeaderboardUpdateFsm>
            {
            }

            private class InitState : BaseState
            {
                protected override void EnterState()
                {
                    base.EnterState();

                    // Hunt nodes default to a longer timeout than areas, 300 seconds against 60.
                    // The scan interval defaults to 10 seconds.
                    base.parentFsm._timeout = base.Core.GetParams().GetValue<float>("BbhHuntNodeLeaderboardTimeout", 300);
                    base.parentFsm._refresh = base.Core.GetParams().GetValue<float>("BbhHuntNodeLeaderboardRefresh", 10);

                    base.SwapState(new WorkingState());
                }
            }

            private partial class WorkingState : BaseState
            {
                /// <summary>
                /// Frame time in seconds accumulated since the last scan.
                /// </summary>
                private float delta = 0;

                /// <summary>
                /// The hunt node whose fetch is in flight. UpdateResponse reports the list under
                /// this name.
                /// </summary>
                private string _currentWorking;

                private Queue<string> _toRefresh;

                protected override void EnterState()
                {
                    base.EnterState();

                    this._toRefresh = new Queue<string>();

                    AddMessageHandler<BbhFsmMessages.Server.LeaderboardFriendResponse>(UpdateResponse);
                }

                /// <summary>
                /// Runs the same interval and scan as the area state machine, over _cachedHuntNodes
                /// with this machine's own timeout.
                /// </summary>
                protected override void FrameUpdate()
                {
                    base.FrameUpdate();

                    if (delta > base.parentFsm._refresh)
                    {
                        delta = 0;
                        var cached = base.parentFsm._parent._cachedHuntNodes;
                        //register stuff to refresh

                        foreach (var item in cached)
                        {
                            if (!item.Value.Latest)
                            {
                                this._toRefresh.Enqueue(item.Key);
                            }
                            else if (this.parentFsm._parent.GetCurrentTimestamp() - item.Value.Timestamp > this.parentFsm._timeout)
                            {
                                this._toRefresh.Enqueue(item.Key);
                            }
                        }

                        if (this._toRefresh.Count > 0)
                        {
                            this.SetFrameUpdateHandler(RefreshUpdate);
                        }

                    }
                    else
                    {
                        delta += Time.deltaTime;
                    }
                }

                /// <summary>
                /// Reports the fetched list under _currentWorking through EvHuntNodeUpdated, which
                /// InitState wired to NodeUpdated, then clears the name.
                /// </summary>
                private void UpdateResponse(BbhFsmMessages.Server.LeaderboardFriendResponse obj)
                {
                    if (base.parentFsm.EvHuntNodeUpdated != null)
                    {
                        base.parentFsm.EvHuntNodeUpdated(this._currentWorking, obj.Leaderboard);
                    }

                    this._currentWorking = string.Empty;
                }
            }

            #endregion

            #region FsmImprovements


            /// <summary>
            /// Subscribed by the manager's InitState to NodeUpdated.
            /// </summary>
            public event Action<string, LgJsonArray<LeaderboardEntry>> EvHuntNodeUpdated;

            #endregion
        }


        #endregion
    }
}
