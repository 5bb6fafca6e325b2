using System.Collections.Generic;
using System.Linq;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace MelbeTiaGames.Tests.Start
{
    public class StartToTitleTests : StartTest
    {
        [Fact]
        public void LogosPlayWhileSingletonsLoadThenTitleShowsItsScreen()
        {
            SceneManager.LoadScene("Logos");
            EngineLoop.RunFrames(2);
            LogosDialogSimple logos = Object.FindObjectOfType<LogosDialogSimple>();
            Image[] logoImages = logos.GetComponentsInChildren<Image>(true).Where(image => image.name.EndsWith("Logo")).ToArray();
            Assert.True(IsLoaded("Singletons"));
            Assert.True(IsLoaded("Logos"));
            Assert.False(logos.IsDoneShowingLogos);

            HashSet<Image> shown = new HashSet<Image>();
            RunUntil(
                () =>
                {
                    shown.UnionWith(logoImages.Where(image => image.gameObject.activeSelf));
                    return IsLoaded("Title");
                });

            // Two logos of one second, each with half a second of fade in and out and a wait.
            Assert.Equal(logoImages, shown);
            Assert.InRange(Time.time, 4.0f, 4.2f);
            Assert.False(IsLoaded("Logos"));
            Assert.True(LevelManager.IsSingletonSceneLoaded);
            RunUntil(() => Object.FindObjectOfType<TitleScreenDialog>() != null);
            Assert.Equal("Running", LevelState);
            Assert.IsType<TitleLevelManager>(LevelManager.Instance);
            Assert.Single(Object.FindObjectsOfType<ApplicationManager>());
            Assert.Empty(EngineLoop.Exceptions);
        }
    }
}
