/*
 * Declares a Unity component that holds animation settings for mini-game characters, with one
 * AnimationSettings field per clip. Each field carries an Animation attribute whose named
 * arguments set its wrap mode; the Pappy clips also set flags and an angry-state variable paired
 * with a constant value. Awake publishes the instance through the static Animations field and then
 * turns the component off, so other code reaches the clips through that field.
 */
using UnityEngine;

namespace BbhGame
{    
    public class BbhMiniGameAnimBank : BelviMex.AnimationManager.LgAnimationBank
    {
        #region public static BbhMiniGameAnimBank Animations

        /// <summary>
        /// Assigned by Awake, so it is null until an instance has woken, and the most recently
        /// woken instance replaces any earlier one.
        /// </summary>
        public static BbhMiniGameAnimBank Animations;

        #endregion

        #region Pappy Animations

        /// <summary>
        /// One of two looping defaults for Pappy. This one is tied to the Angry value of the
        /// angry-state variable and Pappy_RockIdle to the Wary value, so the state value is what
        /// tells the two defaults apart.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Loop,
            isDefault = true,
            animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
            animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]        
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_AngryIdle = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        /// <summary>
        /// The Pappy one-shot clips from here to Pappy_Youch share the same shape: WrapMode.Once,
        /// realTimeWhenDormant set, and the Angry state constant. A new clip in this set needs all
        /// three arguments to match the rest.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once,
            realTimeWhenDormant = true,
            animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
            animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]        
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_Consarnit = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        /// <summary>
        /// Beyond the field name, nothing separates this clip from its one-shot neighbours, so the
        /// attribute arguments are the part any change must keep consistent across the set.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once,
            realTimeWhenDormant = true,
            animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
            animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]        
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_Dangnabit = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once,
            realTimeWhenDormant = true,
            animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
            animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]        
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_Dernfool = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        /// <summary>
        /// The variable array and the constant array each hold a single entry, at index 0.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once,
            realTimeWhenDormant = true,
            animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
            animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_GetMuGunn = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once,
            realTimeWhenDormant = true,
            animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
            animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_GetOutOfHere = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once,
            realTimeWhenDormant = true,
            animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
            animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_NotMyJugs = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once,
           realTimeWhenDormant = true,
           animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
           animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_OhMyJugs = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        /// <summary>
        /// The second looping default, selected by the Wary value where Pappy_AngryIdle uses Angry.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Loop,
           isDefault = true,
           animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
           animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Wary })]    
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_RockIdle = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once,
          realTimeWhenDormant = true,
          animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
          animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_WachIt = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        /// <summary>
        /// Pappy_Youch closes the one-shot set and uses the same Angry constant as Pappy_AngryIdle,
        /// not the Wary value of Pappy_RockIdle.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once,
            realTimeWhenDormant = true,
            animationStateFloatVariables = new string[] { Common.AnimationStateVar.AngryState },
            animationStateFloatConstants = new float[] { Common.AnimationState.AngryStateValues.Angry })]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Pappy_Youch = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        #endregion

        #region Duck Hunt Animations

        /// <summary>
        /// Every duck hunt clip loops and sets no default flag or state variables, unlike the Pappy
        /// group.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Loop)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings DuckHunt_DogStartAnimation = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        /// <summary>
        /// The two flying clips are numbered variants with identical settings.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Loop)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings DuckHunt_DuckFlyingAnimation1 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Loop)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings DuckHunt_DuckFlyingAnimation2 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        #endregion

        #region Gnome Animations

        /// <summary>
        /// Emerging clips play once. The three numbered variants have identical settings, as do the
        /// walking and dying triples below.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Gnome_EmergingFromGroundAnimation1 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Gnome_EmergingFromGroundAnimation2 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Gnome_EmergingFromGroundAnimation3 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        /// <summary>
        /// Walking is the only looping gnome motion.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Loop)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Gnome_WalkingAnimation1 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Loop)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Gnome_WalkingAnimation2 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Loop)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Gnome_WalkingAnimation3 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        /// <summary>
        /// Dying clips play once, like the emerging ones.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Gnome_DyingAnimation1 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Gnome_DyingAnimation2 = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        /// <summary>
        /// The intro plays once and has no numbered variants.
        /// </summary>
        [BelviMex.AnimationManager.LgAnimationBank.Animation(wrapMode = WrapMode.Once)]
        public BelviMex.AnimationManager.LgAnimationBank.AnimationSettings Gnome_IntroAnimation = new BelviMex.AnimationManager.LgAnimationBank.AnimationSettings();

        #endregion


        /// <summary>
        /// Stores this instance in the static field before disabling the component, so the bank
        /// stays reachable through Animations even though the component itself is turned off.
        /// </summary>
        void Awake()
        {
            Animations = this;
            this.enabled = false; //* Awake is called whenever the bank initializes, not when the scene is loaded
        }
    }
}
