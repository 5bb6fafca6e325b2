using System;
using UnityEngine;

/// <summary>
/// What a rumble does at full strength: gamepad vibration and screen shake.
/// </summary>
[Serializable]
public class Rumble
{
    [SerializeField]
    private ForceFeedbackIntensities forceFeedback;

    [SerializeField]
    private ScreenShakeIntensities screenShake;

    /// <summary>
    /// The gamepad vibration.
    /// </summary>
    public ForceFeedbackIntensities ForceFeedback
    {
        get { return this.forceFeedback; }
        set { this.forceFeedback = value; }
    }

    /// <summary>
    /// The screen shake.
    /// </summary>
    public ScreenShakeIntensities ScreenShake
    {
        get { return this.screenShake; }
        set { this.screenShake = value; }
    }
}
