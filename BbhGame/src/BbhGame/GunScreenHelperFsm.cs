/*
 * Animates the gun-screen preview of one weapon part through a small state machine driven by two
 * shared flags. ZoomGun records the tab, part and gun, and clears bDoneZooming. IdleState polls
 * that flag every frame and, once it is cleared, swaps to ZoomGunState. ZoomGunState picks a
 * target pose for the part, shows a preview gun, fades a background in and eases the visible gun
 * toward that pose a little each frame. A later ZoomGun(false) while in that state eases the gun
 * back to its rest pose, restores the real gun, saves, lifts the screen blocker and returns to
 * IdleState.
 */
using System;
using BelviMex;
using BelviMex.CoreClasses;
using UnityEngine;

namespace BbhGame
{
    class GunScreenHelperFsm : LgFsm
    {
        private BbhGunScreenFsm _ControllingFsm;

        /// <summary>
        /// Whichever of _PrimaryStuff and _SecondaryStuff is active is the one animated; their
        /// transforms are reset to identity whenever ZoomGunState exits.
        /// </summary>
        public GameObject _SecondaryStuff;
        public GameObject _PrimaryStuff;
        public GameObject _ViewUpgradeBg;

        /// <summary>
        /// Holders of the GunSetupHelper components; _GunTab chooses which one receives the preview
        /// gun.
        /// </summary>
        public GameObject _Gun_Primary;
        public GameObject _Gun_Secondary;

        /// <summary>
        /// Selection captured by ZoomGun; ZoomGunState reads _Gun, _GunTab and _Part only in its
        /// EnterState, so later changes do not retarget a zoom already in that state.
        /// </summary>
        BbhGun.Gun _Gun;
        GunData.GunInfo _gInfo;
        GunTab _GunTab;
        GunType _GunType;
        GunPartType _Part;

        /// <summary>
        /// Starts true so IdleState does nothing until ZoomGun clears it; ZoomGunState sets it back
        /// to true when the gun reaches its target pose.
        /// </summary>
        bool bDoneZooming = true;
        bool bZoomingForward = true;

        /// <summary>
        /// Target local position, Euler angles and uniform scale for each part, used by the forward
        /// zoom; with GunPartType.None no case matches and all three targets stay Vector3.zero.
        /// </summary>
        Vector3 ViewPart_Barrel_Pos = new Vector3(-308, 0, 42);
        Vector3 ViewPart_Barrel_Rot = new Vector3(0, 26, 3);
        Vector3 ViewPart_Barrel_Scale = new Vector3(2f, 2f, 2f);

        Vector3 ViewPart_Action_Pos = new Vector3(466, 30, 46);
        Vector3 ViewPart_Action_Rot = new Vector3(0, 0, 0);
        Vector3 ViewPart_Action_Scale = new Vector3(4f, 4f, 4f);

        Vector3 ViewPart_Trigger_Pos = new Vector3(448, 0, 46);
        Vector3 ViewPart_Trigger_Rot = new Vector3(12, 0, 0);
        Vector3 ViewPart_Trigger_Scale = new Vector3(4f, 4f, 4f);

        Vector3 ViewPart_Stock_Pos = new Vector3(315, 140, 46);
        Vector3 ViewPart_Stock_Rot = new Vector3(3, 0, 11);
        Vector3 ViewPart_Stock_Scale = new Vector3(2.3f, 2.3f, 2.3f);

        Vector3 ViewPart_Sight_Pos = new Vector3(-325, 0, 46);
        Vector3 ViewPart_Sight_Rot = new Vector3(0, 30, 0);
        Vector3 ViewPart_Sight_Scale = new Vector3(2f, 2f, 2f);

        Vector3 ViewPart_Magazine_Pos = new Vector3(113, 0, 46);
        Vector3 ViewPart_Magazine_Rot = new Vector3(12, 17, 0);
        Vector3 ViewPart_Magazine_Scale = new Vector3(3f, 3f, 3f);

        /// <summary>
        /// The machine starts idle, so nothing moves until ZoomGun is called.
        /// </summary>
        public GunScreenHelperFsm(BbhGunScreenFsm controllingFsm)
        {
            _ControllingFsm = controllingFsm;
            SwapState(new IdleState());
        }

        /// <summary>
        /// Defaults give a forward zoom on the primary tab with no part; only this call and the
        /// zoom state change the two flags.
        /// </summary>
        public void ZoomGun(bool bForward, GunTab gunTab = GunTab.Primary, GunPartType gunPartType =  GunPartType.None)
        {
            bDoneZooming = false;
            bZoomingForward = bForward;

            _GunTab = gunTab;
            _Part = gunPartType;

            // For any tab other than Primary or Secondary the assert fires and the empty id is
            // still passed to both lookups below.
            string id = string.Empty;
            switch (gunTab)
            {
                case GunTab.Primary:
                    {
                        id = Bbh.CurrentPlayer.PrimaryWeaponId;
                        break;
                    }

                case GunTab.Secondary:
                    {
                        id = Bbh.CurrentPlayer.SecondaryWeaponId;
                        break;
                    }

                default:
                    LgBaseClass.DebugAssert(false, "Add support for this GunTab type: " + gunTab.ToString());
                    break;
            }

            _Gun = Bbh.CurrentPlayer.GetOurGunById(id);
            _gInfo = GunData.GetGunById(id);
            _GunType = _gInfo.GunType;
        }

        /// <summary>
        /// Callers poll this to learn when the current zoom in either direction has finished.
        /// </summary>
        public bool DoneZooming()
        {
            return bDoneZooming;
        }

        private class IdleState : LgFsmState<GunScreenHelperFsm>
        {
            public IdleState()
            {

            }

            protected override void EnterState()
            {

            }

            protected override void FrameUpdate()
            {
                // Entering ZoomGunState runs its full setup even when the pending zoom is
                // backward.
                if (!parentFsm.bDoneZooming)
                {
                    SwapState(new ZoomGunState());
                }
            }
        }

        private class ZoomGunState : LgFsmState<GunScreenHelperFsm>
        {
            Vector3 TargetPos;
            Vector3 TargetRot;
            Vector3 TargetScale;

            Vector3 currentPos;
            Vector3 currentRot;
            Vector3 currentScale;

            /// <summary>
            /// Fraction of the remaining distance covered per frame; forward position and rotation
            /// use 0.1, forward scale 0.095 and the backward zoom 0.15, so a scale of 1 heading to
            /// 2 becomes 1.095 after one frame.
            /// </summary>
            float zoomAttn = 0.1f;

            GameObject PrimaryContainer;
            GameObject SecondaryContainer;

            /// <summary>
            /// Ensures the fade-out and gun restore run only on the first backward frame.
            /// </summary>
            bool bStartedFadeOut;

            /// <summary>
            /// The real gun, kept so it can be put back after the preview.
            /// </summary>
            BbhGun.Gun currentGun;

            GunSetupHelper gHelper;

            GameObject ActiveGunContainer;
            GameObject ActiveGunObject;

            public ZoomGunState()
            {

            }

            /// <summary>
            /// Builds the target pose, picks the visible gun, blocks input and swaps in a preview
            /// gun.
            /// </summary>
            protected override void EnterState()
            {
                switch (parentFsm._Part)
                {
                    case GunPartType.Action:
                        {
                            TargetPos = parentFsm.ViewPart_Action_Pos;
                            TargetRot = parentFsm.ViewPart_Action_Rot;
                            TargetScale = parentFsm.ViewPart_Action_Scale;

                            break;
                        }

                    case GunPartType.Barrel:
                        {
                            TargetPos = parentFsm.ViewPart_Barrel_Pos;
                            TargetRot = parentFsm.ViewPart_Barrel_Rot;
                            TargetScale = parentFsm.ViewPart_Barrel_Scale;

                            break;
                        }

                    case GunPartType.Magazine:
                        {
                            TargetPos = parentFsm.ViewPart_Magazine_Pos;
                            TargetRot = parentFsm.ViewPart_Magazine_Rot;
                            TargetScale = parentFsm.ViewPart_Magazine_Scale;

                            break;
                        }

                    case GunPartType.Sight:
                        {
                            TargetPos = parentFsm.ViewPart_Sight_Pos;
                            TargetRot = parentFsm.ViewPart_Sight_Rot;
                            TargetScale = parentFsm.ViewPart_Sight_Scale;

                            break;
                        }

                    case GunPartType.Stock:
                        {
                            TargetPos = parentFsm.ViewPart_Stock_Pos;
                            TargetRot = parentFsm.ViewPart_Stock_Rot;
                            TargetScale = parentFsm.ViewPart_Stock_Scale;

                            break;
                        }

                    case GunPartType.Trigger:
                        {
                            TargetPos = parentFsm.ViewPart_Trigger_Pos;
                            TargetRot = parentFsm.ViewPart_Trigger_Rot;
                            TargetScale = parentFsm.ViewPart_Trigger_Scale;

                            break;
                        }
                }

                PrimaryContainer = LgBaseClass.GameObjectFindChild(parentFsm._PrimaryStuff, "RifleGunRoot");
                SecondaryContainer = LgBaseClass.GameObjectFindChild(parentFsm._SecondaryStuff, "ShotgunGunRoot");

                // Both Spin components stay disabled until the backward zoom starts.
                PrimaryContainer.GetComponent<Spin>().enabled = false;
                SecondaryContainer.GetComponent<Spin>().enabled = false;

                // The secondary objects are used whenever the primary ones are inactive, without
                // checking that the secondary ones are active.
                if (parentFsm._PrimaryStuff.activeSelf)
                {
                    ActiveGunContainer = PrimaryContainer;
                    ActiveGunObject = parentFsm._PrimaryStuff;
                }
                else
                {
                    ActiveGunContainer = SecondaryContainer;
                    ActiveGunObject = parentFsm._SecondaryStuff;
                }

                // The blocker stays up for the whole forward and backward zoom and is lifted only
                // when the backward zoom finishes.
                Bbh.ScreenBlockerFsm.EnableBlocker(true, false, string.Empty);

                currentGun = parentFsm._Gun;
                // A fresh read-write node set up from the current gun and the chosen part; the
                // real gun is not changed here.
                BbhGun.Gun previewGun = LgJsonNode.Create<BbhGun.Gun>(LgJsonNode.Permissions.ReadWrite);
                previewGun.SetupPreviewGun(currentGun, parentFsm._Part);

                switch (parentFsm._GunTab)
                {
                    case GunTab.Primary:
                        {
                            gHelper = parentFsm._Gun_Primary.GetComponent<GunSetupHelper>();
                            break;
                        }

                    case GunTab.Secondary:
                        {
                            gHelper = parentFsm._Gun_Secondary.GetComponent<GunSetupHelper>();
                            break;
                        }

                    default:
                        LgBaseClass.DebugAssert(false, "Add support for this GunTab type: " + parentFsm._GunTab.ToString());
                        break;
                }

                // gHelper stays null when the tab is unsupported or the component is missing, and
                // then no gun is swapped.
                if (gHelper != null)
                {
                    gHelper.SetupGun(previewGun);
                }

                AnimationManager.PlayAnimation(parentFsm._ViewUpgradeBg, BbhGuiAnimBank.Animations.Fade_In);
            }

            protected override void FrameUpdate()
            {
                ViewGun();
            }

            /// <summary>
            /// Does nothing while bDoneZooming is true, so after a forward zoom the gun holds its
            /// pose until ZoomGun clears the flag again.
            /// </summary>
            void ViewGun()
            {
                if (!parentFsm.bDoneZooming)
                {
                    if (parentFsm.bZoomingForward)
                    {
                        // eulerAngles returns angles from 0 to 360, so a container at 350 degrees
                        // is eased down through 315 and lower values rather than up to 360.
                        currentRot = ActiveGunContainer.transform.localRotation.eulerAngles;
                        ActiveGunContainer.transform.localEulerAngles += (Vector3.zero - currentRot) * zoomAttn;

                        currentPos = ActiveGunObject.transform.localPosition;
                        ActiveGunObject.transform.localPosition += (TargetPos - currentPos) * zoomAttn;

                        currentRot = ActiveGunObject.transform.localRotation.eulerAngles;
                        ActiveGunObject.transform.localEulerAngles += (TargetRot - currentRot) * zoomAttn;

                        currentScale = ActiveGunObject.transform.localScale;
                        ActiveGunObject.transform.localScale += (TargetScale - currentScale) * (zoomAttn * 0.95f);

                        // Tests only the x scale read before this frame's step: with a target of
                        // 2, a reading of 1.991 gives 0.009 and the pose is snapped exactly to the
                        // target; with a zero target the test passes on the first frame.
                        if (TargetScale.x - currentScale.x < 0.01f)
                        {
                            parentFsm.bDoneZooming = true;

                            // The snap removes the small gap that the easing would otherwise never
                            // close.
                            ActiveGunObject.transform.localPosition = TargetPos;
                            ActiveGunObject.transform.localEulerAngles = TargetRot;
                            ActiveGunObject.transform.localScale = TargetScale;
                        }
                    }

                    else
                    {
                        // Eases back to zero position, zero rotation and unit scale at 1.5 times
                        // the forward rate; the container rotation is not eased here.
                        currentPos = ActiveGunObject.transform.localPosition;
                        ActiveGunObject.transform.localPosition += (Vector3.zero - currentPos) * (zoomAttn * 1.5f);

                        currentRot = ActiveGunObject.transform.localRotation.eulerAngles;
                        ActiveGunObject.transform.localEulerAngles += (Vector3.zero - currentRot) * (zoomAttn * 1.5f);

                        currentScale = ActiveGunObject.transform.localScale;
                        ActiveGunObject.transform.localScale += (Vector3.one - currentScale) * (zoomAttn * 1.5f);

                        // Uses the scale read before this frame's step, so from 2 it finishes once
                        // a reading falls below 1.01; the leftover offset is cleared by ExitState
                        // after the swap.
                        if(currentScale.x - 1 < 0.01f)
                        {
                            parentFsm.bDoneZooming = true;

                            // Save and blocker release happen once, just before returning to
                            // IdleState.
                            Bbh.Server.SaveGame();

                            Bbh.ScreenBlockerFsm.EnableBlocker(false, false, string.Empty);
                            SwapState(new IdleState());
                        }

                        // Fade-out, spin and the restore of the real gun start together on the
                        // first backward frame, while the gun is still shrinking.
                        if (!bStartedFadeOut)
                        {
                            bStartedFadeOut = true;

                            AnimationManager.PlayAnimation(parentFsm._ViewUpgradeBg, BbhGuiAnimBank.Animations.Fade_Out);

                            PrimaryContainer.GetComponent<Spin>().enabled = true;
                            SecondaryContainer.GetComponent<Spin>().enabled = true;

                            if (gHelper != null)
                            {
                                gHelper.SetupGun(currentGun);
                            }
                        }
                    }
                }
            }

            void Leave()
            {
                parentFsm.bZoomingForward = false;
                parentFsm.bDoneZooming = false;
            }

            /// <summary>
            /// Resets both gun roots to identity on every exit, whichever one was animated, so the
            /// next zoom starts from the rest pose.
            /// </summary>
            protected override void ExitState()
            {
                parentFsm._PrimaryStuff.transform.localPosition = Vector3.zero;
                parentFsm._PrimaryStuff.transform.localEulerAngles = Vector3.zero;
                parentFsm._PrimaryStuff.transform.localScale = Vector3.one;


                parentFsm._SecondaryStuff.transform.localPosition = Vector3.zero;
                parentFsm._SecondaryStuff.transform.localEulerAngles = Vector3.zero;
                parentFsm._SecondaryStuff.transform.localScale = Vector3.one;
            }
        }
    }
}
