using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;

/// <summary>
/// Feels the rumbles playing near the player's object and vibrates the player's gamepad and shakes
/// the camera with the strongest of them, unless the user turned vibration or screen shake off.
/// </summary>
public class RumbleListener : RBMonoBehaviour
{
    private const string VibrationProfileKey = "game.vibration";
    private const string ScreenShakeProfileKey = "game.screen_shake";

    private Player player;

    /// <summary>
    /// Creates a listener for <paramref name="player"/>; it is moved under the player's object.
    /// </summary>
    public static RumbleListener Create(Player player)
    {
        var listener = new GameObject("RumbleListener").AddComponent<RumbleListener>();
        listener.player = player;
        return listener;
    }

    private void Update()
    {
        float leftMotor = 0f;
        float rightMotor = 0f;
        ScreenShakeIntensities screenShake = default(ScreenShakeIntensities);
        foreach (RumbleSource source in RumbleSource.Playing)
        {
            if (source.Info != null)
            {
                float strength = source.Info.GetStrengthAtDistance(Vector3.Distance(source.transform.position, this.transform.position));
                ForceFeedbackIntensities forceFeedback = source.Info.RumbleSettings.ForceFeedback;
                leftMotor = Mathf.Max(leftMotor, forceFeedback.LeftMotor * strength);
                rightMotor = Mathf.Max(rightMotor, forceFeedback.RightMotor * strength);
                ScreenShakeIntensities shake = source.Info.RumbleSettings.ScreenShake;
                if ((shake.Strength * strength).sqrMagnitude > screenShake.Strength.sqrMagnitude)
                {
                    screenShake = new ScreenShakeIntensities(shake.Strength * strength, shake.Vibrato);
                }
            }
        }

        if ((leftMotor > 0f || rightMotor > 0f) && this.player.Input != null && Player.Primary.User.Profile.GetBool(RumbleListener.VibrationProfileKey, true))
        {
            this.player.Input.SetVibration(0, leftMotor, Time.unscaledDeltaTime);
            this.player.Input.SetVibration(1, rightMotor, Time.unscaledDeltaTime);
        }

        if (screenShake.Strength != Vector2.zero && ProCamera2DShake.Instance != null && Player.Primary.User.Profile.GetBool(RumbleListener.ScreenShakeProfileKey, true))
        {
            ProCamera2DShake.Instance.Shake(Time.deltaTime, screenShake.Strength, screenShake.Vibrato);
        }
    }
}
