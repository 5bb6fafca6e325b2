using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

namespace MelbeTiaGames.Tests.Tools
{
    /// <summary>
    /// Job 40: Audio: SoundManager, SoundInstance, MusicManager, MusicTrack.
    /// </summary>
    public class AudioTests : ToolsTest
    {
        /// <summary>
        /// A sound effect played at a point (one of two half-second clips at random) sounds there on an audio
        /// source of its own object at the clip's volume, and once the clip has played the object and its
        /// source are gone.
        /// </summary>
        [Fact]
        public void SoundEffectPlaysItsClipThenCleansUp()
        {
            ToolsTest.Singletons();
            AudioClip[] clips = { ToolsTest.Clip("Thunder1", 0.5f), ToolsTest.Clip("Thunder2", 0.5f) };
            SoundEffect thunder = ToolsTest.Effect("Thunder", AudioClipSet.PlayBackMode.Random, clips);

            SoundInstance sound = SoundManager.Instance.PlaySoundAt(thunder, new TopDown2DVector(new Vector2(10f, 20f), 0f));
            EngineLoop.RunFrame();

            AudioSource source = sound.GetComponentInChildren<AudioSource>();
            Assert.Equal(new Vector3(10f, 20f, 0f), sound.transform.position);
            Assert.True(source.isPlaying);
            Assert.Contains(source.clip, clips);
            Assert.Equal(0.4f, source.volume, 3);

            ToolsTest.RunSeconds(0.6f);
            Assert.True(sound == null);
            Assert.Empty(Object.FindObjectsOfType<AudioSource>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Stopping the music while none plays does nothing; a music track plays each layer's intro (half a second after it is asked for), then its loop from the intro's end; asking for the track
        /// already playing leaves it as it is; stopping fades it to silence over the given time.
        /// </summary>
        [Fact]
        public void MusicPlaysIntroThenLoopAndFadesOut()
        {
            ToolsTest.Singletons();
            MusicTrack track = Objects.Asset<MusicTrack>("TownMusic").Set("volumeScale", 0.8f);
            track.TrackLayers[MusicTrack.LayerID.Base] = new MusicTrack.Layer { IntroClip = ToolsTest.Clip("Intro", 2f), LoopClip = ToolsTest.Clip("Loop", 4f) };

            MusicManager.Instance.StopMusic();
            MusicManager.Instance.PlayMusic(track);
            ToolsTest.RunSeconds(1f);
            MusicManager.Instance.PlayMusic(track);
            ToolsTest.RunSeconds(0.1f);
            AudioSource intro = Object.FindObjectsOfType<AudioSource>().Single(s => s.clip != null && s.clip.name == "Intro");
            AudioSource loop = Object.FindObjectsOfType<AudioSource>().Single(s => s.clip != null && s.clip.name == "Loop");
            Assert.True(MusicManager.Instance.IsPlayingTrack(track));
            Assert.Single(Object.FindObjectsOfType<MusicTrackInstance>());
            Assert.InRange(intro.time, 0.55f, 0.65f);
            Assert.Equal(0f, loop.time);

            ToolsTest.RunSeconds(2f);
            Assert.False(intro.isPlaying);
            Assert.InRange(loop.time, 0.55f, 0.65f);
            Assert.Equal(0.8f, loop.volume, 3);

            MusicManager.Instance.StopMusic(1f);
            ToolsTest.RunSeconds(0.5f);
            Assert.InRange(loop.volume, 0.3f, 0.5f);
            ToolsTest.RunSeconds(0.6f);
            Assert.False(MusicManager.Instance.IsPlayingTrack(track));
            Assert.False(loop.isPlaying);
            Assert.Equal(0f, loop.volume);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// Asking for another track while one plays fades the one before out, as stopping does.
        /// </summary>
        [Fact]
        public void NewMusicTrackFadesOutTheOneBefore()
        {
            ToolsTest.Singletons();
            MusicTrack town = Objects.Asset<MusicTrack>("TownMusic");
            town.TrackLayers[MusicTrack.LayerID.Base] = new MusicTrack.Layer { LoopClip = ToolsTest.Clip("TownLoop", 4f) };
            MusicTrack boss = Objects.Asset<MusicTrack>("BossMusic");
            boss.TrackLayers[MusicTrack.LayerID.Base] = new MusicTrack.Layer { LoopClip = ToolsTest.Clip("BossLoop", 4f) };

            MusicManager.Instance.PlayMusic(town);
            ToolsTest.RunSeconds(1f);
            MusicManager.Instance.PlayMusic(boss);
            ToolsTest.RunSeconds(1.5f);
            Assert.False(Object.FindObjectsOfType<AudioSource>().Single(s => s.clip != null && s.clip.name == "TownLoop").isPlaying);
            Assert.True(Object.FindObjectsOfType<AudioSource>().Single(s => s.clip != null && s.clip.name == "BossLoop").isPlaying);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// At start the sound manager sets the mixer from the primary player's saved volumes in decibels (0.5
        /// gives -20, 0 gives -80, and the effects volume sets the ambience and voice levels too), 0.8 for those
        /// not saved; with no player it leaves the mixer as it is.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SavedVolumesSetTheMixerAtStart(bool hasPlayer)
        {
            if (hasPlayer)
            {
                Player.CreateDefault().User.Profile.SetFloat("audio.music_volume", 0.5f);
                Player.Primary.User.Profile.SetFloat("audio.sfx_volume", 0f);
            }

            ToolsTest.Singletons();

            AudioMixer mixer = SoundManager.Instance.Get<AudioMixer>("audioMixer");
            string[] names = { "master", "music", "fx", "ambience", "vo", "ui" };
            float[] decibels = { -3.2f, -20f, -80f, -80f, -80f, -3.2f };
            for (int i = 0; i < names.Length; i++)
            {
                Assert.Equal(hasPlayer, mixer.GetFloat("user.volume." + names[i], out float value));
                Assert.Equal(hasPlayer ? decibels[i] : 0f, value, 3);
            }

            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A clip set plays as its mode says (two 0.4 s clips): one after the other on two sources, both at
        /// once, or a random one repeated a fixed two more times; the sound lasts that long.
        /// </summary>
        [Theory]
        [InlineData(AudioClipSet.PlayBackMode.Sequential, 0, 2, 0.8f)]
        [InlineData(AudioClipSet.PlayBackMode.All, 0, 2, 0.4f)]
        [InlineData(AudioClipSet.PlayBackMode.Random, 2, 1, 1.2f)]
        public void ClipSetPlaysAsItsModeSays(AudioClipSet.PlayBackMode mode, int repeats, int sources, float seconds)
        {
            ToolsTest.Singletons();
            SoundEffect effect = ToolsTest.Effect("Steps", mode, ToolsTest.Clip("Step1", 0.4f), ToolsTest.Clip("Step2", 0.4f));
            effect.AudioClipSets[0].Set("repeat", repeats > 0).Set("finiteRepeats", true).Set("randomRepeatRange", new IntBounds(repeats, repeats));

            SoundInstance sound = SoundManager.Instance.PlaySound2D(effect);
            EngineLoop.RunFrame();
            Assert.Equal(sources, sound.GetComponentsInChildren<AudioSource>().Length);
            Assert.Equal(mode == AudioClipSet.PlayBackMode.All ? 2 : 1, sound.GetComponentsInChildren<AudioSource>().Count(s => s.time > 0f));

            ToolsTest.RunSeconds(seconds - 0.1f);
            Assert.True(sound != null);
            ToolsTest.RunSeconds(0.2f);
            Assert.True(sound == null);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// While the game is paused, a sound set to play in real time (a menu's) ends on time, and one in game
        /// time waits for the game to run again.
        /// </summary>
        [Fact]
        public void RealTimeSoundsPlayThroughThePause()
        {
            ToolsTest.Singletons();
            SoundEffect menuSound = ToolsTest.Effect("Confirm", AudioClipSet.PlayBackMode.Random, ToolsTest.Clip("Confirm", 0.5f)).Set("playInRealTime", true);
            SoundEffect gameSound = ToolsTest.Effect("Swing", AudioClipSet.PlayBackMode.Random, ToolsTest.Clip("Swing", 0.5f));
            TimeManager.Instance.RequestPause();

            SoundInstance menu = SoundManager.Instance.PlaySound2D(menuSound);
            SoundInstance game = SoundManager.Instance.PlaySound2D(gameSound);
            ToolsTest.RunSeconds(1f);
            Assert.True(menu == null);
            Assert.True(game != null);

            TimeManager.Instance.RequestUnpause();
            ToolsTest.RunSeconds(0.6f);
            Assert.True(game == null);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
