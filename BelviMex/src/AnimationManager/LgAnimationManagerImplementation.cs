/*
 * Plays, reverses, crossfades, re-speeds and stops clips from animation-bank settings on Unity's
 * legacy Animation component, adding the component and the clip to an object when they are
 * missing. WaitOnAnimationComplete takes a record from the pool that stores the object, its
 * component, the clip name, the clip's current time and a receiver id. The constructor enters
 * InitState, which moves straight to UpdatingState. On each FrameUpdate that state compares every
 * active record's clip time with the time seen before. When the time has gone backwards, it
 * returns the record to the pool and sends an AnimationComplete message to the stored receiver.
 */
using UnityEngine;

using BelviMex;
using BelviMex.CoreClasses;
using static BelviMex.LgFsmMessages;

namespace BelviMex.AnimationManager
{
    class LgAnimationManagerImplementation : ILgAnimationManager
    {
        /// <summary>
        /// Shared by WaitOnAnimationComplete, which takes records, and UpdatingState, which returns
        /// them once their clip wraps.
        /// </summary>
        private LgObjectPool<TrackingAnimData> _AnimTrackingPool;

        /// <summary>
        /// One watched clip; lastTimeChecked is the clip time at the previous check, and a drop
        /// below it counts as completion.
        /// </summary>
        class TrackingAnimData
        {
            public GameObject go;
            public Animation anim;
            public float lastTimeChecked;
            public string clipName;
            /// <summary>
            /// Id of the FSM that gets the AnimationComplete message for this clip.
            /// </summary>
            public int recieverId;
        }

        public LgAnimationManagerImplementation()
        {
            _AnimTrackingPool = new LgObjectPool<TrackingAnimData>(10, 200);

            // Set the initial state
            SwapState(new InitState());
        }

        /// <summary>
        /// Tears down the base state machine first, then releases the tracking pool and drops the
        /// reference.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            _AnimTrackingPool.Destroy();
            _AnimTrackingPool = null;
        }


        /// <summary>
        /// Works only on a non-null, active object, otherwise it logs and returns null. It makes
        /// sure the object has an Animation component holding the clip under its own name. It then
        /// plays the clip at once or queues it after the others complete, and applies speed,
        /// direction and optional self-destruction. It returns the clip as stored on the component.
        /// </summary>
        public override AnimationClip PlayAnimation(GameObject goObject, LgAnimationBank.AnimationSettings settings,
                                                        bool bStopCurrent = false, bool bPlayedQueued = false,
                                                        bool playBackwards = false, bool destroyParent = false)
        {
            AnimationClip retClip = null;
	
            if (goObject != null && goObject.activeSelf)
            {
                Animation thisAnimation = goObject.GetComponent<Animation>();
                if (null == thisAnimation)
                {
                    thisAnimation = goObject.AddComponent<Animation>();
                }

            
                // This branch only logs a warning; the request is still carried out below whatever
                // is found here.
                if (thisAnimation.clip != null && thisAnimation.isPlaying)
                {
                    if (thisAnimation.clip.wrapMode == WrapMode.Loop ||
                        thisAnimation.clip.wrapMode == WrapMode.PingPong)
                    {
                        if (bStopCurrent == false && settings.GetType() != null && thisAnimation != null && 
                            thisAnimation.clip != null && goObject != null)
                        {
                            LgBaseClass.LogWarning("Requested animation: " + settings.GetType().ToString() +
                                                            " will never play, since looped anim is playing: " +
                                                            thisAnimation.clip.name + " on object: " +
                                                            goObject.name);
                        }
                    }
                }

                retClip = thisAnimation.GetClip(settings.clip.name);

                // The component has no state by this name yet, so the bank clip is added and
                // fetched back from the component.
                if (null == retClip)
                {
                    // Null clip asserts.
                    LgBaseClass.DebugAssert(settings.clip != null, "Clip is null");

                    string clipName = settings.clip.name;

                    // Add the clip to the animation, stored by name.
                    thisAnimation.AddClip(settings.clip, clipName);
                    
                    retClip = thisAnimation.GetClip(clipName);
                }

                // For a queued play this is replaced by the state PlayQueued returns, so speed and
                // direction land on the queued copy rather than the existing state.
                AnimationState playState = thisAnimation[retClip.name];

                if (bPlayedQueued == true)
                {
                    playState = thisAnimation.PlayQueued(retClip.name, QueueMode.CompleteOthers);
                }
                else
                {
                    // Rewind sets the clip times back to zero, so a clip that is triggered again
                    // starts from its beginning.
                    thisAnimation.Rewind();
                    thisAnimation.Play(retClip.name);
                }
            
            
                // This is set after Play or PlayQueued has been called, so it applies to the state
                // that will actually play.
                playState.speed = settings.playSpeed;

                // playBackwards turns the clip's own direction around.
                if (settings.playInReverse != playBackwards)
                {
                    // Example: playSpeed 1.5, playInReverse false, playBackwards true gives speed
                    // -1.5, and time starts at the clip's end so it runs back to zero; if both
                    // flags are true the two cancel and nothing flips.
                    playState.speed *= -1;
                    playState.time = playState.length;
                }

                // destroyParent removes the animated object once the clip has played through, at
                // its play speed (timed from now, also for a queued clip).
                if (destroyParent)
                {
                    float speed = Mathf.Abs(playState.speed);
                    // Example: a 2 s clip at speed -0.5 gives abs 0.5 and destruction after 4 s; a
                    // speed of 0 destroys with no delay.
                    float duration = (speed > 0.0f) ? retClip.length / speed : 0.0f;
                    UnityEngine.Object.Destroy(goObject, duration);
                }
            }
            else
            {
                LgBaseClass.LogWarning("Null object provided");
            }


            return retClip;
        }

        /// <summary>
        /// Changes the speed of a clip only if it is already on the component; an inactive object,
        /// a missing component or a missing clip leaves everything unchanged.
        /// </summary>
        public override void SetAnimPlaySpeed(GameObject goObject, LgAnimationBank.AnimationSettings settings, float speed)
        {
            AnimationClip retClip = null;

            if (goObject != null && goObject.activeSelf)
            {
                Animation animation = goObject.GetComponent<Animation>();
                if (null != animation)
                {
                    retClip = animation.GetClip(settings.clip.name);

                    if (null != retClip)
                    {
                        animation[retClip.name].speed = speed;
                    }
                }
            }
        }

        /// <summary>
        /// Negates the speed of every enabled state and returns the last one reversed. A state at
        /// speed 1 goes to -1 and runs back toward its start. If no state is enabled, it plays
        /// newAnimSettings through PlayAnimation with all flags at their defaults.
        /// </summary>
        public override AnimationClip ReverseIfPlayingOrPlayNewAnim(GameObject goObject,
                                                                    LgAnimationBank.AnimationSettings newAnimSettings) 
        {
            AnimationClip retClip = null;

            //Check animation component for currently playing anim
            if (goObject != null && goObject.activeSelf)
            {
                Animation anim = goObject.GetComponent<Animation>();
                if (null == anim)
                {
                    anim = goObject.AddComponent<Animation>();
                }

                foreach (AnimationState state in anim)
                {
                    if (state.enabled == true)
                    {
                        // Uses Unity's object-to-bool conversion; a second enabled state only logs
                        // this warning, and every enabled state is still reversed.
                        if (retClip)
                        {
                            LgBaseClass.LogWarning("Reversed the speed of multiple clips " +
                                "(At least: " + retClip.name + " and " + state.name +
                                " Odd results may occour.");
                        }
                        state.speed = -state.speed;
                        retClip = anim.GetClip(state.name);
                    }
                }

                // True when no state was reversed, so nothing was running.
                if (retClip == false)
                {        
                    retClip = PlayAnimation(goObject, newAnimSettings);
                }
            }
            
            return retClip;
        }
    
        /// <summary>
        /// Moves the clip to a random point in its length and samples it, so several objects
        /// playing the same clip fall out of step. It returns true only when a clip was given.
        /// </summary>
        public override bool AddRandomOffset(GameObject goObject, AnimationClip thisClip)
        {
            bool bRetVal = false;

            LgBaseClass.DebugAssert(goObject != null, "Game object null");

            Animation anim = goObject.GetComponent<Animation>();

            LgBaseClass.DebugAssert(anim != null, "No animation component on object: " + goObject.name);
            LgBaseClass.DebugAssert(thisClip != null, "Null clip passed to AddRandomOffset for object: " +
                                                                                goObject.name);

            if (thisClip != null)
            {
                // Pick another time (Within the clip length) to start the animation.
                float randomStart = anim[thisClip.name].length * LgRandom.RandomFloat(0, 0.999f);
                anim[thisClip.name].time = randomStart;

                // Sample applies the pose at the new time immediately instead of waiting for the
                // next animation update.
                anim.Sample();

                bRetVal = true;
            }
                

            return bRetVal;
        }
    
        /// <summary>
        /// Stops every state on the component; a null object or a missing component is reported by
        /// assert and otherwise skipped.
        /// </summary>
        public override void StopAllAnimations(GameObject goObject)
        {
            LgBaseClass.DebugAssert(goObject != null, "Game object null");
            if (goObject != null)
            {
                Animation anim = goObject.GetComponent<Animation>();

                LgBaseClass.DebugAssert(anim != null, "No animation component on object: " + goObject.name);
            
                if (null != anim)
                {
                    anim.Stop();
                }
            }
        }

        /// <summary>
        /// Crossfades by clip name over fadeLength seconds, so the clip must already be on the
        /// component, for example through PlayAnimation. It returns settings.clip whether or not
        /// anything was faded.
        /// </summary>
        public override AnimationClip PlayCrossfadeAnimation(GameObject goObject,
                                                        LgAnimationBank.AnimationSettings settings, float fadeLength)
        {
            LgBaseClass.DebugAssert(goObject != null, "Null game object provided to ANimation Manager");
            LgBaseClass.DebugAssert(settings != null, "Null animation settings provided to ANimation Manager");

            Animation anim = goObject.GetComponent<Animation>();
        
            if (anim != null)
            {
                anim.CrossFade(settings.clip.name, fadeLength);
            }
            else
            {
                LgBaseClass.LogWarning("No animation on object: " + goObject.name);
            }
            
            return settings.clip;
        }

        /// <summary>
        /// Registers a single completion message for clipName on goObject, sent to receiverId. The
        /// clip must already be a state on the component, since its current time is read here as
        /// the starting baseline. Each call yields at most one message, because the record goes
        /// back to the pool once it fires.
        /// </summary>
        public override void WaitOnAnimationComplete(int receiverId, GameObject goObject, string clipName)
        {
            LgBaseClass.DebugAssert(goObject != null, "Trying to track animation on null game object");

            TrackingAnimData trackingAnimData = _AnimTrackingPool.UseElement();
            
            trackingAnimData.go = goObject;
            trackingAnimData.anim = goObject.GetComponent<Animation>();
            LgBaseClass.DebugAssert(trackingAnimData.anim != null, "Trying to track animation complete on object without animation: " 
                                                                                                    + goObject.name);

            trackingAnimData.lastTimeChecked = trackingAnimData.anim[clipName].time;
            trackingAnimData.clipName = clipName;

            trackingAnimData.recieverId = receiverId;
        }

        /// <summary>
        /// Starting state; it exists only to hand over to UpdatingState on entry.
        /// </summary>
        class InitState : LgFsmState<LgAnimationManagerImplementation>
        {
            public InitState() : base() {}

            protected override void EnterState()
            {
                SwapState(new UpdatingState());
            }

            protected override void ExitState()
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Runs the per-frame completion check over all records that WaitOnAnimationComplete has
        /// taken from the pool.
        /// </summary>
        class UpdatingState : LgFsmState<LgAnimationManagerImplementation>
        {
            public UpdatingState() : base() {}

            protected override void FrameUpdate()
            {
                base.FrameUpdate();

                var activeElements = parentFsm._AnimTrackingPool.GetActiveElements();

                foreach(TrackingAnimData thisTrackingData in activeElements)
                {
                    // Example: last check 0.9 s, now 0.1 s after a loop wrap, so 0.1 < 0.9 and the
                    // clip is reported complete.
                    float currentTime = thisTrackingData.anim[thisTrackingData.clipName].time;
                    
                    // If the anim has looped, or gotten to the start, it has completed at least one cycle.
                    if(currentTime < thisTrackingData.lastTimeChecked)
                    {
                        // Currently SendOneShots, and doesn't wait for the animation again, only tracking started, e.g. play anim.
                    
                        parentFsm._AnimTrackingPool.ReturnElement(thisTrackingData);

                        // Create the trigger message.
                        LgFsmMessage msg = LgFsmMessages.AnimationManagerMessages.AnimationComplete.Create(
                                                thisTrackingData.clipName, thisTrackingData.go.name);

                        // Send the message to the receiver Id.
                        SendMessage(msg, thisTrackingData.recieverId, true);
                    }

                    // The baseline moves every frame, so completion means a drop between two
                    // consecutive checks, not a drop below the time first recorded.
                    thisTrackingData.lastTimeChecked = currentTime;
                }
            }
        }
    }
}
