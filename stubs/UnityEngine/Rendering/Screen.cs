// Stand-in for the Unity engine's Screen, Resolution, Cursor and ScreenCapture: a window that is never
// shown, holding its size and mode.
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// The game window.
    /// </summary>
    public static class Screen
    {
        /// <summary>
        /// Width in pixels.
        /// </summary>
        public static int width { get; private set; } = 1920;

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public static int height { get; private set; } = 1080;

        /// <summary>
        /// Whether the game fills the screen.
        /// </summary>
        public static bool fullScreen { get; set; } = true;

        /// <summary>
        /// Sizes the screen offers.
        /// </summary>
        public static Resolution[] resolutions
        {
            get
            {
                return new Resolution[]
                {
                    new Resolution { width = 1280, height = 720 },
                    new Resolution { width = 1600, height = 900 },
                    new Resolution { width = 1920, height = 1080 },
                };
            }
        }

        /// <summary>
        /// Sets the size and mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.fullScreen = fullscreen;
        }
    }

    /// <summary>
    /// A screen size.
    /// </summary>
    public struct Resolution
    {
        /// <summary>
        /// Width in pixels.
        /// </summary>
        public int width { get; set; }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public int height { get; set; }
    }

    /// <summary>
    /// The mouse cursor.
    /// </summary>
    public static class Cursor
    {
        /// <summary>
        /// Whether the cursor shows.
        /// </summary>
        public static bool visible { get; set; } = true;
    }

    /// <summary>
    /// Screenshots.
    /// </summary>
    public static class ScreenCapture
    {
        /// <summary>
        /// Writes the screen to a PNG file; nothing is drawn here, so the image is blank.
        /// </summary>
        public static void CaptureScreenshot(string filename)
        {
            File.WriteAllBytes(filename, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
        }
    }
}
