using UnityEngine;
using System.Collections.Generic;

namespace BbhGame
{
    public partial class BbhHuntRewardScreenFsm
    {
        private partial class IdleState
        {
            /// <summary>
            /// Runs once, half a second after the last bullet. The crates that were not shot open
            /// in place, so the player sees what was missed; they grant nothing and are scaled
            /// away with the opened ones on Collect. The bullet counter goes and the Collect button
            /// comes up. FrameUpdate then takes over again, so a close request is still honoured,
            /// and bWaitingToClose keeps it from coming back here.
            /// </summary>
            void ShowMissedRewards()
            {
                parentFsm.bWaitingToClose = true;

                foreach (KeyValuePair<GameObject, BbhReward> entry in parentFsm._RewardDict)
                {
                    BbhReward reward = entry.Value;
                    if (reward.ClosedGo.activeSelf)
                    {
                        reward.ClosedGo.SetActive(false);
                        reward.OpenGo.SetActive(true);

                        parentFsm._Opened_list.Add(entry.Key);
                        parentFsm._EffectsToHideList.Add(reward.OpenGo);

                        AnimationManager.PlayAnimation(entry.Key, BbhGuiAnimBank.Animations.ScoreLabelBounce);
                    }
                }

                parentFsm._BulletRoot.SetActive(false);

                parentFsm._CollectButton.SetActive(true);
                AnimationManager.PlayAnimation(parentFsm._CollectButton, BbhGuiAnimBank.Animations.ScaleUp_Fast);

                SetFrameUpdateHandler(FrameUpdate);
            }
        }
    }
}
