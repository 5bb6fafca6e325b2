/*
 * Defines a UI dialog type that adds no behaviour beyond the UIDialog base.
 */
using UnityEngine;
using DG.Tweening;

namespace MelbeTiaGames.Sparklite.UI
{
    public class Watermark : UIDialog
    {
    }
}
