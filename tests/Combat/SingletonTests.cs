using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace MelbeTiaGames.Tests.Combat
{
    /// <summary>
    /// The base classes the combat jobs rest on: RBMonoBehaviour's life cycle and Singleton.
    /// </summary>
    public class SingletonTests : ArenaTest
    {
        /// <summary>
        /// A scene holding two TimeManagers: both initialize on Awake, the first becomes the instance and starts
        /// on the next frame; the second destroys itself (its GameObject stays). The instance left works: a
        /// pause request stops game time.
        /// </summary>
        [Fact]
        public void SecondSingletonDestroysItselfAndTheFirstRuns()
        {
            TimeManager first = null;
            TimeManager second = null;
            SceneManager.RegisterSceneBuilder(
                "Managers",
                () =>
                {
                    first = new GameObject("TimeManager").AddComponent<TimeManager>();
                    second = new GameObject("SecondTimeManager").AddComponent<TimeManager>();
                });
            SceneManager.LoadScene("Managers");
            EngineLoop.RunFrame();
            Assert.Same(first, TimeManager.Instance);
            Assert.True(first.HasStarted);
            Assert.True(second == null);
            Assert.NotNull(GameObject.Find("SecondTimeManager"));

            first.RequestPause();
            EngineLoop.RunFrame();
            Assert.True(TimeManager.Instance.IsPaused);
            Assert.Equal(0f, Time.timeScale);
            first.RequestUnpause();
            EngineLoop.RunFrame();
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
