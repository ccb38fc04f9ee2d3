/*
 * Tests play sounds from a bank loaded out of an asset bundle, and animations on scene objects.
 * They step the engine frame by frame with StandInEngine and wait on manager messages through a
 * MessageListenerFsm. The audio tests share LoadSoundBank, which expects the bundles to be
 * startable and the audio manager to be loaded by the calling test. Each test sets up its own
 * environment and tears it down in finally, so no manager or scene state reaches the next test.
 * Timing checks allow a margin because time advances only in whole frames.
 */
using BelviMex;
using BelviMex.AnimationManager;
using BelviMex.AssetManager;
using BelviMex.AudioManager;
using UnityEngine;
using Xunit;
using static BelviMex.LgFsmMessages;

namespace Tests
{
    /// <summary>
    /// A sound bank as the game's bank prefabs hold one: named settings of the bundle's clips.
    /// </summary>
    public class TestSoundBank : LgSfxBank
    {
        public SfxSettings Shot = new SfxSettings();
        /// <summary>
        /// Music loops, so its channel keeps playing until it is stopped, unlike Shot, which ends
        /// with its clip.
        /// </summary>
        public SfxSettings Music = new SfxSettings { Loop = true };
    }

    /// <summary>
    /// xUnit does not run tests of one collection in parallel; these tests need that because they
    /// share the static core and the StandInEngine state.
    /// </summary>
    [Collection("Engine")]
    public class AudioAnimationTests
    {
        /// <summary>
        /// The bundle "Sounds" loaded, its prefab "Sounds" holding a TestSoundBank over the
        /// bundle's clips, and the sound bank loaded from it by the audio manager.
        /// </summary>
        private static TestSoundBank LoadSoundBank(MessageListenerFsm listener)
        {
            ILgAssetManager assets = LgCoreLoader.GetCore().GetManager<ILgAssetManager>();
            AssetBundleTests.RegisterBundles(assets);
            assets.LoadAssetBundle("Sounds");
            // The bundle must be loaded and AssetsRefreshed seen before the prefab and clips can
            // be read out of it.
            listener.WaitFor<AssetManagerMessages.AssetsRefreshed>();
            GameObject prefab = (GameObject)assets.LoadObjectFromAssetBundle("Sounds", "Sounds", typeof(GameObject));
            // The bank component is added to the prefab and its clips are set before the audio
            // manager is asked to load from the bundle.
            TestSoundBank bank = prefab.AddComponent<TestSoundBank>();
            bank.Shot.thisClip = (AudioClip)assets.LoadObjectFromAssetBundle("Sounds", "Shot.wav", typeof(AudioClip));
            bank.Music.thisClip = (AudioClip)assets.LoadObjectFromAssetBundle("Sounds", "Music.ogg", typeof(AudioClip));
            // These lengths decide when channels end: 0.3 s for the shot and 2 s for the looping
            // music.
            StandInEngine.SetClipLength(bank.Shot.thisClip, 0.3f);
            StandInEngine.SetClipLength(bank.Music.thisClip, 2f);

            ILgAudioManager audio = LgCoreLoader.GetCore().GetManager<ILgAudioManager>();
            // Checked false first, so the true afterwards shows that this load supplied the assets
            // and not an earlier one.
            Assert.False(audio.HasLoadedAssets());
            audio.LoadSoundBankFromBundle("Sounds");
            Assert.Equal("Sounds", listener.WaitFor<AudioManagerMessenger.FinishedLoadingBundle>().bundleName);
            Assert.True(audio.HasLoadedAssets());
            // Returns the component found by name through the asset manager; this is the bank the
            // tests play and tune.
            return assets.FindGameObject("Sounds").GetComponent<TestSoundBank>();
        }

        [Fact]
        public void SoundBankFromABundlePlaysChannelsThatEndOrAreStopped()
        {
            AssetBundleTests.StartWithStreamingAssets();
            try
            {
                ILgAudioManager.Load();
                ILgAudioManager audio = LgCoreLoader.GetCore().GetManager<ILgAudioManager>();
                MessageListenerFsm listener = new MessageListenerFsm();
                TestSoundBank bank = LoadSoundBank(listener);
                Assert.Equal("Shot", bank.Shot.thisClip.name);

                // Each Play returns a channel id, and the two sounds must get different channels.
                int shot = audio.Play(bank.Shot);
                int music = audio.Play(bank.Music);
                Assert.NotEqual(shot, music);
                // One frame lets the channels start before their sources are checked.
                StandInEngine.Frame();
                // The music was played second, so it is on Channel1 under the LgAudioManager
                // object.
                AudioSource musicSource = GameObject.Find("LgAudioManager/Channel1").GetComponent<AudioSource>();
                Assert.True(musicSource.isPlaying);
                Assert.Same(bank.Music.thisClip, musicSource.clip);
                Assert.True(audio.AudioChannelIsPlaying(shot));

                // The shot ends with its clip (cut at 90%); the music plays until stopped.
                StandInEngine.RunFrames(15);
                // The shot's channel is free again while the looping music still plays.
                Assert.False(audio.AudioChannelIsPlaying(shot));
                Assert.True(audio.AudioChannelIsPlaying(music));
                audio.Stop(music);
                // Stop does not end the channel at once, so up to 30 frames run until it reports
                // stopped; the source is then idle and its clip cleared.
                Assert.True(TestCore.RunUntil(() => !audio.AudioChannelIsPlaying(music), 30));
                Assert.False(musicSource.isPlaying);
                Assert.Null(musicSource.clip);
            }
            finally
            {
                AssetBundleTests.StopAndRemoveFiles();
            }
        }

        [Fact]
        public void PlayedAnimationReportsItsCompletion()
        {
            TestCore.Start();
            try
            {
                ILgAnimationManager.Load();
                ILgAnimationManager animations = LgCoreLoader.GetCore().GetManager<ILgAnimationManager>();
                MessageListenerFsm listener = new MessageListenerFsm();
                StandInEngine.Frame();
                // The clip exists only in memory; SetClipLength gives it the 0.5 s length that the
                // timing check relies on.
                AnimationClip walk = new AnimationClip();
                walk.name = "Walk";
                StandInEngine.SetClipLength(walk, 0.5f);
                // The deer has no Animation component yet; PlayAnimation adds one, as the
                // GetComponent check below shows.
                GameObject deer = new GameObject("Deer");
                // Time.time is taken before playing, so the time to completion can be measured.
                float start = Time.time;

                AnimationClip played = animations.PlayAnimation(deer, new LgAnimationBank.AnimationSettings { clip = walk });
                Assert.Same(walk, played);
                Assert.True(deer.GetComponent<Animation>().IsPlaying("Walk"));
                // The completion is to be sent to the listener, addressed by its instance id, for
                // this object and clip name.
                animations.WaitOnAnimationComplete(listener.InstanceId, deer, "Walk");

                AnimationManagerMessages.AnimationComplete done = listener.WaitFor<AnimationManagerMessages.AnimationComplete>(60);
                Assert.Equal("Walk", done.ClipName);
                Assert.Equal("Deer", done.GameObjectName);
                // A 0.5 s clip at the default speed completes no sooner than 0.5 s; 0.1 s more is
                // allowed for frame steps.
                Assert.InRange(Time.time - start, 0.5f, 0.6f);
                Assert.False(deer.GetComponent<Animation>().isPlaying);
            }
            finally
            {
                TestCore.Stop();
            }
        }

        [Fact]
        public void SoundBankRequestedBeforeItsBundleIsLoadedWaitsForIt()
        {
            AssetBundleTests.StartWithStreamingAssets();
            try
            {
                ILgAudioManager.Load();
                ILgAudioManager audio = LgCoreLoader.GetCore().GetManager<ILgAudioManager>();
                ILgAssetManager assets = LgCoreLoader.GetCore().GetManager<ILgAssetManager>();
                MessageListenerFsm listener = new MessageListenerFsm();
                AssetBundleTests.RegisterBundles(assets);

                // Asked before the Sounds bundle is loaded, the request must wait rather than fail
                // or report.
                audio.LoadSoundBankFromBundle("Sounds");
                // After ten frames with no bundle there is no FinishedLoadingBundle message and no
                // assets.
                StandInEngine.RunFrames(10);
                Assert.Null(listener.Last<AudioManagerMessenger.FinishedLoadingBundle>());
                Assert.False(audio.HasLoadedAssets());

                // Loading the bundle now lets the waiting request finish without being asked
                // again.
                assets.LoadAssetBundle("Sounds");
                Assert.Equal("Sounds", listener.WaitFor<AudioManagerMessenger.FinishedLoadingBundle>().bundleName);
                Assert.True(audio.HasLoadedAssets());
                Assert.NotNull(GameObject.Find("Sounds"));
                // Five more frames check that the finished message is sent once and not repeated
                // each frame.
                StandInEngine.RunFrames(5);
                Assert.Single(listener.All<AudioManagerMessenger.FinishedLoadingBundle>());
            }
            finally
            {
                AssetBundleTests.StopAndRemoveFiles();
            }
        }

        [Fact]
        public void ChannelsAreLimitedAndAReusedChannelPlaysAtItsNewSoundsVolume()
        {
            AssetBundleTests.StartWithStreamingAssets();
            try
            {
                ILgAudioManager.Load();
                ILgAudioManager audio = LgCoreLoader.GetCore().GetManager<ILgAudioManager>();
                TestSoundBank bank = LoadSoundBank(new MessageListenerFsm());
                // VolumeRandom 0 makes the played volume exactly Volume, so the ranges below can
                // be tight.
                bank.Music.Volume = 0.5f;
                bank.Music.VolumeRandom = 0f;
                bank.Shot.Volume = 0.4f;
                bank.Shot.VolumeRandom = 0f;

                // Twenty channels; one more sound is refused.
                int[] ids = new int[20];
                // Twenty looping music sounds fill every channel, and none ends on its own.
                for (int i = 0; i < ids.Length; i++)
                {
                    ids[i] = audio.Play(bank.Music);
                }
                // A set of the ids has 20 members only if every channel id is distinct.
                Assert.Equal(20, new System.Collections.Generic.HashSet<int>(ids).Count);
                // -1 is the refusal when no channel is free.
                Assert.Equal(-1, audio.Play(bank.Shot));

                // The first channel's music is turned up, then stopped; its channel is the free one.
                AudioSource first = GameObject.Find("LgAudioManager/Channel0").GetComponent<AudioSource>();
                // The volume is checked only after 20 frames, within 0.01 of 0.9, so it may reach
                // the new value over several frames.
                audio.SetVolume(ids[0], 0.9f);
                StandInEngine.RunFrames(20);
                Assert.InRange(first.volume, 0.89f, 0.91f);
                audio.Stop(ids[0]);
                // Stop takes frames to free the channel, and the extra frame after it lets the
                // channel be reused.
                Assert.True(TestCore.RunUntil(() => !audio.AudioChannelIsPlaying(ids[0]), 30));
                StandInEngine.Frame();

                // The only free channel is the stopped one, so the shot gets its id back.
                Assert.Equal(ids[0], audio.Play(bank.Shot));
                StandInEngine.Frame();
                Assert.Same(bank.Shot.thisClip, first.clip);
                // The volume is 0.4, not 0.9: the reused source takes the new sound's volume, not
                // the one set on its old sound.
                Assert.InRange(first.volume, 0.39f, 0.41f);
            }
            finally
            {
                AssetBundleTests.StopAndRemoveFiles();
            }
        }

        [Fact]
        public void AnimationsQueueReverseAndCanRemoveTheirObject()
        {
            TestCore.Start();
            try
            {
                ILgAnimationManager.Load();
                ILgAnimationManager animations = LgCoreLoader.GetCore().GetManager<ILgAnimationManager>();
                AnimationClip walk = new AnimationClip();
                walk.name = "Walk";
                StandInEngine.SetClipLength(walk, 0.5f);
                AnimationClip fall = new AnimationClip();
                fall.name = "Fall";
                StandInEngine.SetClipLength(fall, 0.5f);
                LgAnimationBank.AnimationSettings walkSettings = new LgAnimationBank.AnimationSettings { clip = walk };

                // An inactive object plays nothing.
                GameObject hidden = new GameObject("Hidden");
                // An inactive object gets no clip, so PlayAnimation returns null.
                hidden.SetActive(false);
                Assert.Null(animations.PlayAnimation(hidden, walkSettings));

                // A queued clip starts when the playing one ends.
                GameObject deer = new GameObject("Deer");
                // The component is added before playing, so PlayAnimation uses this one.
                Animation anim = deer.AddComponent<Animation>();
                animations.PlayAnimation(deer, walkSettings);
                // With the extra arguments false and true, Fall waits for Walk instead of
                // replacing it.
                animations.PlayAnimation(deer, new LgAnimationBank.AnimationSettings { clip = fall }, false, true);
                Assert.True(anim.IsPlaying("Walk"));
                Assert.False(anim.IsPlaying("Fall"));
                // Walk lasts 0.5 s; Fall must start within 30 frames, once Walk has ended.
                Assert.True(TestCore.RunUntil(() => anim.IsPlaying("Fall"), 30));
                Assert.False(anim.IsPlaying("Walk"));
                animations.StopAllAnimations(deer);
                Assert.False(anim.isPlaying);

                // Reversed, a clip runs from its end backwards at its play speed.
                animations.PlayAnimation(deer, new LgAnimationBank.AnimationSettings { clip = walk, playInReverse = true, playSpeed = 2f });
                // Reverse with playSpeed 2 gives a speed of -2 and a start time of 0.5, the clip's
                // end.
                Assert.Equal(-2f, anim["Walk"].speed);
                Assert.Equal(0.5f, anim["Walk"].time);

                // destroyParent removes the object once the clip has played through at its speed.
                GameObject shot = new GameObject("Shot");
                float start = Time.time;
                animations.PlayAnimation(shot, new LgAnimationBank.AnimationSettings { clip = walk, playSpeed = 2f }, destroyParent: true);
                // A destroyed object compares equal to null under Unity's equality, which is what
                // RunUntil waits for.
                Assert.True(TestCore.RunUntil(() => shot == null, 30));
                // 0.5 s at speed 2 takes 0.25 s; the upper bound allows for frame steps.
                Assert.InRange(Time.time - start, 0.25f, 0.34f);
            }
            finally
            {
                TestCore.Stop();
            }
        }
    }
}
