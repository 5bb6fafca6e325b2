/*
 * Draws a sprite through a rotating shader material. Initialize swaps in a new material built from
 * rotateSpriteShader. SetRotation stores an angle and a blend style. Each LateUpdate then writes
 * two values into that material: the angle left after snapping the stored rotation to the nearest
 * animator blend direction, and the sprite's atlas rect. While the style is
 * BlendDirectionStyle.One, nothing is written.
 */
using JetBrains.Annotations;
using MelbeTiaGames.Tools;
using UnityEngine;

/// <summary>
/// Component to rotate the sprite represented by a rotational force
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class RotatingSprite : RBMonoBehaviour
{
	private const string ShaderPath = "MelbeTiaGames/Sprites/Rotated";

	/// <summary>
	/// Reference to the shader used to draw the rotated sprite
	/// </summary>
	[NotNull, SerializeField, Tooltip("Reference to the shader used to draw the rotated sprite")]
	private Shader rotateSpriteShader;

	private BlendDirectionStyle animatorBlendStyle = BlendDirectionStyle.One;
	private float rotationRadians = 0f;

	private SpriteRenderer spriteRenderer;

	public SpriteRenderer SpriteRenderer
	{
		get
		{
			if (this.spriteRenderer == null)
			{
				this.spriteRenderer = this.GetExpectedComponent<SpriteRenderer>();
			}

			return this.spriteRenderer;
		}
	}

	/// <summary>
	/// After Initialize, sharedMaterial is the material this component created, so the per-frame
	/// writes go to that instance.
	/// </summary>
	private Material SpriteMaterial
	{
		get
		{
			return this.SpriteRenderer.sharedMaterial;
		}
	}

	public void SetRotation(float rotationRadians, BlendDirectionStyle blendStyle)
	{
		this.rotationRadians = rotationRadians;
		this.animatorBlendStyle = blendStyle;
	}

	protected override void Initialize()
	{
		base.Initialize();

		Material rotateSpriteMat = new Material(this.rotateSpriteShader);
		rotateSpriteMat.name = "RotatedSprite";
		this.SpriteRenderer.material = rotateSpriteMat;
	}

	protected override void Reset()
	{
		this.rotateSpriteShader = Shader.Find(ShaderPath);
	}

	private void LateUpdate()
	{
		if (this.animatorBlendStyle == BlendDirectionStyle.One)
		{
			return;
		}

		this.SpriteMaterial.SetFloat("_Angle", this.GetRotationForShader());

		// Set the texture coordinates based on the animator's blend directions.
		Vector4 spriteInfoVector = new Vector4();
		{
			// Dividing the rect origin by the texture size gives the sprite's UV offset in its
			// atlas; for example, x 64 in a 256-wide texture gives 0.25. Width and height stay in
			// pixels.
			Vector2 normalizedUV = new Vector2(
				this.SpriteRenderer.sprite.rect.x / this.SpriteRenderer.sprite.texture.width,
				this.SpriteRenderer.sprite.rect.y / this.SpriteRenderer.sprite.texture.height
			);
			spriteInfoVector.x = normalizedUV.x;
			spriteInfoVector.y = normalizedUV.y;
			spriteInfoVector.z = this.SpriteRenderer.sprite.rect.width;
			spriteInfoVector.w = this.SpriteRenderer.sprite.rect.height;
		}

		this.SpriteMaterial.SetVector("_SpriteInfo", spriteInfoVector);
	}

	private Vector2 GetRotationAsDirection()
	{
		return new Vector2(Mathf.Cos(this.rotationRadians), Mathf.Sin(this.rotationRadians));
	}

	private float GetRotationForShader()
	{
		float animatorOffsetRadians = 0f;
		if (this.animatorBlendStyle != BlendDirectionStyle.One)
		{
			BlendDirection bestBlendDirection =
				BlendDirection.GetBestDirectionForVector(this.GetRotationAsDirection(), this.animatorBlendStyle);
			float animatorRotation = Mathf.Atan2(bestBlendDirection.BlendValue.y, bestBlendDirection.BlendValue.x);
			// Only the difference from the snapped direction is passed on; for example, a request
			// of 0.5 rad with a best direction at 0 rad yields 0.5, negated to -0.5.
			animatorOffsetRadians = this.rotationRadians - animatorRotation;
		}
		else
		{
			animatorOffsetRadians = this.rotationRadians;
		}

		return -animatorOffsetRadians;
	}
}
