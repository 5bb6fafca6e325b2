/*
 * Builds decorative canopy borders around a room when it initializes. Each enabled side gets a row
 * or column of SpriteRenderer tiles that all use one sprite, and every tile sits under one
 * generated child, so re-running Initialize replaces the border rather than stacking a second one.
 * Tile counts and centring offsets come from the room's Size divided by the sprite texture's
 * height. Each side is pushed GlobalOffsetBack units outward from the room edge.
 */
using UnityEngine;

public class ForestRoom : Room
{
    private const string BorderName = "Border-Generated";
    /// <summary>
    /// Distance every tile sits outside the room edge: left at x = -32, right at Size.x + 32, top
    /// 32 above gvyo, bottom 32 below gvyo - Size.y.
    /// </summary>
    private const int GlobalOffsetBack = 32;

    [Header("ForestRoom")]
    [SerializeField, Tooltip("")] private Sprite canopySprite;
    /// <summary>
    /// Each flag enables one side; if any is true, canopySprite must be assigned, since its texture
    /// height is read for the tiling.
    /// </summary>
    [SerializeField, Tooltip("")] private bool borderLeft;
    [SerializeField, Tooltip("")] private bool borderTop;
    [SerializeField, Tooltip("")] private bool borderRight;
    [SerializeField, Tooltip("")] private bool borderDown;

    protected override void Initialize()
    {
        base.Initialize();
        
        // Check for the border gameobject and destroy it
        var oldBorder = transform.Find(BorderName);
        // Removes the border left by an earlier Initialize call so the sides are not duplicated;
        // Unity's Destroy takes effect at the end of the frame.
        if (oldBorder != null)
        {
            Destroy(oldBorder.gameObject);
        }

        // Create the border gameobject
        var borderGO = new GameObject(BorderName);
        borderGO.transform.SetParent(transform, false);

        // Global Vertical Offset Y
        float gvyo = 0f;

        if (Anchor == RoomAnchor.TopLeft)
        {
            gvyo = Size.y;
        }

        // Create the left border
        if (borderLeft)
        {
            GameObject border = new GameObject("Left");
            border.transform.SetParent(borderGO.transform, false);

            int totalBorderCount = Mathf.CeilToInt(Size.y / canopySprite.texture.height);
            // Centres the column by halving the part of Size.y not covered by whole tiles and
            // using it as a downward start offset. Example: Size.y 100 with a 32-pixel texture
            // gives 100 % 32 = 4, so tiles sit at gvyo - 2, gvyo - 34, gvyo - 66 and so on.
            float verticalOffset = (Size.y % canopySprite.texture.height) / -2f;

            for (int i = 0; i < totalBorderCount; ++i)
            {
                GameObject go = new GameObject();
                go.transform.SetParent(border.transform, false);
                go.transform.Translate(new Vector3(-GlobalOffsetBack, gvyo + verticalOffset, 0f));
                var sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = canopySprite;
                // Side tiles use sorting order 10000 and top and bottom tiles use 10001, so the
                // rows draw over the columns where they meet at the corners.
                sr.sortingOrder = 10000;

                verticalOffset -= canopySprite.texture.height;
            }
        }

        // Create the right border
        if (borderRight)
        {
            GameObject border = new GameObject("Right");
            border.transform.SetParent(borderGO.transform, false);

            int totalBorderCount = Mathf.CeilToInt(Size.y / canopySprite.texture.height);
            float verticalOffset = (Size.y % canopySprite.texture.height) / -2f;

            for (int i = 0; i < totalBorderCount; ++i)
            {
                GameObject go = new GameObject();
                go.transform.SetParent(border.transform, false);
                go.transform.Translate(new Vector3(Size.x+GlobalOffsetBack, gvyo + verticalOffset, 0f));
                go.transform.Rotate(0f, 0f, 180f);
                var sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = canopySprite;
                sr.sortingOrder = 10000;

                verticalOffset -= canopySprite.texture.height;
            }
        }

        // Create the top border
        if (borderTop)
        {
            GameObject border = new GameObject("Top");
            border.transform.SetParent(borderGO.transform, false);

            // Rows also divide by the texture height because each tile is turned a quarter turn,
            // which lays the sprite's height along the x axis.
            int totalBorderCount = Mathf.CeilToInt(Size.x / canopySprite.texture.height);
            float horizontalOffset = (Size.x % canopySprite.texture.height) / -2f;

            for (int i = 0; i < totalBorderCount; ++i)
            {
                GameObject go = new GameObject();
                go.transform.SetParent(border.transform, false);
                go.transform.Translate(new Vector3(horizontalOffset, gvyo + GlobalOffsetBack, 0f));
                go.transform.Rotate(0f, 0f, -90f);
                var sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = canopySprite;
                sr.sortingOrder = 10001;

                horizontalOffset += canopySprite.texture.height;
            }
        }

        // Create the bottom border
        if (borderDown)
        {
            GameObject border = new GameObject("Bottom");
            border.transform.SetParent(borderGO.transform, false);

            int totalBorderCount = Mathf.CeilToInt(Size.x / canopySprite.texture.height);
            float horizontalOffset = (Size.x % canopySprite.texture.height) / -2f;

            for (int i = 0; i < totalBorderCount; ++i)
            {
                GameObject go = new GameObject();
                go.transform.SetParent(border.transform, false);
                // Sits GlobalOffsetBack below the bottom edge at gvyo - Size.y and turns the
                // opposite way to the top row.
                go.transform.Translate(new Vector3(horizontalOffset, gvyo - Size.y - GlobalOffsetBack, 0f));
                go.transform.Rotate(0f, 0f, 90f);
                var sr = go.AddComponent<SpriteRenderer>();
                sr.sprite = canopySprite;
                sr.sortingOrder = 10001;

                horizontalOffset += canopySprite.texture.height;
            }
        }
    }
}
