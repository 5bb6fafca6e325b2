/*
 * Saves screenshots as PNG files in a Screenshots folder under the persistent data path.
 * SaveScreenshot takes a burst of captures, optionally fading the HUD out beforehand and back in
 * afterward and showing a watermark over the game camera while it runs. SaveScreenshotScaled
 * instead reads the screen into a texture once, resamples it by the given factor and writes the
 * file itself. Both get their file names from GenerateScreenshotPath, which also creates the
 * folder when it is missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BitStrap;
using Com.LuisPedroFonseca.ProCamera2D;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;

public class ScreenshotCapturer : Singleton<ScreenshotCapturer>
{
    [SerializeField]
    private bool hideHUD = true;
    [SerializeField]
    [Tooltip("When taking a burst of screenshots, how many?")]
    private int burstCount = 4;
    [SerializeField]
    private bool useWatermark = false;

    private string pathToScreenshotsDirectory;

    [Button]
    public void SaveScreenshot()
    {
        this.StartCoroutine(this.CaptureScreenshotBurst(this.burstCount));
    }

    public void SaveScreenshotScaled(float scale = 1f)
    {
        string filePath = this.GenerateScreenshotPath();
        this.StartCoroutine(
            this.CaptureAndScaleScreenshot(filePath, scale));
    }

    protected override void Initialize()
    {
        base.Initialize();

        // Ends with a separator so that file names can be appended directly.
        this.pathToScreenshotsDirectory = Application.persistentDataPath + Path.DirectorySeparatorChar + "Screenshots" + Path.DirectorySeparatorChar;
    }

    private IEnumerator CaptureScreenshotBurst(int numScreenshots)
    {
        if (this.hideHUD)
        {
            HUD hud = LevelManager.Instance.SpawnedHUD as HUD;
            if (hud != null)
            {
                hud.FadeOut(0);
            }

            // Gives the HUD change a chance to take effect before the first capture.
            yield return new WaitForFixedUpdate();
        }

        Watermark watermark = null;
        if (this.useWatermark)
        {
            watermark = (Watermark)ApplicationManager.Instance.WatermarkPrefab
                .ShowOnCamera(ProCamera2D.Instance.GameCamera, null, null);
        }

        int burstIndex = 0;
        while (burstIndex < numScreenshots)
        {
            this.TakeScreenshot();
            // The pause grows with the index. With a burstCount of 4 the waits are 0, 0.1, 0.2 and
            // 0.3 s, so captures happen at about 0 s, one frame later, 0.1 s and 0.3 s, and the
            // HUD returns at about 0.6 s.
            yield return new WaitForSeconds(0.1f * burstIndex);
            burstIndex++;
        }

        if (this.hideHUD)
        {
            HUD hud = LevelManager.Instance.SpawnedHUD as HUD;
            if (hud != null)
            {
                hud.FadeIn(0);
            }
        }

        if (this.useWatermark && watermark != null)
        {
            watermark.Hide();
        }
    }

    // http://answers.unity.com/answers/913178/view.html
    private IEnumerator CaptureAndScaleScreenshot(string filePath, float scale)
    {
        // wait for graphics to render
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        //create a texture the size of the screen, RGB24 format
        int width = Screen.width;
        int height = Screen.height;
        // ReadPixels copies from the current render target, which is why it runs only after the
        // end-of-frame waits.
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);

        // read screen contents into the texture
        tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        // Yields one frame between reading the screen and the CPU-side resampling.
        yield return 0;

        // Scale it
        // http://answers.unity.com/answers/913178/view.html
        int scaledWidth = Mathf.FloorToInt(Screen.width * scale);
        int scaledHeight = Mathf.FloorToInt(Screen.height * scale);
        // A 1920×1080 screen at scale 0.5 gives a 960×540 texture.
        Texture2D scaledTexture = new Texture2D(scaledWidth, scaledHeight, TextureFormat.RGB24, false);

        // Scale down all the pixels.
        for (int i = 0; i < scaledTexture.width; i++)
        {
            for (int j = 0; j < scaledTexture.height; j++)
            {
                // Get the pixel from source texture at the same position
                int pixelToGetX = Mathf.FloorToInt((float)i / scale);
                int pixelToGetY = Mathf.FloorToInt((float)j / scale);
                // Nearest-neighbour sampling: at scale 0.5, destination pixel (3, 7) reads source
                // pixel (6, 14), and a scale above 1 repeats source pixels.
                Color downscaledPixel = tex.GetPixel(pixelToGetX, pixelToGetY);
                scaledTexture.SetPixel(i, j, downscaledPixel);
            }
        }

        // encode the texture into PNG
        byte[] bytes = scaledTexture.EncodeToPNG();

        // save the file
        File.WriteAllBytes(filePath, bytes);

        // Cleanup Unity textures
        GameObject.Destroy(tex);
        GameObject.Destroy(scaledTexture);
    }
        
    private void TakeScreenshot()
    {
        // Unity captures at the end of the frame and writes the file itself, so the PNG does not
        // exist yet when this call returns.
        ScreenCapture.CaptureScreenshot(this.GenerateScreenshotPath());
    }

    private string GenerateScreenshotPath()
    {
        // if the directory doesn't exist, create it
        if (!Directory.Exists(this.pathToScreenshotsDirectory))
        {
            Directory.CreateDirectory(this.pathToScreenshotsDirectory);
        }

        // The "u" format contains colons, which Windows does not allow in file names, so they are
        // replaced with dots. The millisecond suffix keeps captures within the same second from
        // sharing a name.
        string timestamp = "Screenshot_" + DateTime.Now.ToString("u") + "_" + DateTime.Now.Millisecond;
        timestamp = timestamp.Replace(":", ".");
        return this.pathToScreenshotsDirectory + timestamp + ".png";
    }
}
