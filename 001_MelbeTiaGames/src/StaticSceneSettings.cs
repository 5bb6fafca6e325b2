/*
 * Exposes scene-level values assigned in the Unity inspector through getter-only properties. The
 * component holds no logic of its own, and nothing in it changes these values after
 * deserialization.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class StaticSceneSettings : RBMonoBehaviour {
    [SerializeField]
    private bool doNotAutogenerateRoomSets;

    [SerializeField]
    private WeatherID defaultRoomSetWeather;

    [SerializeField]
    private BuffTemplate defaultBuffTemplate;

    public bool DoNotAutogenerateRoomSets {
        get {
            return doNotAutogenerateRoomSets;
        }
    }

    public WeatherID DefaultRoomSetWeather {
        get {
            return defaultRoomSetWeather;
        }
    }

    public BuffTemplate DefaultBuffTemplate {
        get {
            return defaultBuffTemplate;
        }
    }
}
