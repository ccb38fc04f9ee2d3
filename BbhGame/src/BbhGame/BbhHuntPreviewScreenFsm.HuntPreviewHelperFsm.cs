/*
 * Runs the hunt preview screen's idle behaviour. The animal loops its three idle clips, switching
 * at random after each completed loop. When the hunt's MustBeatPrimary flag is set, it also
 * requests a friends leaderboard and builds one pooled row per entry once the LeaderboardRetrieved
 * message arrives. The outer FSM holds the pool, the row list, the FBId-to-row dictionary and the
 * leaderboard flag, and the nested IdleState fills and reads them. Each frame, IdleState advances
 * the idle animation and, about once a second, copies cached profile pictures into the rows.
 */
using System.Collections.Generic;
using BbhGame;
using LgFacebookManager;
using BelviMex;
using BelviMex.AnimationManager;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
    /// <summary>
    /// Reads hunt info, the animal object and the idle clips from the controlling screen FSM, and
    /// starts in IdleState.
    /// </summary>
    internal class HuntPreviewHelperFsm : LgFsm
    {

        private BbhHuntPreviewScreenFsm _ControllingFsm;
        private List<GameObject> _LeaderboardGo_List = new List<GameObject>();
        private Dictionary<string, GameObject> _Leaderboard_Dict = new Dictionary<string, GameObject>();
        private GameObject _Leaderboard_Scrollview;
        private GameObject _Leaderboard_Template;
        private LgGameObjectPool _Leaderboard_Pool;
        /// <summary>
        /// Set from MustBeatPrimary on entering IdleState; it gates both the leaderboard request
        /// and the per-frame picture refresh.
        /// </summary>
        private bool bShowingLeaderboard;
        public HuntPreviewHelperFsm(BbhHuntPreviewScreenFsm controllingFsm)
        {
            _ControllingFsm = controllingFsm;
            SwapState(new IdleState());
        }

        public override void Destroy()
        {
            base.Destroy();

            // The pool is created only in IdleState.EnterState, so it can still be null here if
            // that never ran.
            if (_Leaderboard_Pool != null)
            {
                _Leaderboard_Pool.Destroy();
            }
        }

        private class IdleState : LgFsmState<HuntPreviewHelperFsm>
        {
            private List<LgAnimationBank.AnimationSettings> _IdleAnimList = new List<LgAnimationBank.AnimationSettings>();
            private bool bLeaderIsSetup;
            private LgAnimationBank.AnimationSettings _CurrentClip;
            private GameObject _AnimObj;
            private Animation _AnimComponent;
            private int _LoopCount;
            private int _TargetLoopCount;
            private AnimationClip _CLIP;
            private GameObject _SpinRoot;
            private float _LeaderBoardCheckDelay;
            protected override void EnterState()
            {
                // The scroll view, row template and spinner root are looked up by asset UID, and
                // rows are cloned from the template through the pool.
                parentFsm._Leaderboard_Scrollview = AssetManager.FindGameObjectByUID(1428515975);
                parentFsm._Leaderboard_Template = AssetManager.FindGameObjectByUID(1428515976);
                parentFsm._Leaderboard_Pool = new LgGameObjectPool("_Leaderboard_Pool", parentFsm._Leaderboard_Template, false, 10, 100);

                _SpinRoot = AssetManager.FindGameObjectByUID(1429035610);
                // The spinner stays visible until the leaderboard handler either hides it or
                // replaces its text.
                _SpinRoot.SetActive(true);

                parentFsm.bShowingLeaderboard = parentFsm._ControllingFsm._HuntInfo.MustBeatPrimary;
                if (parentFsm.bShowingLeaderboard)
                {
                    bool bAppError;
                    bool bConnectionError;
                    // The result is not read here; it arrives later as a LeaderboardRetrieved
                    // message handled by LeaderBoardHandler.
                    Bbh.Leaderboards.GetFriendHuntNodeLeaderboard(parentFsm.InstanceId, parentFsm._ControllingFsm._HuntInfo.UniqueId, out bAppError, out bConnectionError);
                    AddMessageHandler<BbhFsmMessages.Leaderboards.LeaderboardRetrieved>(LeaderBoardHandler, false);
                }

                // These three clips are the set AnimalIdle picks from after each completed loop.
                _IdleAnimList.Add(parentFsm._ControllingFsm._Idle_01);
                _IdleAnimList.Add(parentFsm._ControllingFsm._Idle_02);
                _IdleAnimList.Add(parentFsm._ControllingFsm._Idle_03);

                _AnimObj = parentFsm._ControllingFsm._AnimalGo;
                _AnimComponent = _AnimObj.GetComponent<Animation>();
                if (_AnimComponent == null)
                {
                    // Adds the component if it is missing, so AnimalIdle always has an Animation
                    // to read clip times from.
                    _AnimComponent = _AnimObj.AddComponent<Animation>();
                }
                LgBaseClass.DebugAssert(_AnimComponent != null, "_AnimComponent is null?");


                AnimationManager.PlayAnimation(_AnimObj, parentFsm._ControllingFsm._Idle_01, false, false);
                AnimationManager.PlayAnimation(_AnimObj, parentFsm._ControllingFsm._Idle_02, false, false);
                // All three clips are started, but only the clip returned by this last call is
                // kept in _CLIP, so the first loop AnimalIdle counts is Idle_03.
                _CLIP = AnimationManager.PlayAnimation(_AnimObj, parentFsm._ControllingFsm._Idle_03, false, false);
                AnimationManager.AddRandomOffset(_AnimObj, parentFsm._ControllingFsm._Idle_03.clip);
                // With a target of 1, AnimalIdle switches to a random clip as soon as _CLIP
                // finishes once.
                _TargetLoopCount = 1;
            }

            /// <summary>
            /// Builds the rows only on the first successful message; later successes are ignored.
            /// An error hides the spin icon and shows a failure text instead.
            /// </summary>
            private void LeaderBoardHandler(BbhFsmMessages.Leaderboards.LeaderboardRetrieved m)
            {
                if (!m.IsError)
                {
                    if (!bLeaderIsSetup)
                    {
                        bLeaderIsSetup = true;

                        // Collects the FBIds that have no cached picture, so that all of them are
                        // requested in one GetPictures call after the loop.
                        var fBidList = LgJsonNode.Create<LgJsonArray<string>>(LgJsonNode.Permissions.Temporary);
                        for (int i = 0; i < m.Leaderboard.Count; i++)
                        {
                            var go = parentFsm._Leaderboard_Pool.UseElement();
                            // The zero-padded index keeps names in rank order when sorted as text,
                            // for example i=7 gives "Rank_0007".
                            go.name = "Rank_" + i.ToString("0000");
                            var pic = ILgFacebookManager.FacebookManager.GetCachedTexture(m.Leaderboard[i].FBId);
                            if (pic == null)
                            {
                                fBidList.Add(m.Leaderboard[i].FBId, -1);
                            }
                            LgBaseClass.GameObjectFindChild(go, "NameLabel").GetComponent<UILabel>().text = m.Leaderboard[i].UserName;
                            LgBaseClass.GameObjectFindChild(go, "ScoreLabel").GetComponent<UILabel>().text = LgString.NumberToStringWithCommas(m.Leaderboard[i].Score);

                            string suffix;
                            string prefix;
                            // The rank is one-based. For example, i=0 gives "1st Place", i=2 gives
                            // "3rd Place", and i=9 gives "Rank 10" through the default branch.
                            var rank = LgString.NumberToStringWithCommas(i + 1);

                            bool b1, b2, b3, b4;
                            b1 = b2 = b3 = b4 = false;
                            // Exactly one of the four background flags ends up true, so each row
                            // shows a single background.
                            switch (i)
                            {
                                case 0:
                                    b1 = true;
                                    suffix = "st Place";
                                    prefix = string.Empty;
                                    break;
                                case 1:
                                    b2 = true;
                                    suffix = "nd Place";
                                    prefix = string.Empty;
                                    break;
                                case 2:
                                    b3 = true;
                                    suffix = "rd Place";
                                    prefix = string.Empty;
                                    break;
                                default:
                                    b4 = true;
                                    suffix = string.Empty;
                                    prefix = "Rank ";
                                    break;
                            }
                            LgBaseClass.GameObjectFindChild(go, "1stPlaceBg").SetActive(b1);
                            LgBaseClass.GameObjectFindChild(go, "2ndPlaceBg").SetActive(b2);
                            LgBaseClass.GameObjectFindChild(go, "3rdPlaceBg").SetActive(b3);
                            LgBaseClass.GameObjectFindChild(go, "OtherBg").SetActive(b4);
                            LgBaseClass.GameObjectFindChild(go, "RankLabel").GetComponent<UILabel>().text = prefix + rank + suffix;

                            parentFsm._LeaderboardGo_List.Add(go);
                            // Dictionary.Add throws if the same FBId appears twice in one
                            // leaderboard.
                            parentFsm._Leaderboard_Dict.Add(m.Leaderboard[i].FBId, go);

                            // Only rows whose FBId matches a known friend get their IconDeco
                            // children changed. The child whose name equals the icon's image name
                            // is enabled and every other child is disabled, and all are disabled
                            // if the icon id is not found.
                            if (Bbh.FriendFsm != null)
                            {
                                var friend = Bbh.FriendFsm.GetFriend(m.Leaderboard[i].FBId);
                                if (friend != null)
                                {
                                    var decoRoot = LgBaseClass.GameObjectFindChild(go, "IconDeco");

                                    var fsmIconInfo = IconData.GetIconById(friend.IconDecoId);
                                    for (int d = 0; d < decoRoot.transform.childCount; d++)
                                    {
                                        var child = decoRoot.transform.GetChild(d).gameObject;
                                        if (fsmIconInfo != null && child.name == fsmIconInfo.ImageName)
                                        {
                                            child.SetActive(true);
                                        }
                                        else
                                        {
                                            child.SetActive(false);
                                        }
                                    }
                                }
                            }


                        }

                        if (fBidList.Count > 0)
                        {
                            ILgFacebookManager.FacebookManager.GetPictures(fBidList);
                        }

                        // The grid must re-lay out after rows are added, and the scroll view is
                        // then reset to its starting position.
                        parentFsm._Leaderboard_Scrollview.GetComponent<UIGrid>().Reposition();
                        parentFsm._Leaderboard_Scrollview.GetComponent<UIScrollView>().ResetPosition();

                        // An empty leaderboard keeps the spinner root visible but swaps the
                        // spinning icon for a no-scores message.
                        if (m.Leaderboard.Count > 0)
                        {
                            _SpinRoot.SetActive(false);
                        }
                        else
                        {
                            LgBaseClass.GameObjectFindChild(_SpinRoot, "SpinIcon").SetActive(false);
                            LgBaseClass.GameObjectFindChild(_SpinRoot, "SpinLabel").GetComponent<UILabel>().text = "There are no scores yet.";
                        }


                    }
                }
                else
                {
                    LgBaseClass.GameObjectFindChild(_SpinRoot, "SpinIcon").SetActive(false);
                    LgBaseClass.GameObjectFindChild(_SpinRoot, "SpinLabel").GetComponent<UILabel>().text = "Problem fetching this leaderboard.";
                }

            }


            /// <summary>
            /// Advances the idle animation and the leaderboard picture refresh in that order.
            /// </summary>
            protected override void FrameUpdate()
            {
                AnimalIdle();
                LeaderBoardCheck();
            }

            /// <summary>
            /// Time is accumulated until it passes one second, then reset, so the refresh runs
            /// about once a second; at 60 fps that is every 61 frames. Each pass reassigns every
            /// row's texture from the cache, so pictures fetched by GetPictures appear on the next
            /// pass after they are cached.
            /// </summary>
            private void LeaderBoardCheck()
            {
                if (parentFsm.bShowingLeaderboard)
                {
                    _LeaderBoardCheckDelay += Time.deltaTime;
                    if (_LeaderBoardCheckDelay > 1f)
                    {
                        _LeaderBoardCheckDelay = 0f;
                        foreach (var item in parentFsm._Leaderboard_Dict)
                        {
                            var t = LgBaseClass.GameObjectFindChild(item.Value, "Texture").GetComponent<UITexture>();
                            if (t != null)
                            {
                                t.mainTexture = ILgFacebookManager.FacebookManager.GetCachedTexture(item.Key);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Counts completed loops of _CLIP. When the count reaches the target, it picks a clip
            /// at random and crossfades to it over 0.5 seconds.
            /// </summary>
            private void AnimalIdle()
            {
                if (_LoopCount >= _TargetLoopCount)
                {
                    _LoopCount = 0;
                    _TargetLoopCount = 1;
                    // The bounds passed are 0 and 2, the first and last indices of the three idle
                    // clips.
                    _CurrentClip = _IdleAnimList[LgRandom.RandomInt(0, _IdleAnimList.Count - 1)];
                    _CLIP = AnimationManager.PlayCrossfadeAnimation(_AnimObj, _CurrentClip, 0.5f);
                }


                // A loop counts as complete once the clip's time reaches its length. Rewinding the
                // time to zero restarts the clip and lets the next loop be counted.
                if (_AnimComponent != null && _CLIP != null && _AnimComponent[_CLIP.name].time >= _AnimComponent[_CLIP.name].length)
                {
                    _AnimComponent[_CLIP.name].time = 0f;
                    _LoopCount++;
                }
            }
        }
    }
}
