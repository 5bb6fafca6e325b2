using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Host;
using MelbeTiaGames.Tests.Combat;
using UnityEngine;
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
    }
}
