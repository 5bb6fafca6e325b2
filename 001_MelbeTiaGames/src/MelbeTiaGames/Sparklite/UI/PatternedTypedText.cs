/*
 * Gives each text layer its own TextTyper and types the game string through those typers. The base
 * first rebuilds the layers, and then one typer is collected per layer. On a string refresh, each
 * typer is handed the game string, and no layer's text is set directly.
 */
using System.Collections.Generic;
using MelbeTiaGames.Tools;
using MelbeTiaGames.Tools.TextTyper;
using UnityEngine;

namespace MelbeTiaGames.Sparklite.UI
{
    [RequireComponent(typeof(TextTyper))]
    public class PatternedTypedText : PatternedText
    {
        private List<TextTyper> layerTypers = new List<TextTyper>();

        protected override void RefreshLayers()
        {
            base.RefreshLayers();

            this.layerTypers.Clear();
            foreach (var layer in this.layers)
            {
                this.layerTypers.Add(layer.GetExpectedComponent<TextTyper>());
            }
        }

        /// <summary>
        /// Runs once for each typer collected in the last RefreshLayers, so the layer list must be
        /// built before strings are refreshed.
        /// </summary>
        protected override void RefreshStrings()
        {
            foreach (var layerTyper in this.layerTypers)
            {
                layerTyper.TypeText(this.GameString, -1f);
            }
        }
    }
}
