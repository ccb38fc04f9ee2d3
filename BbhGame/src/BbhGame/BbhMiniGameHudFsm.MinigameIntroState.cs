namespace BbhGame
{
    public partial class BbhMiniGameHudFsm
    {
        private partial class MinigameIntroState
        {
            /// <summary>
            /// Runs three seconds after the title came up: the title and the objective panel fade
            /// out and the intro counts as finished. FrameUpdate takes over again and swaps to
            /// PlayState as soon as MiniGameStart has arrived as well.
            /// </summary>
            private void Done()
            {
                AnimationManager.PlayAnimation(parentFsm._MinigameCountDownLabel.gameObject, BbhGuiAnimBank.Animations.Fade_Out, false, false);

                if (parentFsm._ObjectivePanel.activeSelf)
                {
                    AnimationManager.PlayAnimation(parentFsm._ObjectivePanel, BbhGuiAnimBank.Animations.Fade_Out, false, false);
                }

                finishedIntroAnimation = true;

                SetFrameUpdateHandler(FrameUpdate);
            }
        }
    }
}
