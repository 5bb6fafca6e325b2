/*
 * Follows the boot path from Logos to Title. The logos play while the Singletons scene loads
 * beside them, then Title replaces Logos and its level manager runs. Along the way, every script
 * in the singletons' scene is scanned by a reflection walk. The walk reports fields marked NotNull
 * that are left unset, and follows nested serializable data two levels down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelbeTiaGames.NotNull;
using MelbeTiaGames.Sparklite.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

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
            // The logos are picked by the end of their names, inactive ones included, before any
            // of them is shown.
            Image[] logoImages = logos.GetComponentsInChildren<Image>(true).Where(image => image.name.EndsWith("Logo")).ToArray();
            Assert.True(IsLoaded("Singletons"));
            // Any failure lists the paths of the unset fields, shaped like Script.field.inner,
            // across all objects in the singletons' scene.
            Assert.Empty(ApplicationManager.Instance.gameObject.scene.GetRootGameObjects().SelectMany(root => root.GetComponentsInChildren<MonoBehaviour>(true)).SelectMany(script => Unset(script, script.name)));
            Assert.True(IsLoaded("Logos"));
            Assert.False(logos.IsDoneShowingLogos);

            HashSet<Image> shown = new HashSet<Image>();
            RunUntil(
                () =>
                {
                    // Every logo that is active in any frame is collected, because each one shows
                    // only for part of the sequence.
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
            // Exactly one ApplicationManager shows that loading Title did not duplicate the
            // singletons.
            Assert.Single(Object.FindObjectsOfType<ApplicationManager>());
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The fields marked NotNull, found by the game's own check, that <paramref name="owner"/> and the plain
        /// data it holds leave unset.
        /// </summary>
        private static IEnumerable<string> Unset(object owner, string path, int depth = 0)
        {
            // DeclaredOnly, together with the loop over base types, visits each class's own fields
            // once, so an inherited field is reported only once.
            const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // depth counts levels of nested data, not base classes: a call at depth 3 yields
            // nothing, so data two levels below the script is the deepest that is scanned.
            for (Type type = owner.GetType(); type != null && depth < 3; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Fields))
                {
                    object value = field.GetValue(owner);
                    bool isNotNull = ReflectionUtility.GetFieldsWithAttributeFromType<NotNullAttribute>(type, Fields).Contains(field);
                    // A destroyed Unity object compares equal to null through Unity's overloaded
                    // operator, so the cast catches references that a plain null test misses.
                    if (isNotNull && (value == null || (value is Object asset && asset == null)))
                    {
                        yield return path + "." + field.Name;
                    }
                    else if (value != null && field.FieldType.IsClass && field.FieldType.IsDefined(typeof(SerializableAttribute), false) && !(value is Object))
                    {
                        foreach (string unset in Unset(value, path + "." + field.Name, depth + 1))
                        {
                            yield return unset;
                        }
                    }
                }
            }
        }
    }
}
