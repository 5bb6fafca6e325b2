/*
 * Singleton demo controller for previewing effects. Each frame it applies the hero visibility
 * toggle (H) and spawns the selected effect at the mouse's world position on left click. Up and
 * down arrows cycle the selection, wrapping at either end, and left or right arrows flip the
 * active state of a room previewer and a room. M toggles the cursor and R destroys every effect in
 * the scene. Effects that carry an AOE component spawn through the AOE path with no damage owner;
 * all others spawn as plain world objects.
 */
using MelbeTiaGames.Sparklite.RoomEditor;
using MelbeTiaGames.Tools;
using System.Collections.Generic;
using UnityEngine;

public class FXDemoManager : Singleton<FXDemoManager>
{
    [Tooltip("Drag FX to visualize here.")]
    [SerializeField]
    private List<FX> playableFX = new List<FX>();

    [SerializeField]
    [NotNull]
    private RoomPreviewer roomPreviewer;

    [SerializeField]
    [NotNull]
    private Room foothillsRoom;

    [SerializeField]
    public List<FX> PlayableFX
    {
        get { return this.playableFX; }
        private set { this.playableFX = value; }
    }

    public FX SelectedFX
    {
        get
        {
            // An out-of-range index, including any index on an empty list, resets to 0 and returns
            // null, which InstantiateFX treats as nothing to spawn.
            if (this.selectedFXIndex < 0 || this.selectedFXIndex >= this.PlayableFX.Count)
            {
                this.selectedFXIndex = 0;
                return null;
            }

            return this.PlayableFX[this.selectedFXIndex];
        }
    }

    private int selectedFXIndex;

    private bool doShowHero;
    private Hero hero;

    protected override void Initialize()
    {
        base.Initialize();

        this.selectedFXIndex = 0;
    }

    private void Update()
    {
        // Runs before the H check, so a toggle made this frame takes effect on the next frame's
        // call.
        this.ActivateHero(this.doShowHero);

        if (Input.GetKeyDown(KeyCode.H))
        {
            this.doShowHero = !this.doShowHero;
        }

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Flattens depth so the spawn point lies on the z = 0 plane whatever the camera's
            // distance.
            position.z = 0.0f;

            this.InstantiateFX(this.SelectedFX, position);
        }

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            this.selectedFXIndex--;
            if (this.selectedFXIndex < 0)
            {
                // With an empty list this becomes -1, which SelectedFX then resets to 0.
                this.selectedFXIndex = this.PlayableFX.Count - 1;
            }
        }

        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            this.selectedFXIndex++;
            if (this.selectedFXIndex >= this.PlayableFX.Count)
            {
                this.selectedFXIndex = 0;
            }
        }

        // Toggle previews
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
        {
            // Each object flips on its own, so if both start active or both inactive they stay in
            // step rather than alternating.
            this.roomPreviewer.gameObject.SetActive(!this.roomPreviewer.gameObject.activeSelf);
            this.foothillsRoom.gameObject.SetActive(!this.foothillsRoom.gameObject.activeSelf);
        }

        if (Input.GetKeyDown(KeyCode.M))
        {
            Cursor.visible = !Cursor.visible;
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            // Clean up all FX
            var existingFx = FindObjectsOfType<FX>();
            foreach (FX fx in existingFx)
            {
                GameObjectExtensions.DestroyEditorSafe(fx.gameObject);
            }
        }
    }

    private void InstantiateFX(FX fx, Vector3 position)
    {
        if (fx == null)
        {
            return;
        }

        WorldObject fxInstance = null;

        // To support AOE usage while developing, test whether the FX is an AOE
        if (fx.GetComponent<AOE>() != null)
        {
            fxInstance = AOE.Spawn(
                (AOE)fx,
                new TopDown2DVector(position, 0f),
                DamageOwner.None,
                -90f);
        }
        else
        {
            fxInstance = WorldObject.Spawn2D<WorldObject>(
                fx,
                new TopDown2DVector(position),
                -90f);
        }

        if (fxInstance.GetComponent<RotatingSprite>() != null)
        {
            // Picks a random angle in radians between 0 and 2π.
            fxInstance.GetComponent<RotatingSprite>().SetRotation(Random.Range(0f, 360f * Mathf.Deg2Rad), fxInstance.FacingBlendType);
        }
    }

    private void ActivateHero(bool doEnable)
    {
        if (this.hero == null)
        {
            this.hero = FindObjectOfType<Hero>();
        }

        if (this.hero != null)
        {
            this.hero.gameObject.SetActive(doEnable);
            this.doShowHero = doEnable;
        }
    }
}
