using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The area an AI fighter keeps to, a circle on the top down plane around the root. A character
/// enters when it comes within <see cref="InnerRadius"/> and leaves when it goes beyond
/// <see cref="OuterRadius"/>; both are sent to the listeners.
/// </summary>
public class HomeZone : WorldObject
{
    /// <summary>
    /// The outer radius of a zone made by <see cref="CreateNewHomeZoneAt"/>, as a multiple of its
    /// inner radius.
    /// </summary>
    private const float DefaultOuterRadiusScale = 1.5f;

    [Header("Home Zone")]
    [SerializeField]
    [Tooltip("Characters within this distance are inside the zone.")]
    private float innerRadius = 40f;

    [SerializeField]
    [Tooltip("Characters inside the zone leave it beyond this distance.")]
    private float outerRadius = 60f;

    private readonly List<Character> charactersInside = new List<Character>();

    public float InnerRadius
    {
        get { return this.innerRadius; }
    }

    public float OuterRadius
    {
        get { return this.outerRadius; }
    }

    /// <summary>
    /// Makes a new home zone object at the position, with an outer radius of 1.5 times the inner
    /// one.
    /// </summary>
    public static HomeZone CreateNewHomeZoneAt(TopDown2DVector position, float innerRadius)
    {
        var homeZoneObject = new GameObject("HomeZone");
        homeZoneObject.AddComponent<Node>();
        HomeZone homeZone = homeZoneObject.AddComponent<HomeZone>();
        homeZone.innerRadius = innerRadius;
        homeZone.outerRadius = innerRadius * DefaultOuterRadiusScale;
        homeZone.SnapTo2D(position);
        return homeZone;
    }

    protected override void BaseUpdate(float deltaTime)
    {
        base.BaseUpdate(deltaTime);

        this.charactersInside.RemoveAll(c => c == null);

        Vector2 center = this.Root.TopDownPosition.GameSpaceXY;
        foreach (Character character in Object.FindObjectsOfType<Character>())
        {
            float distance = (character.Root.TopDownPosition.GameSpaceXY - center).magnitude;
            bool wasInside = this.charactersInside.Contains(character);
            if (!wasInside && distance <= this.innerRadius)
            {
                this.charactersInside.Add(character);
                this.NotificationListeners.SendMessageToAll(new Notify.CharacterEnteredHomeZone { HomeZone = this, Character = character });
            }
            else if (wasInside && distance > this.outerRadius)
            {
                this.charactersInside.Remove(character);
                this.NotificationListeners.SendMessageToAll(new Notify.CharacterLeftHomeZone { HomeZone = this, Character = character });
            }
        }
    }

    public static class Notify
    {
        public struct CharacterEnteredHomeZone
        {
            public HomeZone HomeZone { get; set; }

            public Character Character { get; set; }
        }

        public struct CharacterLeftHomeZone
        {
            public HomeZone HomeZone { get; set; }

            public Character Character { get; set; }
        }
    }
}
