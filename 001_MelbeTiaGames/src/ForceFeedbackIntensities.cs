using System;
using UnityEngine;

/// <summary>
/// How hard the two motors of a gamepad vibrate, from 0 to 1.
/// </summary>
[Serializable]
public struct ForceFeedbackIntensities
{
    /// <summary>
    /// No vibration.
    /// </summary>
    public static readonly ForceFeedbackIntensities Zero = default(ForceFeedbackIntensities);

    [SerializeField, Range(0f, 1f), Tooltip("Level of the left (low frequency) motor.")]
    private float leftMotor;

    [SerializeField, Range(0f, 1f), Tooltip("Level of the right (high frequency) motor.")]
    private float rightMotor;

    /// <summary>
    /// Intensities for the left and right motors.
    /// </summary>
    public ForceFeedbackIntensities(float leftMotor, float rightMotor)
    {
        this.leftMotor = leftMotor;
        this.rightMotor = rightMotor;
    }

    /// <summary>
    /// Level of the left (low frequency) motor.
    /// </summary>
    public float LeftMotor
    {
        get { return this.leftMotor; }
    }

    /// <summary>
    /// Level of the right (high frequency) motor.
    /// </summary>
    public float RightMotor
    {
        get { return this.rightMotor; }
    }
}
