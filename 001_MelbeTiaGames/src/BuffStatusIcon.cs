using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class displays the buff's icon in the HUD.
/// </summary>
[RequireComponent(typeof(Image))]
public class BuffStatusIcon : RBMonoBehaviour
{
    [SerializeField]
    private BuffTemplate buffToDisplay;

    /// <summary>
    /// Gets or sets the buff display to the specified buff and sets up the icon-related graphics to their default values.
    /// </summary>
    /// <value>The buff to display.</value>
    public BuffTemplate BuffToDisplay
    {
        get
        {
            return this.buffToDisplay;
        }

        set
        {
            // The new value must not be null, because IconInHUD is read before the field is
            // stored.
            this.SetImage(value.IconInHUD);
            this.buffToDisplay = value;
        }
    }

    protected override void Initialize()
    {
        base.Initialize();
        // HasComponent guards against a missing Image, where SetImage's expected-component lookup
        // would otherwise fail.
        if (this.buffToDisplay != null && this.HasComponent<Image>())
        {
            this.SetImage(this.buffToDisplay.IconInHUD);
        }
    }

    private void OnValidate()
    {
        if (this.buffToDisplay != null)
        {
            // The object is renamed after its buff, for example a buff named Speed gives "Speed
            // Icon".
            this.gameObject.name = this.buffToDisplay.name + " Icon";
        }
    }

    private void SetImage(Sprite sprite)
    {
        Image image = this.GetExpectedComponent<Image>();
        image.sprite = sprite;
        image.preserveAspect = true;
        // The native sprite size is divided by 100, so a 200x100 sprite ends up 2x1 in UI units.
        image.SetNativeSize();
        image.rectTransform.sizeDelta = image.rectTransform.sizeDelta / 100;
    }
}
