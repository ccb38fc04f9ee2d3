using UnityEngine;
using BelviMex.CoreClasses;

namespace BbhGame
{
    public partial class BbhLeaderboardManagerImpl
    {
        private partial class AreaLeaderboardUpdateFsm
        {
            private partial class WorkingState
            {
                /// <summary>
                /// Seconds the request in flight has been waited on.
                /// </summary>
                private float _waited = 0;

                /// <summary>
                /// Per-frame handler while areas are queued. It fetches one area at a time: the
                /// manager is told the area is about to update (its cache stops counting as
                /// latest), the friend board is asked for, and FriendResponse reports the answer and
                /// clears _currentWorking so the next one can go. A response that never comes is
                /// given up after the stale timeout. With the queue empty the interval scan in
                /// FrameUpdate takes over again.
                /// </summary>
                private void RefreshUpdate()
                {
                    if (!string.IsNullOrEmpty(this._currentWorking))
                    {
                        this._waited += Time.deltaTime;
                        if (this._waited <= base.parentFsm._timeout)
                        {
                            return;
                        }

                        LgBaseClass.LogWarning("No friend leaderboard answer for area " + this._currentWorking + ", moving on");
                        this._currentWorking = string.Empty;
                    }

                    if (this._toRefresh.Count > 0)
                    {
                        this._currentWorking = this._toRefresh.Dequeue();
                        this._waited = 0;

                        if (base.parentFsm.EvAreaLeaderboardWillUpdate != null)
                        {
                            base.parentFsm.EvAreaLeaderboardWillUpdate(this._currentWorking);
                        }

                        Bbh.Server.LeaderboardGetFriendsForNode(base.parentFsm.InstanceId, this._currentWorking, 50);
                    }
                    else
                    {
                        this.SetFrameUpdateHandler(FrameUpdate);
                    }
                }
            }
        }
    }
}
