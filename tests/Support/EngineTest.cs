using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeTiaGames.Tests
{
    /// <summary>
    /// Base of the tests that run the game on the engine stand-in: each test starts from an empty engine
    /// (no objects, scenes, time or input), a fixed random seed and a fresh data folder.
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        private readonly string dataPath;

        protected EngineTest()
        {
            this.dataPath = Path.Combine(Path.GetTempPath(), "MelbeTiaGames.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.dataPath);
            Application.persistentDataPath = this.dataPath;
            EngineLoop.Reset();
            Rewired.ReInput.Reset();
            UnityEngine.Random.InitState(1234);
        }

        /// <summary>
        /// Runs frames until <paramref name="condition"/> holds; fails after <paramref name="maxFrames"/>.
        /// </summary>
        protected static void RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return;
                }

                EngineLoop.RunFrame();
            }

            Assert.True(condition(), "condition not reached after " + maxFrames + " frames");
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try
            {
                Directory.Delete(this.dataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
