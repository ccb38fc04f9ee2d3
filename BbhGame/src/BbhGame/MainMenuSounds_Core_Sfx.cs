using BelviMex.AudioManager;
using UnityEngine;

namespace BbhGame
{
    /// <summary>
    /// Inspector-filled bank of the menu sounds, on the prefab "MainMenuSounds_Core" in the bundle
    /// of the same name. Like Sounds_Core_SfxBank, each entry is an LgSfxBank.SfxSettings whose clip
    /// and playback values are set on the object, not in code.
    /// </summary>
    public class MainMenuSounds_Core_Sfx : LgSfxBank
    {
        /// <summary>
        /// Set in Awake, so it is null until the bundle's object has been created; callers check it
        /// before playing anything.
        /// </summary>
        public static MainMenuSounds_Core_Sfx Sfx;

        public LgSfxBank.SfxSettings ButtonClick = new LgSfxBank.SfxSettings();

        public LgSfxBank.SfxSettings Music_Menu1 = new LgSfxBank.SfxSettings();

        /// <summary>
        /// Registers the static instance, then disables the component; the fields stay readable
        /// through Sfx while disabled.
        /// </summary>
        void Awake()
        {
            Sfx = this;
            enabled = false;
        }
    }
}
