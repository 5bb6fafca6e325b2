using System.Linq;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelbeTiaGames.Tests.Tools
{
    /// <summary>
    /// Base of the tools tests: no player and no "Singletons" scene before and after each test (as the
    /// combat tests), and the host's "Singletons" scene for the tests that need no level.
    /// </summary>
    public abstract class ToolsTest : ArenaTest
    {
        /// <summary>
        /// Loads the "Singletons" scene as the host builds it.
        /// </summary>
        protected static void Singletons()
        {
            Objects.RegisterScene("Singletons", StartScenes.BuildSingletons);
            SceneManager.LoadScene("Singletons");
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Presses <paramref name="key"/> for one frame, then releases it.
        /// </summary>
        protected static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.RunFrame();
            Input.SetKey(key, false);
            EngineLoop.RunFrame();
        }

        /// <summary>
        /// Runs frames for <paramref name="seconds"/> of game time.
        /// </summary>
        protected static void RunSeconds(float seconds)
        {
            EngineLoop.RunFrames(Mathf.CeilToInt(seconds / EngineLoop.FrameDeltaTime));
        }

        /// <summary>
        /// A silent clip of <paramref name="seconds"/>.
        /// </summary>
        protected static AudioClip Clip(string name, float seconds)
        {
            return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        }

        /// <summary>
        /// A sound effect of one clip set playing <paramref name="clips"/> as <paramref name="mode"/> says, each at
        /// half volume, the set at 0.8.
        /// </summary>
        protected static SoundEffect Effect(string name, AudioClipSet.PlayBackMode mode, params AudioClip[] clips)
        {
            AudioClipSet.AudioClipData[] datas = clips.Select(clip => new AudioClipSet.AudioClipData
            {
                AudioClip = clip,
                VolumeRange = new FloatBounds(0.5f, 0.5f),
                PitchRange = new FloatBounds(0f, 0f),
            }).ToArray();
            AudioClipSet set = new AudioClipSet().Filled().Set("audioClipDatas", datas).Set("playbackMode", mode).Set("volumeScale", 0.8f);
            return Objects.Asset<SoundEffect>(name).SetItems("audioClipSets", set);
        }
    }
}
