using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using MelbeTiaGames.Sparklite.RoomEditor;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace MelbeTiaGames.Tests.Tools
{
    /// <summary>
    /// Job 41: Camera, lighting, weather, effects, screenshots: CameraManager, LightMap*, WeatherEffect,
    /// FXDemoManager, ScreenshotCapturer.
    /// </summary>
    public class CameraTests : ToolsTest
    {
        /// <summary>
        /// A level whose room is dark: the camera gets one camera room of the room's bounds, follows the
        /// hero, and stays inside the room when the hero leaves it; the lightmap clears to the room's
        /// lightness and the hero's light shines, until the room is lit full.
        /// </summary>
        [Fact]
        public void CameraFollowsHeroInsideItsDarkRoom()
        {
            GameLevelManager level = Arena.Level(Arena.Hero(), furnish: room => room.Set("lightness", 0.25f));
            global::Room room = level.Zone.AllRooms[0];
            Hero hero = level.LastSpawnedHero;
            EngineLoop.RunFrame();

            ProCamera2D camera = ProCamera2D.Instance;
            Rect bounds = room.CameraBounds;
            Com.LuisPedroFonseca.ProCamera2D.Room cameraRoom = Assert.Single(camera.GetComponent<ProCamera2DRooms>().Rooms);
            Assert.Equal(new Rect(bounds.center, bounds.size), cameraRoom.Dimensions);
            Assert.Equal((Vector2)hero.CenterOfMassNode.transform.position, (Vector2)camera.transform.position);
            Assert.Equal(0.25f, CameraManager.Instance.Lightness);
            Assert.Equal(new Color(0.25f, 0.25f, 0.25f, 1f), CameraManager.Instance.Get<Camera>("lightmapCamera").backgroundColor);
            SpriteRenderer light = Object.FindObjectsOfType<LightMapLight>().Single().GetComponent<SpriteRenderer>();
            Assert.True(light.enabled);

            hero.transform.position = new Vector3(bounds.xMin - 200f, bounds.center.y, 0f);
            EngineLoop.RunFrames(2);
            float halfView = camera.ScreenSizeInWorldCoordinates.x * 0.5f;
            Assert.Equal(bounds.xMin + halfView, camera.transform.position.x, 3);

            room.SetLightness(1f);
            EngineLoop.RunFrame();
            Assert.False(light.enabled);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The zone's weather switches the camera's weather effects: a storm shows rain (its wind, density
        /// and fall height) on a copy of the camera's post-processing profile, strikes lightning along its
        /// curve with thunder, rests between strikes, and clearing the weather hides the rain and gives the
        /// camera its own profile back.
        /// </summary>
        [Fact]
        public void StormRainsAndStrikesLightningUntilCleared()
        {
            WeatherEffect storm = null;
            RainParticles rain = null;
            Objects.RegisterScene("Singletons", () =>
            {
                StartScenes.BuildSingletons();
                CameraManager manager = Object.FindObjectOfType<CameraManager>();
                GameObject weather = Objects.Child(manager.gameObject, "Storm");
                weather.SetActive(false);
                GameObject particles = Objects.Child(weather, "Rain");
                rain = particles.AddComponent<RainParticles>()
                    .Set("raindropParticleSystem", Objects.Add<ParticleSystem>(particles, "Drops"))
                    .Set("rainSplatterParticleSystem", Objects.Add<ParticleSystem>(particles, "Splatter"))
                    .Set("minMaxSpeed", new IntBounds(10, 20));
                object mode = default(WeatherEffect.PrecipitationConfig);
                mode.Set("dropletsEnabled", true).Set("splatterEnabled", true).Set("intensity", WeatherEffect.PrecipitationConfig.RainIntensity.Hurricane);
                storm = weather.AddComponent<WeatherEffect>()
                    .Set("postProcessingBehaviour", manager.GetComponentInChildren<PostProcessingBehaviour>())
                    .Set("precipitationParticles", rain)
                    .Set("sourcePostProcessingProfile", Objects.Asset<PostProcessingProfile>("StormProfile"))
                    .Set("precipitationMode", (WeatherEffect.PrecipitationConfig)mode)
                    .Set("lightningCurves", new List<Curve> { Curve.CreateCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)) })
                    .Set("lifetimeRange", new FloatBounds(1f, 1f))
                    .Set("curveTangentRange", new FloatBounds(0.15f, 16f))
                    .Set("delayRange", new FloatBounds(3f, 3f))
                    .Set("thunderSFX", ToolsTest.Effect("Thunder", AudioClipSet.PlayBackMode.Random, ToolsTest.Clip("Thunder", 2f)));
                object entry = Serialized.New(typeof(CameraManager), "weatherComponents", "weatherID", WeatherID.ThunderstormLightningOnly, "weatherEffect", storm);
                manager.SetItems("weatherComponents", entry);
            });
            SceneManager.LoadScene("Singletons");
            EngineLoop.RunFrame();
            PostProcessingBehaviour post = CameraManager.Instance.Camera.GetComponent<PostProcessingBehaviour>();
            PostProcessingProfile cameraProfile = post.profile;
            Func<float> lightning = () => post.profile.colorGrading.settings.curves.master.curve.keys[0].outTangent;

            CameraManager.Instance.EnableWeatherEffect(WeatherID.ThunderstormLightningOnly);
            ToolsTest.RunSeconds(0.5f);
            Assert.Same(storm, CameraManager.Instance.GetCurrentWeatherEffect());
            Assert.NotSame(cameraProfile, post.profile);
            Assert.True(rain.gameObject.activeSelf);
            Assert.Equal(-60f, rain.transform.rotation.eulerAngles.z - 360f, 2);
            Assert.Equal(135f, rain.Get<ParticleSystem>("raindropParticleSystem").emission.rateOverTime.constant);
            Assert.InRange(lightning(), 12f, 16f);
            Assert.NotNull(GameObject.Find("SFX_Thunder"));

            ToolsTest.RunSeconds(0.6f);
            Assert.Equal(0.15f, lightning(), 3);
            ToolsTest.RunSeconds(2f);
            Assert.Equal(0.15f, lightning(), 3);
            ToolsTest.RunSeconds(1.5f);
            Assert.True(lightning() > 1f);

            CameraManager.Instance.EnableWeatherEffect(WeatherID.None);
            Assert.Null(CameraManager.Instance.GetCurrentWeatherEffect());
            Assert.Same(cameraProfile, post.profile);
            Assert.False(rain.gameObject.activeSelf);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A storm given no lightning curves strikes along the flat default one (0.2 of the tangent range).
        /// </summary>
        [Fact]
        public void StormWithoutLightningCurvesStrikesTheDefaultOne()
        {
            ToolsTest.Singletons();
            GameObject weather = new GameObject("Storm");
            weather.SetActive(false);
            GameObject particles = Objects.Child(weather, "Rain");
            RainParticles rain = particles.AddComponent<RainParticles>()
                .Set("raindropParticleSystem", Objects.Add<ParticleSystem>(particles, "Drops"))
                .Set("rainSplatterParticleSystem", Objects.Add<ParticleSystem>(particles, "Splatter"))
                .Set("minMaxSpeed", new IntBounds(10, 20));
            object mode = default(WeatherEffect.PrecipitationConfig);
            mode.Set("dropletsEnabled", true).Set("intensity", WeatherEffect.PrecipitationConfig.RainIntensity.Hurricane);
            PostProcessingBehaviour post = weather.AddComponent<PostProcessingBehaviour>();
            weather.AddComponent<WeatherEffect>()
                .Set("postProcessingBehaviour", post)
                .Set("precipitationParticles", rain)
                .Set("sourcePostProcessingProfile", Objects.Asset<PostProcessingProfile>("StormProfile"))
                .Set("precipitationMode", (WeatherEffect.PrecipitationConfig)mode)
                .Set("lightningCurves", new List<Curve>())
                .Set("lifetimeRange", new FloatBounds(1f, 1f))
                .Set("curveTangentRange", new FloatBounds(0.15f, 16f))
                .Set("delayRange", new FloatBounds(3f, 3f));

            weather.SetActive(true);
            ToolsTest.RunSeconds(0.5f);
            Assert.Equal(0.15f + 0.2f * 15.85f, post.profile.colorGrading.settings.curves.master.curve.keys[0].outTangent, 3);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A white bloom flash (as cinematics play it) blooms a copy of the camera's profile up over its in
        /// time, holds it, fades it back, then gives the camera its own, unchanged profile back before telling
        /// the caller it is over.
        /// </summary>
        [Fact]
        public void WhiteBloomFlashRestoresTheProfile()
        {
            ToolsTest.Singletons();
            PostProcessingBehaviour post = CameraManager.Instance.Camera.GetComponent<PostProcessingBehaviour>();
            PostProcessingProfile profile = post.profile = Objects.Asset<PostProcessingProfile>("GameProfile");
            PostProcessingProfile seenAtEnd = null;

            CameraManager.Instance.PerformGenericWhiteBloomFlash(0.5f, 0.5f, 0.5f, () => seenAtEnd = post.profile);
            ToolsTest.RunSeconds(0.6f);
            Assert.NotSame(profile, post.profile);
            Assert.Equal(200f, post.profile.bloom.settings.bloom.intensity, 3);
            Assert.Equal(7f, post.profile.bloom.settings.bloom.radius, 3);
            ToolsTest.RunSeconds(0.3f);
            Assert.Equal(200f, post.profile.bloom.settings.bloom.intensity, 3);
            Assert.Null(seenAtEnd);

            ToolsTest.RunSeconds(0.7f);
            Assert.Same(profile, seenAtEnd);
            Assert.Same(profile, post.profile);
            Assert.Equal(0.5f, profile.bloom.settings.bloom.intensity);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The lightmap image effect clears its camera to the lightness (held to 1 at most) and has it draw
        /// the light map only while the scene is dim; disabling the effect stops the camera.
        /// </summary>
        [Fact]
        public void LightMapDrawsOnlyWhileDim()
        {
            GameObject prefab = Objects.Prefab("Main Camera", go => go.AddComponent<LightMapImageEffect>().Set("lightMapCamera", Objects.Add<Camera>(go, "LightMapCamera")));
            LightMapImageEffect effect = Object.Instantiate(prefab).GetComponent<LightMapImageEffect>();
            Camera camera = effect.Get<Camera>("lightMapCamera");

            effect.Lightness = 0.4f;
            Assert.True(camera.enabled);
            Assert.Equal(new Color(0.4f, 0.4f, 0.4f), camera.backgroundColor);
            effect.Lightness = 1.5f;
            Assert.False(camera.enabled);
            Assert.Equal(Color.white, camera.backgroundColor);
            effect.Lightness = 0f;
            effect.enabled = false;
            Assert.False(camera.enabled);
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// A scaled screenshot is written as a PNG of the scaled screen size under the data folder's
        /// Screenshots folder.
        /// </summary>
        [Fact]
        public void ScaledScreenshotIsSavedAsPng()
        {
            ScreenshotCapturer capturer = new GameObject("ScreenshotCapturer").AddComponent<ScreenshotCapturer>();

            capturer.SaveScreenshotScaled(0.5f);
            EngineLoop.RunFrames(4);

            string file = Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Screenshots"), "Screenshot_*.png"));
            byte[] png = File.ReadAllBytes(file);
            Assert.Equal(Screen.width / 2, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)));
            Assert.Equal(Screen.height / 2, BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The FX demo: a click spawns the selected FX where the cursor points, the arrows pick the next FX
        /// (up from the first wraps to the last) and swap the room preview for the room (which put itself away at
        /// start, as rooms do until entered), R clears every FX
        /// and M hides and shows the cursor.
        /// </summary>
        [Fact]
        public void FxDemoSpawnsPicksAndClearsEffects()
        {
            FX spark = CameraTests.LivingFx("Spark");
            FX smoke = CameraTests.LivingFx("Smoke");
            RoomPreviewer previewer = null;
            global::Room foothills = null;
            Objects.RegisterScene("FXDemo", () =>
            {
                StartScenes.BuildSingletons();
                previewer = Objects.Add<RoomPreviewer>(null, "RoomPreviewer");
                foothills = Objects.Add<global::Room>(null, "Foothills");
                Objects.Child(null, "FXDemoManager").AddComponent<FXDemoManager>()
                    .SetItems("playableFX", spark, smoke).Set("roomPreviewer", previewer).Set("foothillsRoom", foothills);
            });
            SceneManager.LoadScene("FXDemo");
            EngineLoop.RunFrame();
            Assert.False(foothills.gameObject.activeSelf);
            Camera camera = Camera.main;
            Vector3[] clicks = { new Vector3(camera.pixelWidth * 0.5f, camera.pixelHeight * 0.5f, 0f), new Vector3(camera.pixelWidth * 0.75f, camera.pixelHeight * 0.25f, 0f) };

            foreach ((KeyCode[] keys, Vector3 cursor) in new[] { (new KeyCode[0], clicks[0]), (new[] { KeyCode.DownArrow }, clicks[1]), (new[] { KeyCode.UpArrow, KeyCode.UpArrow }, clicks[0]) })
            {
                foreach (KeyCode key in keys)
                {
                    ToolsTest.Press(key);
                }

                Input.SetMousePosition(cursor);
                ToolsTest.Press(KeyCode.Mouse0);
            }

            FX[] spawned = Object.FindObjectsOfType<FX>().OrderBy(fx => fx.GetInstanceID()).ToArray();
            Assert.Equal(new[] { "Spark", "Smoke", "Smoke" }, spawned.Select(fx => fx.name.Replace("(Clone)", string.Empty)));
            for (int i = 0; i < clicks.Length; i++)
            {
                Vector3 point = camera.ScreenToWorldPoint(clicks[i]);
                Assert.Equal(new Vector3(point.x, point.y, 0f), spawned[i].transform.position);
            }

            ToolsTest.Press(KeyCode.LeftArrow);
            Assert.False(previewer.gameObject.activeSelf);
            Assert.True(foothills.gameObject.activeSelf);
            ToolsTest.Press(KeyCode.R);
            Assert.Empty(Object.FindObjectsOfType<FX>());
            ToolsTest.Press(KeyCode.M);
            Assert.False(Cursor.visible);
            ToolsTest.Press(KeyCode.M);
            Assert.True(Cursor.visible);
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static FX LivingFx(string name)
        {
            return Objects.Prefab(name, go => go.AddComponent<Node>()).AddComponent<FX>().Set("lifetimeOverride", 10f);
        }
    }
}
