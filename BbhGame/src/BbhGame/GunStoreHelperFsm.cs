/*
 * Drives the 3D gun preview in the gun store: dragging spins and tilts the gun, and zooming moves
 * it to a preset close-up of one part and back. It starts in IdleState, which finds the colliders,
 * spin container and look-at target and wires one press handler to both colliders. IdleState turns
 * pointer movement into spin momentum and a look-at offset that decay each frame. ZoomGun only
 * sets flags and the gun, and IdleState sees bDoneZooming go false and switches to ZoomGunState,
 * which interpolates the spin container's local position, rotation and scale. A zoom in needs
 * ZoomGun(true, id, part, object) and leaves DoneZooming true at the close-up; ZoomGun(false) then
 * runs the return, which saves, lifts the screen blocker and goes back to IdleState.
 */
using System;
using static BbhGame.BbhFsmMessages.Gui;
using static BbhGame.BbhGun;
using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;
using UnityEngine;
using Json = System.Collections.Generic.Dictionary<string, object>;
 
namespace BbhGame
{
    internal class GunStoreHelperFsm : LgFsm
    {
        private BbhGunStoreFsm _ControllingFsm;
        private GameObject _GunCollider;
        private GameObject _GunSkinCollider;
        private GameObject _GunSpinGo;
 
        /// <summary>
        /// True while either collider is held, set by the press handler.
        /// </summary>
        private bool _bPressingGun;
        /// <summary>
        /// Position at press time. The vertical tilt is measured from here, not from the previous
        /// frame.
        /// </summary>
        private Vector3 startMousePos;
        private Vector3 previousMousePos;
        private Vector3 currentMousePos;
        private Vector3 currentGuNRotate;
        /// <summary>
        /// Spin momentum in degrees times ten. It builds up from horizontal drag and shrinks by 5%
        /// each frame in GunRotate.
        /// </summary>
        private float xRotDelta;
        /// <summary>
        /// Tilt push, recomputed each frame of a drag from the total vertical offset since the
        /// press.
        /// </summary>
        private float yRotDelta;
        private float currentLookatYPos;
        private GameObject targetLookat;
 
        private GameObject _ViewUpgradeBg;
        private GameObject _GunGo;
 
        private Gun _Gun;
        private GunData.GunInfo _gInfo;
        private GunType _GunType;
        private GunPartType _Part;
 
        //zooming
        private float percentageZoomed;
        /// <summary>
        /// Growth rate per second of percentageZoomed. ZoomGun sets it to 3 forward or 6 back, and
        /// ViewGun shrinks it each frame down to a floor of 0.05.
        /// </summary>
        private float zoomAttenuation;
        /// <summary>
        /// Set by ZoomGun and cleared once ZoomGunState has taken start values and deltas from the
        /// container's current transform.
        /// </summary>
        private bool bRecalcZoomDeltas;
 
        /// <summary>
        /// True when no zoom is running. ZoomGun clears it and ViewGun sets it when
        /// percentageZoomed reaches 1.
        /// </summary>
        private bool bDoneZooming = true;
        private bool bZoomingForward = true;
 
        /// <summary>
        /// Per-part close-up targets (local position, Euler rotation, scale) for the spin
        /// container; ZoomGunState picks the set matching _Part.
        /// </summary>
        private Vector3 ViewPart_Barrel_Pos = new Vector3(0.25f, 0.0f, 0.0f);
        private Vector3 ViewPart_Barrel_Rot = new Vector3(0.0f, 2f, 50f);
        private Vector3 ViewPart_Barrel_Scale = new Vector3(1.7f, 1.7f, 1.7f);
 
        private Vector3 ViewPart_Action_Pos = new Vector3(-0.35f, 0.0f, 0.05f);
        private Vector3 ViewPart_Action_Rot = new Vector3(0.0f, 0.0f, 0.0f);
        private Vector3 ViewPart_Action_Scale = new Vector3(2.5f, 2.5f, 2.5f);
 
        private Vector3 ViewPart_Trigger_Pos = new Vector3(-0.35f, 0.0f, 0.05f);
        private Vector3 ViewPart_Trigger_Rot = new Vector3(12f, 0.0f, 0.0f);
        private Vector3 ViewPart_Trigger_Scale = new Vector3(2.5f, 2.5f, 2.5f);
 
        private Vector3 ViewPart_Stock_Pos = new Vector3(-0.2f, 0.3f, 0.15f);
        private Vector3 ViewPart_Stock_Rot = new Vector3(25f, 15f, 0.0f);
        private Vector3 ViewPart_Stock_Scale = new Vector3(2.0f, 2.0f, 2.0f);
 
        private Vector3 ViewPart_Sight_Pos = new Vector3(0.35f, 0.33f, 0f);
        private Vector3 ViewPart_Sight_Rot = new Vector3(0.0f, 0f, 40f);
        private Vector3 ViewPart_Sight_Scale = new Vector3(2, 2, 2f);
 
        private Vector3 ViewPart_Magazine_Pos = new Vector3(0f, 0f, 0.08f);
        private Vector3 ViewPart_Magazine_Rot = new Vector3(12, 17, 0.0f);
        private Vector3 ViewPart_Magazine_Scale = new Vector3(3, 3, 3f);
 
        public GunStoreHelperFsm(BbhGunStoreFsm controllingFsm)
        {
            _ControllingFsm = controllingFsm;
            // IdleState does the object lookups, so the scene objects must exist when this runs.
            SwapState(new IdleState());
        }
 
        /// <summary>
        /// Does nothing until IdleState has found the spin container; otherwise it clears the
        /// rotation, recentres the look-at target and drops any spin momentum.
        /// </summary>
        public void ResetGunSpin()
        {
            if (_GunSpinGo != null)
            {
                _GunSpinGo.transform.localRotation = Quaternion.identity;
                targetLookat.transform.localPosition = new Vector3(-1, 0, 0);
                xRotDelta = 0;
                yRotDelta = 0;
            }
        }
 
        public void ZoomGun(bool bForward, string gunId = "", GunPartType gunPartType= GunPartType.None, GameObject gunGo= null)
        {
            bDoneZooming = false;
            bZoomingForward = bForward;
            bRecalcZoomDeltas = true;
            // Example: forward at 60 fps, the first frame gives 3*0.96=2.88 per second, so
            // percentageZoomed grows by about 0.048.
            zoomAttenuation = 6;
            percentageZoomed = 0;
            if (bForward)
            {
                zoomAttenuation = 3;
            }
 
            // The gun, part and object change only when an id is given, so ZoomGun(false) with
            // defaults keeps the ones from the zoom in.
            if (string.IsNullOrEmpty(gunId) == false)
            {
                _Part = gunPartType;
                _Gun = Bbh.CurrentPlayer.GetOurGunById(gunId);
                _gInfo = GunData.GetGunById(gunId);
                _GunType = _gInfo.GunType;
                _GunGo = gunGo;
            }
        }
 
        public bool DoneZooming()
        {
            return bDoneZooming;
        }
 
        private class IdleState : LgNguiFsmState<GunStoreHelperFsm>
        {
            protected override void EnterState()
            {
                parentFsm._ViewUpgradeBg = AssetManager.FindGameObjectByUID((int)BbhGui.Id.View_Upgrade_Bg);
                parentFsm._GunCollider = AssetManager.FindGameObjectByUID((int)BbhGui.Id.Gun_Collider);
                parentFsm._GunSkinCollider = AssetManager.FindGameObjectByUID((int)BbhGui.Id.GunSkin_Collider);
 
                parentFsm._GunSpinGo = AssetManager.FindGameObjectByUID((int)BbhGui.Id.Gun_SpinContainer);
                parentFsm.targetLookat = AssetManager.FindGameObjectByUID((int)BbhGui.Id.Gun_SpinTargetLookat);
 
                // Both colliders share one handler, so pressing either the gun or its skin drags
                // the same preview.
                SetPressHandler(parentFsm._GunCollider, PressedButton_GunCollider);
                SetPressHandler(parentFsm._GunSkinCollider, PressedButton_GunCollider);
            }
 
            void PressedButton_GunCollider(GameObject go, bool pressed)
            {
                parentFsm._bPressingGun = pressed;
 
                // Start and previous positions both take the press point, so the first drag frame
                // has no jump.
                if (pressed)
                {
                    parentFsm.startMousePos = Input.mousePosition;
                    parentFsm.previousMousePos = Input.mousePosition;
                }
            }
 
            protected override void FrameUpdate()
            {
                GunRotate();
 
                // Rotation is applied first, so this frame's drag still counts before the switch
                // to zooming.
                if (parentFsm.bDoneZooming == false)
                {
                    SwapState(new ZoomGunState());
                }
            }
 
            void GunRotate()
            {
                if (parentFsm._bPressingGun)
                {
                    parentFsm.currentMousePos = Input.mousePosition;
                    // Example: 20 px right in one frame adds 10, so the container turns 1 degree
                    // about Vector3.back, and the momentum then decays to 9.5. Vertical: 40 px
                    // above the press point gives 20 each frame for as long as the drag is held.
                    parentFsm.xRotDelta += ((parentFsm.currentMousePos.x - parentFsm.previousMousePos.x) / 2);
                    parentFsm.yRotDelta = (parentFsm.currentMousePos.y - parentFsm.startMousePos.y) / 2;
 
                    parentFsm.previousMousePos = parentFsm.currentMousePos;
                }
 
                if (parentFsm.xRotDelta != 0)
                {
                    parentFsm._GunSpinGo.transform.Rotate(Vector3.back, parentFsm.xRotDelta * 0.1f);
                    parentFsm.xRotDelta *= 0.95f;
                }
 
                if (parentFsm.yRotDelta != 0)
                {
                    // Clamping to ±50 limits the step to 0.5 per frame. The result is clamped to
                    // [-1, 1] and written to the target's local z, with x held at -1.
                    parentFsm.yRotDelta = Mathf.Clamp(parentFsm.yRotDelta, -50, 50);
                    parentFsm.currentLookatYPos = parentFsm.targetLookat.transform.localPosition.y + parentFsm.yRotDelta * 0.01f;
                    parentFsm.currentLookatYPos = Mathf.Clamp(parentFsm.currentLookatYPos, -1f, 1f);
                    parentFsm.targetLookat.transform.localPosition = new Vector3(-1, 0, parentFsm.currentLookatYPos);
                    parentFsm.yRotDelta *= 0.95f;
                }
            }
 
            /// <summary>
            /// Recentring and clearing momentum here means a queued spin cannot carry over into the
            /// zoom and back.
            /// </summary>
            protected override void ExitState()
            {
                parentFsm.targetLookat.transform.localPosition = new Vector3(-1, 0, 0);
                parentFsm.xRotDelta = 0;
                parentFsm.yRotDelta = 0;
            }
        }
 
        private class ZoomGunState : LgNguiFsmState<GunStoreHelperFsm>
        {
            private float zoomAttn = 0.1f;
            /// <summary>
            /// Makes the fade-out and the restoring of the real gun happen once per return.
            /// </summary>
            private bool bStartedFadeOut;
 
            private Vector3 TargetPos;
            private Vector3 TargetRot;
            private Vector3 TargetScale;
 
            private Vector3 currentPos;
            private Vector3 currentRot;
            private Vector3 currentScale;
 
            private Gun currentGun;
            private GunSetupHelper gHelper;
 
            private Vector3 deltaPos;
            private Vector3 deltaRot;
            private Vector3 deltaScale;
 
            private Vector3 startPos;
            private Vector3 startRot;
            private Vector3 startScale;
 
            protected override void EnterState()
            {
                // A part outside these six, including None, leaves the three targets at their
                // default zero vectors.
                switch (parentFsm._Part)
                {
                    case GunPartType.Action:
                        TargetPos = parentFsm.ViewPart_Action_Pos;
                        TargetRot = parentFsm.ViewPart_Action_Rot;
                        TargetScale = parentFsm.ViewPart_Action_Scale;
                        break;
                    case GunPartType.Barrel:
                        TargetPos = parentFsm.ViewPart_Barrel_Pos;
                        TargetRot = parentFsm.ViewPart_Barrel_Rot;
                        TargetScale = parentFsm.ViewPart_Barrel_Scale;
                        break;
                    case GunPartType.Magazine:
                        TargetPos = parentFsm.ViewPart_Magazine_Pos;
                        TargetRot = parentFsm.ViewPart_Magazine_Rot;
                        TargetScale = parentFsm.ViewPart_Magazine_Scale;
                        break;
                    case GunPartType.Sight:
                        TargetPos = parentFsm.ViewPart_Sight_Pos;
                        TargetRot = parentFsm.ViewPart_Sight_Rot;
                        TargetScale = parentFsm.ViewPart_Sight_Scale;
                        break;
                    case GunPartType.Stock:
                        TargetPos = parentFsm.ViewPart_Stock_Pos;
                        TargetRot = parentFsm.ViewPart_Stock_Rot;
                        TargetScale = parentFsm.ViewPart_Stock_Scale;
                        break;
                    case GunPartType.Trigger:
                        TargetPos = parentFsm.ViewPart_Trigger_Pos;
                        TargetRot = parentFsm.ViewPart_Trigger_Rot;
                        TargetScale = parentFsm.ViewPart_Trigger_Scale;
                        break;
                }
 
                // The start values are taken from wherever spinning left the container, and each
                // frame sets it to start plus delta times percentageZoomed.
                startPos = parentFsm._GunSpinGo.transform.localPosition;
                startRot = parentFsm._GunSpinGo.transform.localRotation.eulerAngles;
                startScale = parentFsm._GunSpinGo.transform.localScale;
 
                deltaPos = TargetPos - startPos;
                deltaRot = TargetRot - startRot;
                deltaScale = TargetScale - startScale;
 
                // The deltas for the zoom in are already computed, so the flag ZoomGun set is
                // cleared.
                parentFsm.bRecalcZoomDeltas = false;
 
                currentGun = parentFsm._Gun;
                // The preview gun is built by SetupPreviewGun from the owned gun and the part and
                // shown through the object's GunSetupHelper. The owned gun is kept in currentGun
                // so that the return can put it back.
                Gun tempGun = LgJsonNode.Create<Gun>(LgJsonNode.Permissions.ReadWrite);
                tempGun.SetupPreviewGun(currentGun, parentFsm._Part);
                gHelper = parentFsm._GunGo.GetComponent<GunSetupHelper>();
 
                if (gHelper != null)
                {
                    gHelper.SetupGun(tempGun);
                }
 
                AnimationManager.PlayAnimation(parentFsm._ViewUpgradeBg, BbhGuiAnimBank.Animations.Fade_In);
            }
 
            protected override void FrameUpdate()
            {
                ViewGun();
            }
 
            private void ViewGun()
            {
                if (parentFsm.bDoneZooming == false)
                {
                    if (parentFsm.bZoomingForward)
                    {
                        // Forward: the rate shrinks by 4% per frame and progress is capped at 1.
                        // On reaching 1 the state stays here holding the close-up until
                        // ZoomGun(false).
                        parentFsm.zoomAttenuation *= 0.96f;
                        parentFsm.zoomAttenuation = Mathf.Max(parentFsm.zoomAttenuation, 0.05f);
                        parentFsm.percentageZoomed += Time.deltaTime * parentFsm.zoomAttenuation;
 
                        if (parentFsm.percentageZoomed >= 1f)
                        {
                            parentFsm.percentageZoomed = 1f;
                        }
 
                        parentFsm._GunSpinGo.transform.localPosition = startPos + (deltaPos * parentFsm.percentageZoomed);
                        parentFsm._GunSpinGo.transform.localEulerAngles = startRot + (deltaRot * parentFsm.percentageZoomed);
                        parentFsm._GunSpinGo.transform.localScale = startScale + (deltaScale * parentFsm.percentageZoomed);
 
                        if (parentFsm.percentageZoomed == 1f)
                        {
                            parentFsm.bDoneZooming = true;
                        }
                    }
                    else
                    {
                        // The return re-reads the current transform and aims at zero position,
                        // zero rotation and unit scale. ZoomGun has already reset percentageZoomed
                        // to 0.
                        if (parentFsm.bRecalcZoomDeltas)
                        {
                            startPos = parentFsm._GunSpinGo.transform.localPosition;
                            startRot = parentFsm._GunSpinGo.transform.localRotation.eulerAngles;
                            startScale = parentFsm._GunSpinGo.transform.localScale;
 
                            deltaPos = Vector3.zero - startPos;
                            deltaRot = Vector3.zero - startRot;
                            deltaScale = Vector3.one - startScale;
 
                            parentFsm.bRecalcZoomDeltas = false;
                        }
 
                        // The rate shrinks by 5% per frame here, against 4% going forward.
                        parentFsm.zoomAttenuation *= 0.95f;
                        parentFsm.zoomAttenuation = Mathf.Max(parentFsm.zoomAttenuation, 0.05f);
                        parentFsm.percentageZoomed += Time.deltaTime * parentFsm.zoomAttenuation;
 
                        if (parentFsm.percentageZoomed >= 1f)
                        {
                            parentFsm.percentageZoomed = 1f;
                        }
 
                        parentFsm._GunSpinGo.transform.localPosition = startPos + (deltaPos * parentFsm.percentageZoomed);
                        parentFsm._GunSpinGo.transform.localEulerAngles = startRot + (deltaRot * parentFsm.percentageZoomed);
                        parentFsm._GunSpinGo.transform.localScale = startScale + (deltaScale * parentFsm.percentageZoomed);
 
 
                        // When the return completes the game is saved, the blocker is lifted and
                        // IdleState takes over; ExitState writes the same rest values.
                        if (parentFsm.percentageZoomed == 1f)
                        {
                            parentFsm.bDoneZooming = true;
                            
                            Bbh.Server.SaveGame();
                            Bbh.ScreenBlockerFsm.EnableBlocker(false);
                            SwapState(new IdleState());
                        }
 
                        // Runs on the first frame of the return: the background fades out and the
                        // real gun replaces the preview.
                        if(!bStartedFadeOut)
                        {
                            bStartedFadeOut = true;
                            AnimationManager.PlayAnimation(parentFsm._ViewUpgradeBg, BbhGuiAnimBank.Animations.Fade_Out);
                            if (gHelper != null)
                            {
                                gHelper.SetupGun(currentGun);
                            }
                        }
                    }
                }
            }
 
            private void Leave()
            {
                parentFsm.bZoomingForward = false;
                parentFsm.bDoneZooming = false;
            }
 
            /// <summary>
            /// Leaving puts the container at its rest transform: zero position, zero rotation and
            /// unit scale.
            /// </summary>
            protected override void ExitState()
            {
                parentFsm._GunSpinGo.transform.localPosition = Vector3.zero;
                parentFsm._GunSpinGo.transform.localEulerAngles = Vector3.zero;
                parentFsm._GunSpinGo.transform.localScale = Vector3.one;
            }
        }
    }
}
