/*
 * Collects the AnimationSettings used for GUI effects, such as fades, slides, scales, bounces and
 * screen transitions, as named public fields of an LgAnimationBank subclass, so callers refer to a
 * clip by field. Every field is created as a new AnimationSettings, so none is null before the
 * serialized inspector values are loaded. Awake publishes the instance in the static Animations
 * field and turns the component off. It then works as a passive holder that other code reaches
 * through that static once Awake has run.
 */
using UnityEngine;

namespace BbhGame
{
    /// <summary>
    /// General class for providing access to some of our most commonly accessed animations. This sort of encapsulation creates much more easily
    /// readable code. Plus there's no chance of accidentially calling a nonexistent animation. ... (Unless you're bad at working with this code of course...)
    /// </summary>
    public class BbhGuiAnimBank : BelviMex.AnimationManager.LgAnimationBank
    {
        /// <summary>
        /// Singleton Access
        /// </summary>
        public static BbhGuiAnimBank Animations;

        #region AnimationInspector Variables
        /// <summary>
        /// Fades come in In/Out pairs at four speeds: the plain pair here, Slow, SuperSlow, and a
        /// Fast pair further down. Fade_Pulse has no partner.
        /// </summary>
        [SerializeField]
        public AnimationSettings Fade_In = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fade_Out = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fade_In_Slow = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fade_Out_Slow = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fade_In_SuperSlow = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fade_Out_SuperSlow = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fade_Pulse = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Bouncy = new AnimationSettings();
        [SerializeField]
        public AnimationSettings MoveDown = new AnimationSettings();
        /// <summary>
        /// Slides are paired for each edge (left, right, top and bottom), each with an In and an
        /// Out entry; EditTab has its own slide pair near the end.
        /// </summary>
        [SerializeField]
        public AnimationSettings Slide_Left_In = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Slide_Left_Out = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Slide_Right_In = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Slide_Right_Out = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Slide_Top_In = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Slide_Top_Out = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Slide_Bottom_In = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Slide_Bottom_Out = new AnimationSettings();
        /// <summary>
        /// BoardTransition is another In/Out pair, kept separate from the plain fades and slides.
        /// </summary>
        [SerializeField]
        public AnimationSettings BoardTransition_In = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BoardTransition_Out = new AnimationSettings();
        [SerializeField]
        public AnimationSettings FireWeaponScreenFlash = new AnimationSettings();
        [SerializeField]
        public AnimationSettings AmmoFade_In = new AnimationSettings();
        [SerializeField]
        public AnimationSettings AmmoFade_Out = new AnimationSettings();
        /// <summary>
        /// ScaleDown has no unsuffixed ScaleUp partner, but scaling appears again below as Fast and
        /// SuperFast pairs that each have an up and a down entry.
        /// </summary>
        [SerializeField]
        public AnimationSettings ScaleDown = new AnimationSettings();
        [SerializeField]
        public AnimationSettings MoveDown_Slow = new AnimationSettings();
        [SerializeField]
        public AnimationSettings HuntHudModifyTimeLabel = new AnimationSettings();
        [SerializeField]
        public AnimationSettings ScoreLabelBounce = new AnimationSettings();
        [SerializeField]
        public AnimationSettings ScaleUp_Fast = new AnimationSettings();
        [SerializeField]
        public AnimationSettings ScaleDown_Fast = new AnimationSettings();
        [SerializeField]
        public AnimationSettings LodgeCameraAnim1_Slow = new AnimationSettings();
        [SerializeField]
        public AnimationSettings LodgeCameraAnim1_Fast = new AnimationSettings();
        [SerializeField]
        public AnimationSettings FloatingScoreText = new AnimationSettings();
        [SerializeField]
        public AnimationSettings LevelUpMain = new AnimationSettings();
        [SerializeField]
        public AnimationSettings CrateExplode = new AnimationSettings();
        [SerializeField]
        public AnimationSettings ScaleUp_SuperFast = new AnimationSettings();
        [SerializeField]
        public AnimationSettings ScaleDown_SuperFast = new AnimationSettings();
        [SerializeField]
        public AnimationSettings ToastEffect = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WeaponBounce = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fade_In_Fast = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fade_Out_Fast = new AnimationSettings();
        [SerializeField]
        public AnimationSettings HuntReport_CenterScoreLabel = new AnimationSettings();
        [SerializeField]
        public AnimationSettings KillStreak_Flash = new AnimationSettings();
        [SerializeField]
        public AnimationSettings KillStreak_AnnouncerLabel = new AnimationSettings();
        [SerializeField]
        public AnimationSettings EditTab_Slide_In = new AnimationSettings();
        [SerializeField]
        public AnimationSettings EditTab_Slide_Out = new AnimationSettings();
        [SerializeField]
        public AnimationSettings SafariNodeComplete = new AnimationSettings();
        [SerializeField]
        public AnimationSettings SpecialRewardOpen = new AnimationSettings();
        #endregion AnimationInspector Variables


        #region ClassMethods
        // Use this for initialization
        void Awake()
        {
            // This static is separate from the one in the animal bank, so each bank must be
            // present in the scene, and must have run Awake, before its own Animations field is
            // non-null. If there are two instances, the later one wins.
            Animations = this;
            // Disabling the behaviour stops its per-frame callbacks without deactivating the
            // GameObject, so the settings stay reachable.
            enabled = false;
        }
        #endregion ClassMethods
    }
}
