/*
 * Drives the interactive 3D gun preview for the item offer popup. The constructor enters
 * IdleState, which finds the collider, the spinning object and a look-at target by asset UID, then
 * listens for presses on the collider. While the collider is held, each frame turns horizontal
 * mouse movement into a spin and the vertical offset from the press point into a tilt of the
 * look-at target. Both amounts shrink by 5% per frame, so motion eases out after release.
 * ResetGunSpin and ExitState return the preview to rest. ZoomGun only records zoom settings and
 * the chosen gun and part in fields.
 */
using UnityEngine;
using System;

using BelviMex;
using BelviMex.CoreClasses;
using static BbhGame.BbhGun;
using static BbhGame.GunData;

namespace BbhGame {
  //============= FSM =======================================================
  class ItemHelperFsm : LgFsm {
    //----- methods -----
    public ItemHelperFsm( BbhItemOfferPopupFsm controllingFsm) {
      _ControllingFsm = controllingFsm;
      // IdleState.EnterState sets the scene object fields, so they stay null until this swap has
      // run.
      this.SwapState( new IdleState() );
    }

    public void ResetGunSpin() {
      // The null check covers calls made before IdleState has found the scene objects;
      // targetLookat is found in the same step.
      if( _GunSpinGo != null ) {
        _GunSpinGo.transform.localRotation = Quaternion.identity;

        // (-1, 0, 0) is the look-at rest position, the same one ExitState writes.
        targetLookat.transform.localPosition
          = new Vector3( -1, 0, 0 );

        xRotDelta = 0;
        yRotDelta = 0;
      }
    }

    public void ZoomGun( bool bForward, 
                         string gunId = "", 
                         GunPartType gunPartType = GunPartType.None, 
                         GameObject gunGo = null ) {
      bZoomingForward = bForward;
      bRecalcZoomDeltas = true;
      // Zooming forward uses attenuation 3 and zooming back uses 6; progress restarts at 0 and
      // bRecalcZoomDeltas marks the deltas for recalculation.
      zoomAttenuation = 6.0f;
      percentageZoomed = 0.0f;
      if( bForward )
        zoomAttenuation = 3.0f;

      // With an empty gunId the previous gun, part and object stay in place, so a zoom back can
      // pass only the direction.
      if( !String.IsNullOrEmpty( gunId ) ) {
        _Part = gunPartType;
        _Gun = Bbh.CurrentPlayer.GetOurGunById( gunId );
        _gInfo = GunData.GetGunById( gunId );
        _GunType = _gInfo.GunType;
        _GunGo = gunGo;
      }
    }

    //----- Substates -----
    class IdleState : LgNguiFsmState<ItemHelperFsm> {
      public IdleState() {
      }

      protected override void EnterState() {
        base.parentFsm._GunCollider =
          base.AssetManager.FindGameObjectByUID( 1441745978 );
        base.parentFsm._GunSpinGo =
          base.AssetManager.FindGameObjectByUID( 1441737204 );
        base.parentFsm.targetLookat = base.AssetManager.FindGameObjectByUID( 1441737206 );

        SetPressHandler( base.parentFsm._GunCollider,
                        PressedButton_GunCollider );
      }

      void PressedButton_GunCollider( GameObject go, bool pressed ) {
        // GunRotate reads this flag each frame; on press both reference positions take the current
        // mouse position, so the first frame adds no movement.
        base.parentFsm._bPressingGun = pressed;
        if( pressed ) {
          base.parentFsm.startMousePos = Input.mousePosition;
          base.parentFsm.previousMousePos = Input.mousePosition;
        }
      }

      protected override void FrameUpdate() {
        GunRotate();
      }

      void GunRotate() {

        if( base.parentFsm._bPressingGun ) {
          base.parentFsm.currentMousePos = Input.mousePosition;

          // The x amount adds half of this frame's horizontal movement, while y is replaced by
          // half the total vertical offset since the press. For example, moving 40 px right adds
          // 20, and the gun then turns 2 degrees that frame.
          base.parentFsm.xRotDelta +=
            ( base.parentFsm.currentMousePos.x
            - base.parentFsm.previousMousePos.x ) / 2.0f;
          base.parentFsm.yRotDelta =
            ( base.parentFsm.currentMousePos.y
            - base.parentFsm.startMousePos.y ) / 2.0f;

          base.parentFsm.previousMousePos = base.parentFsm.currentMousePos;
        }

        // The spin keeps going after release and loses 5% each frame, so an amount of 20 becomes
        // 19 and then 18.05.
        if( base.parentFsm.xRotDelta != 0 ) {
          base.parentFsm._GunSpinGo.transform.Rotate( Vector3.back, base.parentFsm.xRotDelta * 0.1f );
          base.parentFsm.xRotDelta *= 0.95f;
        }

        if( base.parentFsm.yRotDelta != 0 ) {
          // Clamping to ±50 limits each frame's look-at step to at most 0.5.
          base.parentFsm.yRotDelta
            = Mathf.Clamp( base.parentFsm.yRotDelta,
                           -50f, 50f );

          // With yRotDelta 30, the new value is the target's current local y plus 0.3. It is
          // clamped to [-1, 1] and written as the z coordinate.
          base.parentFsm.currentLookatYPos =
            base.parentFsm.targetLookat.transform.localPosition.y
              + base.parentFsm.yRotDelta * 0.01f;

          base.parentFsm.currentLookatYPos
            = Mathf.Clamp( base.parentFsm.currentLookatYPos,
                           -1.0f, 1.0f );

          base.parentFsm.targetLookat.transform.localPosition
            = new Vector3( -1,
                          0,
                          base.parentFsm.currentLookatYPos );
          base.parentFsm.yRotDelta *= 0.95f;
        }
      }

      protected override void ExitState() {
        // The target returns to rest and both amounts are zeroed, so no leftover spin or tilt is
        // applied when the state runs again.
        base.parentFsm.targetLookat.transform.localPosition
          = new Vector3( -1,
                         0,
                         0 );

        base.parentFsm.xRotDelta = 0;
        base.parentFsm.yRotDelta = 0;
      }
    }

    //----- data -----
    BbhItemOfferPopupFsm _ControllingFsm = null;


    GameObject _GunCollider;
    GameObject _GunSpinGo;
    bool _bPressingGun = false;

    Vector3 startMousePos;
    Vector3 previousMousePos;
    Vector3 currentMousePos;

    Vector3 currentGuNRotate;

    /// <summary>
    /// Spin and tilt amounts set by dragging and shrunk by 5% each frame in GunRotate.
    /// </summary>
    float xRotDelta;
    float yRotDelta;
    float currentLookatYPos;

    GameObject targetLookat;


    /// <summary>
    /// These fields are set by ZoomGun only when it receives a non-empty gunId.
    /// </summary>
    GameObject _GunGo;
    Gun _Gun;
    GunData.GunInfo _gInfo;
    GunType _GunType;
    GunPartType _Part;

    /// <summary>
    /// Zoom progress, easing strength, direction and recalculation flag, all reset by ZoomGun.
    /// </summary>
    float percentageZoomed;
    float zoomAttenuation;
    bool bZoomingForward = true;
    bool bRecalcZoomDeltas = false;
    //----- view part helpers -----

    Vector3 ViewPart_Barrel_Pos = new Vector3( 0.25f, 0.0f, 0.0f );
    Vector3 ViewPart_Barrel_Rot = new Vector3( 0.0f, 2.0f, 50.0f );
    Vector3 ViewPart_Barrel_Scale = new Vector3( 1.7f, 1.7f, 1.7f );

    Vector3 ViewPart_Action_Pos = new Vector3( -0.35f, 0.0f, 0.05f );
    Vector3 ViewPart_Action_Rot = new Vector3( 0.0f, 0.0f, 0.0f );
    Vector3 ViewPart_Action_Scale = new Vector3( 2.5f, 2.5f, 2.5f );

    Vector3 ViewPart_Trigger_Pos = new Vector3( -0.35f, 0.0f, 0.05f );
    Vector3 ViewPart_Trigger_Rot = new Vector3( 12f, 0, 0 );
    Vector3 ViewPart_Trigger_Scale = new Vector3( 2.5f, 2.5f, 2.5f );

    Vector3 ViewPart_Stock_Pos = new Vector3( -0.2f, 0.3f, 0.15f );
    Vector3 ViewPart_Stock_Rot = new Vector3( 25f, 15f, 0.0f );
    Vector3 ViewPart_Stock_Scale = new Vector3( 2f, 2f, 2f );

    Vector3 ViewPart_Sight_Pos = new Vector3( 0.35f, 0.33f, 0.0f );
    Vector3 ViewPart_Sight_Rot = new Vector3( 0.0f, 0.0f, 40f );
    Vector3 ViewPart_Sight_Scale = new Vector3( 2f, 2f, 2f );

    Vector3 ViewPart_Magazine_Pos = new Vector3( 0.0f, 0.0f, 0.08f );
    Vector3 ViewPart_Magazine_Rot = new Vector3( 12.0f, 17.0f, 0.0f );
    Vector3 ViewPart_Magazine_Scale = new Vector3( 3f, 3f, 3f );


  }
}
