/*
 * Holds the sound settings for the game's effects, music and voice lines. Each entry is a public
 * SfxSettings field or list, grouped by use: weapons, impacts, animals, announcer and reward cues.
 * Every entry is created empty so Unity's serializer and inspector can fill it in. The one
 * behaviour is Awake, which publishes the instance through the static Sfx field and clears its own
 * enabled flag. That makes the component passive data that other code reads through
 * Sounds_Core_SfxBank.Sfx.
 */
using System.Collections.Generic;
using BelviMex.AudioManager;
using UnityEngine;

namespace BbhGame
{
    /// <summary>
    /// Extends LgSfxBank, whose nested SfxSettings type describes each entry; this subclass adds
    /// only the concrete named sounds and the static accessor.
    /// </summary>
    public class Sounds_Core_SfxBank : LgSfxBank
        {

        
        /// <summary>
        /// Assigned only in Awake, so it stays null until an instance has woken; with several
        /// instances in a scene, the last one to run Awake is the one stored here.
        /// </summary>
        public static Sounds_Core_SfxBank Sfx;

        
        /// <summary>
        /// The initializers give a freshly added component non-null entries; once the scene or
        /// prefab is saved, Unity replaces these defaults with the serialized inspector values,
        /// matched by field name, so renaming any field here drops its assignment unless a
        /// FormerlySerializedAs attribute keeps the old name.
        /// </summary>
        public LgSfxBank.SfxSettings ToastSfx = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings TallySfx = new LgSfxBank.SfxSettings();
        /// <summary>
        /// The numbered Shatter entries are separate fields, not an array, so adding a variant
        /// means a new field that readers must reference by name.
        /// </summary>
        public LgSfxBank.SfxSettings Shatter_1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shatter_2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shatter_3 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Music tracks use the same SfxSettings type as short effects; the Music_ prefix is only a
        /// naming convention and the class treats them identically.
        /// </summary>
        public LgSfxBank.SfxSettings Music_Hunt1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Music_MiniGame1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Music_MiniGame2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Music_MiniGame3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Music_MiniGame4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Music_MiniGame5 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Each hunt outcome has a Start entry, a Music_ body and an End entry; they are
        /// independent fields and the class enforces no playback order among them.
        /// </summary>
        public LgSfxBank.SfxSettings HuntResult_Success_Start = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Music_HuntResult_Success = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings HuntResult_Success_End = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings HuntResult_Failure_Start = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Music_HuntResult_Failure = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings HuntResult_Failure_End = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Music_KillCam = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings WoodBreaking = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings FireBurning = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings CatchingFire = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings RewardSoundEffect = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings CoinSoundEffect = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings DingAwardSound = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings JugSoundEffect = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings TurnObjectGoldSound = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings ClickingTimer = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings TireFire_Bonus = new LgSfxBank.SfxSettings();

        /// <summary>
        /// The numbered impact, shot and reload series follow the same pattern as Shatter: fixed
        /// counts of standalone fields.
        /// </summary>
        public LgSfxBank.SfxSettings Metal_Hit1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Metal_Hit2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Metal_Hit3 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Shotgun and rifle sets mirror each other, five shots, five reloads, then eject, chamber
        /// and cock entries, so the two weapons can be handled in parallel by name.
        /// </summary>
        public LgSfxBank.SfxSettings Shotgun1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun5 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Shotgun_Reload1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun_Reload2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun_Reload3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun_Reload4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun_Reload5 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Shotgun_EjectShell = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun_Chamber1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Shotgun_CockGun = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Rifle1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle5 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Rifle_Reload1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle_Reload2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle_Reload3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle_Reload4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle_Reload5 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Rifle_EjectShell = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle_Chamber1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Rifle_CockGun = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Six ricochet variants, again as separate fields rather than a collection.
        /// </summary>
        public LgSfxBank.SfxSettings Ricochet1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Ricochet2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Ricochet3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Ricochet4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Ricochet5 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Ricochet6 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Animal hit sounds are split by weapon type, three per weapon.
        /// </summary>
        public LgSfxBank.SfxSettings HitAnimal_Shotgun1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings HitAnimal_Shotgun2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings HitAnimal_Shotgun3 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings HitAnimal_Rifle1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings HitAnimal_Rifle2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings HitAnimal_Rifle3 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Ceramic_Breaking1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Ceramic_Breaking2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Ceramic_Breaking3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Ceramic_Breaking4 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Each voice line is its own field; the names are kept exactly as written because
        /// serialized assignments are tied to them.
        /// </summary>
        public LgSfxBank.SfxSettings Pappy_BeanBag = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_Ouch = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_WatchIt = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_Yeauwwww = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_Youch = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_ConSarnt = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_DangNabit = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_DernFool = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_GetGunMa = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_GetOffProp = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_GetOutHere = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_NotMyJugs = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_OhMyJugs = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Pappy_MoohshineBonus = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Unlike the numbered fields, the dying-sound sets are Lists sized in the inspector. They
        /// start empty, so indexing one, for example at Random.Range(0, Count) with Count 0, which
        /// yields index 0, throws an out-of-range error. A Count check or at least one assigned
        /// entry is needed, and duplicate entries are allowed.
        /// </summary>
        public List<LgSfxBank.SfxSettings> SmallMammmalDyingSounds = new List<LgSfxBank.SfxSettings>();
        public List<LgSfxBank.SfxSettings> BirdDyingSounds = new List<LgSfxBank.SfxSettings>();
        public List<LgSfxBank.SfxSettings> DeerDyingSounds = new List<LgSfxBank.SfxSettings>();
        /// <summary>
        /// The doe has a single dying entry while deer in general have a list.
        /// </summary>
        public LgSfxBank.SfxSettings DoeDying = new LgSfxBank.SfxSettings();
        public List<LgSfxBank.SfxSettings> WolfDyingSounds = new List<LgSfxBank.SfxSettings>();
        public List<LgSfxBank.SfxSettings> FoxDyingSounds = new List<LgSfxBank.SfxSettings>();
        public List<LgSfxBank.SfxSettings> MonsterBuckDyingSounds = new List<LgSfxBank.SfxSettings>();

        /// <summary>
        /// The duck squawks, dog barks, wing flaps and duck calls below are further fixed-size
        /// numbered series.
        /// </summary>
        public LgSfxBank.SfxSettings DuckHunt_DuckHuntBonus = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Duck_Squawk1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Duck_Squawk2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Duck_Squawk3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Duck_Squawk4 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings LargeDogBarking1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings LargeDogBarking2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings LargeDogBarking3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings LargeDogBarking4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings LargeDogBarking5 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings WingFlapBirds1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings WingFlapBirds2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings WingFlapBirds3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings WingFlapBirds4 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Eight call variants, the largest numbered series besides the announcer groups.
        /// </summary>
        public LgSfxBank.SfxSettings Mallard_DuckCall1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Mallard_DuckCall2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Mallard_DuckCall3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Mallard_DuckCall4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Mallard_DuckCall5 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Mallard_DuckCall6 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Mallard_DuckCall7 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Mallard_DuckCall8 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings BellDing = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings TinCanHit = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings TinCanFell = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings PultShootingSound = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Announcer lines come in four groups: six trophy kills, nine kill-cam lines, two kill-cam
        /// finish grades and eight streak lines.
        /// </summary>
        public LgSfxBank.SfxSettings Announcer_KilledTrophy1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KilledTrophy2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KilledTrophy3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KilledTrophy4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KilledTrophy5 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KilledTrophy6 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Announcer_KillCam1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillCam2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillCam3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillCam4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillCam5 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillCam6 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillCam7 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillCam8 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillCam9 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Good and Great are two separate finish entries; the class itself holds no rule for which
        /// one applies.
        /// </summary>
        public LgSfxBank.SfxSettings Announcer_KillCamFinished_Good = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillCamFinished_Great = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Announcer_KillStreak1 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillStreak2 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillStreak3 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillStreak4 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillStreak5 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillStreak6 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillStreak7 = new LgSfxBank.SfxSettings();
        public LgSfxBank.SfxSettings Announcer_KillStreak8 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// The remaining entries are single, unnumbered cues.
        /// </summary>
        public LgSfxBank.SfxSettings LevelUp = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Firework1 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Explosion1 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// A single streak music entry, unlike the eight announcer streak lines above.
        /// </summary>
        public LgSfxBank.SfxSettings KillStreakMusic_1 = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings ChristmasBells = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings LaunchSodaCan = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings HitCan = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings CanHitsGround = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Unity calls Awake once when the component loads, before Start runs on objects loaded
        /// with it. Assigning Sfx here therefore lets their Start methods rely on it. Their Awake
        /// methods may still see null, depending on script execution order.
        /// </summary>
        void Awake()
        {
            Sfx = this;
            // Clearing enabled stops Unity's per-frame calls on this component. Sfx and every
            // field stay readable, since disabling a component does not remove its data.
            enabled = false;
        }
            }
}
