/*
 * Keeps the global audio volume in line with the current player's sound setting and with whether
 * the app is in the background. Only one instance exists at a time, held in Bbh.AudioListenerFsm.
 * InitState keeps the volume at zero until a player exists. PlayingState then applies the player's
 * saved setting and listens for Ctrl+M to toggle mute. Going into the background forces the volume
 * to zero but leaves audioListenerActive alone, so coming back can restore the player's choice;
 * while in the background, toggles and switch changes are ignored.
 */
using UnityEngine;

namespace BbhGame {
  public class BbhAudioListenerFsm : BelviMex.LgFsm {
    //--------------------------------------------------
    public bool audioListenerInBackground;
    /// <summary>
    /// The player's chosen on/off state, kept apart from AudioListener.volume so that muting for
    /// the background can be undone.
    /// </summary>
    public bool audioListenerActive = true;
    //--------------------------------------------------

    private BbhAudioListenerFsm() {
      SwapState(new InitState());
    }

    /// <summary>
    /// Returns the existing instance if there is one; Destroy clears it so the next Create builds a
    /// fresh one.
    /// </summary>
    public static BbhAudioListenerFsm Create() {
      if(Bbh.AudioListenerFsm == null) {
        Bbh.AudioListenerFsm = new BbhAudioListenerFsm();
      }
      return Bbh.AudioListenerFsm;
    }

    //--------------------------------------------------
    public void ToggleMute() {
      //-- dont let the player hit the button while in the background
      //-- this could effectivly unmute music even when they put the app back into the background (since clicking to the logo would cause this)
      if(!audioListenerInBackground) {
        if(audioListenerActive) {
          ChangeSwitchForAudioListener(false);
        } else {
          ChangeSwitchForAudioListener(true);
        }
      }
    }

    //--------------------------------------------------
    public void ChangeSwitchForAudioListener(bool isActive) {
      // The choice is written to the player's EnabledSound, so without a player nothing changes,
      // not even audioListenerActive.
      if(!audioListenerInBackground && Bbh.CurrentPlayer != null) {
        Bbh.CurrentPlayer.EnabledSound = isActive;
        audioListenerActive = isActive;
        if(isActive) {
          AudioListener.volume = 1f;
        } else {
          AudioListener.volume = 0f;
        }
      }
    }

    //--------------------------------------------------
    //-- called from OnApplicationFocus or OnApplicationPause
    //-- http://forum.unity3d.com/threads/105851-Application.OnApplicationFocus
    public void HandleAudioListenerGoingIntoTheBackground() {
      // Only the volume is zeroed; audioListenerActive is kept so
      // EnableAudioListenerFromBackground can restore it.
      if(!audioListenerInBackground && Bbh.CurrentPlayer != null) {
        AudioListener.volume = 0f;
        audioListenerInBackground = true;
      }
    }

    //--------------------------------------------------
    //-- called from OnApplicationFocus or OnApplicationPause when we come back from the background
    public void EnableAudioListenerFromBackground() {
      // The flag is cleared even when there is no player, in which case the volume stays at zero.
      if(audioListenerInBackground) {
        if(Bbh.CurrentPlayer != null) {
          if(audioListenerActive) {
            AudioListener.volume = 1f;
          } else {
            AudioListener.volume = 0f;
          }
        }
        audioListenerInBackground = false;
      }
    }

    //--------------------------------------------------
    public override void Destroy() {
      base.Destroy();
      Bbh.AudioListenerFsm = null;
    }

    class BaseState : BelviMex.LgFsmState<BbhAudioListenerFsm> {
    }

    class InitState : BaseState {
      protected override void EnterState() {
        // Silent until a player is loaded.
        AudioListener.volume = 0f;
      }

      protected override void FrameUpdate() {
        base.FrameUpdate();

        if(Bbh.CurrentPlayer != null) {
          SwapState(new PlayingState());
        }
      }
    }

    class PlayingState : BaseState {
      protected override void EnterState() {
        // Applies the player's saved sound preference as soon as a player exists.
        parentFsm.ChangeSwitchForAudioListener(Bbh.CurrentPlayer.EnabledSound);
      }

      protected override void FrameUpdate() {
        base.FrameUpdate();
        // Needs M pressed this frame while either Control key is held.
        if(Input.GetKeyDown(KeyCode.M)) {
          if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
            parentFsm.ToggleMute();
          }
        }
      }
    }
  }
}
