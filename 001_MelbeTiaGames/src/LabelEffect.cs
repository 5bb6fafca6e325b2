/*
 * Holds a label effect's on/off flag, colour, offset and padding; the padding constructor starts
 * from a zero offset.
 */
using UnityEngine;
internal class LabelEffect {
	public LabelEffect(bool enabled, Color color, int padding) : this(enabled, color, Vector2.zero) {
		this.padding = padding;
	}
	public LabelEffect(bool enabled, Color color, Vector2 distance) {
		this.enabled = enabled;
		this.color = color;
		this.distance = distance;
	}

	public bool enabled;

	public Color color;

	public Vector2 distance;

	public int padding;
}
