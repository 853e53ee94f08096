/*
 * Base for movable lights that shade tile materials. Setting Position dispatches a reused Moved
 * message naming the light, and ApplyMaterialProperty writes direction and distance-faded specular
 * values into a tile's property block.
 */
using UnityEngine;

using Melvezo;

namespace MT
{
	public abstract class TileLight : EntityBase
	{
		public const string SPRITE_NORMAL_MAT = "Tile/Material/SpriteNormalMat";

		Vector2 position = Vector2.zero;
		
		Moved movedMsg = new Moved();



		public Vector2 Position
		{
			get { return position; }
			protected set
			{
				position = value;
				
				movedMsg.Light = this;
				movedMsg.Dispatch();
			}
		}

		public Color SpecularColor { get; protected set; }

		public float SpecularIntensity { get; protected set; }

		public float SpecularShiness { get; protected set; }

		public RangeI LightRange { get; protected set; }
		
		
		public static TileLight FindNearestTileLight(Vector2 cellPos)
		{
			ObjectContainer<TileLight> lights = EntitySystem.GetContainer<TileLight>();
			if (lights == null  ||  lights.Count == 0)
			{
				return null;
			}
			return null;
		}

		public virtual void ApplyMaterialProperty(MaterialPropertyBlock propertyBlock, Vector2 cellPos)
		{
			Vector2 dirVec = cellPos - Position;
			dirVec.y = -dirVec.y;

			propertyBlock.SetVector("_LightDir", dirVec.normalized);
			// The arguments pair distance LightRange.Min with 1 and LightRange.Max with 0.
			// Clamping keeps r in 0..1, and only the intensity, not colour or shininess, is scaled
			// by it.
			float r = Number.Proportion(LightRange.Min, dirVec.magnitude, LightRange.Max, 1.0f, 0.0f);
			r = Mathf.Clamp01(r);
			propertyBlock.SetColor("_SpecularColor", SpecularColor);
			propertyBlock.SetFloat("_SpecularIntensity", SpecularIntensity * r);
			propertyBlock.SetFloat("_SpecularShininess", SpecularShiness);
		}

		public bool IsInRange(Vector2 cellPos)
		{
			// Strict comparison: a cell exactly LightRange.Max away counts as out of range.
			return (Position - cellPos).magnitude < LightRange.Max;
		}
			
		public class Setuped : MessageBase
		{
			public TileLight Light;
		}
		
		public class Moved : MessageBase
		{
			public TileLight Light;
		}

		public class CleaningUp : MessageBase
		{
			public TileLight Light;
		}
	}
}
