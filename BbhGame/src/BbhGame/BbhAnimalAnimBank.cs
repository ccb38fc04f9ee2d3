/*
 * Holds the AnimationSettings for animal clips, plus kill-cam and hunt-report clips, as named
 * public fields of an LgAnimationBank subclass, so callers pick a clip by field instead of by a
 * lookup. Each field starts as a fresh AnimationSettings, so none is null before Unity fills it
 * with the values saved in the inspector, which replace these defaults. On Awake the component
 * publishes itself through the static Animations field and switches off its own per-frame
 * callbacks, so it only holds data. Code must not read Animations before some instance's Awake has
 * run, because the static stays null until then.
 */
using UnityEngine;

namespace BbhGame
{
    /// <summary>
    /// General class for providing access to some of our most commonly accessed animations. This sort of encapsulation creates much more easily
    /// readable code. Plus there's no chance of accidentially calling a nonexistent animation. ... (Unless you're bad at working with this code of course...)
    /// </summary>
    public class BbhAnimalAnimBank : BelviMex.AnimationManager.LgAnimationBank
    {
        /// <summary>
        /// Singleton Access
        /// </summary>
        public static BbhAnimalAnimBank Animations;

        #region AnimationInspector Variables
        /// <summary>
        /// WhiteTail, Elk and BigHorn each get the same twelve entries: eight death clips named by
        /// a part (Butt, Chest, Stand, Stom) with an _L and an _R variant, then three numbered
        /// idles and one run.
        /// </summary>
        [SerializeField]
        public AnimationSettings WhiteTail_Death_Butt_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Death_Butt_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Death_Chest_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Death_Chest_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Death_Stand_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Death_Stand_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Death_Stom_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Death_Stom_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Idle_01 = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Idle_02 = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Idle_03 = new AnimationSettings();
        [SerializeField]
        public AnimationSettings WhiteTail_Run = new AnimationSettings();
        /// <summary>
        /// The Elk block follows the WhiteTail block entry for entry, with only the prefix changed.
        /// </summary>
        [SerializeField]
        public AnimationSettings Elk_Death_Butt_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Death_Butt_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Death_Chest_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Death_Chest_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Death_Stand_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Death_Stand_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Death_Stom_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Death_Stom_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Idle_01 = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Idle_02 = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Idle_03 = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Elk_Run = new AnimationSettings();
        /// <summary>
        /// The BigHorn block is the third copy of the twelve-entry layout, again with the same
        /// suffixes in the same order.
        /// </summary>
        [SerializeField]
        public AnimationSettings BigHorn_Death_Butt_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Death_Butt_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Death_Chest_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Death_Chest_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Death_Stand_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Death_Stand_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Death_Stom_L = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Death_Stom_R = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Idle_01 = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Idle_02 = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Idle_03 = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BigHorn_Run = new AnimationSettings();
        /// <summary>
        /// From BlueBird onward each animal has only three entries, Idle, Run and Death, with a
        /// single death clip and no _L or _R variant. Code that picks a sided death clip can
        /// therefore do so only for the three large animals above.
        /// </summary>
        [SerializeField]
        public AnimationSettings BlueBird_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BlueBird_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings BlueBird_Death = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Cougar_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Cougar_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Cougar_Death = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fox_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fox_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Fox_Death = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Pigeon_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Pigeon_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Pigeon_Death = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Possum_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Possum_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Possum_Death = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Rabbit_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Rabbit_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Rabbit_Death = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Raccoon_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Raccoon_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Raccoon_Death = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Skunk_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Skunk_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Skunk_Death = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Squirrel_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Squirrel_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Squirrel_Death = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Wolf_Idle = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Wolf_Run = new AnimationSettings();
        [SerializeField]
        public AnimationSettings Wolf_Death = new AnimationSettings();
        /// <summary>
        /// The kill-cam entries split the camera clip by side but keep one clip for the animal
        /// itself.
        /// </summary>
        [SerializeField]
        public AnimationSettings KillCam_Camera_Left = new AnimationSettings();
        [SerializeField]
        public AnimationSettings KillCam_Camera_Right = new AnimationSettings();
        [SerializeField]
        public AnimationSettings KillCam_Animal = new AnimationSettings();
        /// <summary>
        /// The hunt-report entries cover the animal coming in, going out and being missed, plus
        /// fast up and down moves.
        /// </summary>
        [SerializeField]
        public AnimationSettings HuntReport_Animal_In = new AnimationSettings();
        [SerializeField]
        public AnimationSettings HuntReport_Animal_Out = new AnimationSettings();
        [SerializeField]
        public AnimationSettings HuntReport_MoveUp_Fast = new AnimationSettings();
        [SerializeField]
        public AnimationSettings HuntReport_MoveDown_Fast = new AnimationSettings();
        [SerializeField]
        public AnimationSettings HuntReport_Animal_Missed = new AnimationSettings();
        #endregion AnimationInspector Variables


        #region ClassMethods
        // Use this for initialization
        void Awake()
        {
            // The static holds whichever bank ran Awake last, so a second instance in a scene
            // would replace the first without any warning.
            Animations = this;
            // Setting enabled to false stops Unity from calling per-frame methods such as Update
            // on this component. The GameObject stays active, so the fields are still readable
            // through Animations.
            enabled = false;
        }
        #endregion ClassMethods
    }
}
