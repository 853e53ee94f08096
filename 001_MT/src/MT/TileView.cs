/*
 * Unity component that wraps a tile's root transform and its child sprite, and exposes cell-space
 * position, sprite transform, colour and sorting order as properties. SetSprite loads a sprite
 * from Resources and switches the renderer to a shared normal-map material when a matching normal
 * texture exists. Each frame, Update fills a reused property block with the normal texture and
 * lighting values. Those values come either from a circling debug light or from the tracked
 * TileLight. Light messages keep targetTileLight on an in-range and preferably nearer light.
 */
using UnityEngine;

using Melvezo;

namespace MT
{
	public class TileView : UnityComponent
	{
		[SceneObject("./")]
		protected Transform Tr;

		[SceneObject("./Sprite")]
		protected SpriteRenderer SpriteRenderer;

		[SceneObject("./Sprite")]
		protected Transform SpriteTr;

		/// <summary>
		/// originalMat is captured on the first SetSprite so the renderer can return to it when a
		/// later sprite has no normal map.
		/// </summary>
		private Material originalMat;
		private Material normalMat;
		private Texture normalTex;
		private MaterialPropertyBlock materialPropertyBlock;

		private TileLight targetTileLight;

		public Vector2 Position
		{
			// Converts between cell coordinates and local position, keeping the current z so a
			// move does not change depth.
			get { return Coordinates.WorldToCellPos(PositionRaw); }
			set
			{
				PositionRaw = Coordinates.CellToWorld(value, PositionRaw.z);
			}
		}
		
		public Vector3 PositionRaw
		{
			get { return Tr.localPosition; }
			set { Tr.localPosition = value; }
		}

		public Sprite Sprite
		{
			get
			{
				return SpriteRenderer.sprite;
			}
			set
			{
				SpriteRenderer.sprite = value;
			}
		}

		public Vector2 SpriteOffset
		{
			get
			{
				return Coordinates.WorldToCellPos(SpriteOffsetRaw);
			}
			set
			{
				SpriteOffsetRaw = Coordinates.CellToWorld(value, SpriteOffsetRaw.z);
			}
		}

		public Vector3 SpriteOffsetRaw
		{
			get { return SpriteTr.localPosition; }
			set { SpriteTr.localPosition = value; }
		}

		public Vector3 SpriteScale
		{
			get { return SpriteTr.localScale; }
			set { SpriteTr.localScale = value; }
		}

		public Quaternion SpriteRotation
		{
			get { return SpriteTr.localRotation; }
			set { SpriteTr.localRotation = value; }
		}

		public Vector3 SpriteRotationEuler
		{
			get { return SpriteTr.localEulerAngles; }
			set { SpriteTr.localEulerAngles = value; }
		}

		public float SpriteAlpha
		{
			get { return SpriteRenderer.color.a; }
			set { SpriteRenderer.color = SpriteRenderer.color.OverrideAlpha(Mathf.Clamp01(value)); }
		}

		public Vector3 SpriteColor
		{
			get { return new Vector3(SpriteRenderer.color.r, SpriteRenderer.color.g, SpriteRenderer.color.b); }
			set { SpriteRenderer.color = new Vector4(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y), Mathf.Clamp01(value.z), SpriteRenderer.color.a); }
		}

		public int SortingOrder
		{
			get { return SpriteRenderer.sortingOrder; }
			set { SpriteRenderer.sortingOrder = value; }
		}

		public void SetSprite(TileColor tileColor)
		{
			const string ResourcePath_Format_Normal = "Tile/Color_{0}";
			string resourcePath = string.Format(ResourcePath_Format_Normal, tileColor);
			SetSprite(resourcePath);
		}

		public void SetSprite(BombType bombType)
		{
			const string ResourcePath_Format_Bomb = "Tile/Bomb_{0}";
			string resourcePath = string.Format(ResourcePath_Format_Bomb, bombType);
			SetSprite(resourcePath);
		}

		public void SetSprite(string resourcePath)
		{
			Sprite sprite = Resources.Load<Sprite>(resourcePath);
			if (sprite == null)
			{
				Debug.LogErrorFormat("Sprite not found. '{0}'", resourcePath);
			}
			Sprite = sprite;
			
			// Normal Texture
			string normalPath = resourcePath.Replace("Tile/", "Tile/Normal/") + "_normal";
			this.normalTex = Resources.Load<Texture>(normalPath);
			// The normal material is loaded once and reused for later sprites.
			if (this.normalTex != null  &&  this.normalMat == null)
			{
				var mat = Resources.Load<Material>(TileLight.SPRITE_NORMAL_MAT); 
				this.normalMat = mat;
			}

			if (this.originalMat == null)
			{
				this.originalMat = this.SpriteRenderer.sharedMaterial;
			}
			if (this.normalTex != null  &&  this.normalMat != null)
			{
				this.SpriteRenderer.sharedMaterial = this.normalMat;
			}
			else
			{
				this.SpriteRenderer.sharedMaterial = this.originalMat;
			}
		}
			
		public virtual void SetSortingOrder(StageSortingOrder sort)
		{
			SpriteRenderer.SetSortingOrder(sort);
		}

		/// <summary>
		/// Shifts the current order by a relative amount, e.g. order 3 with 10 becomes 13.
		/// </summary>
		public void AdjustsortingOrder(int order)
		{
			SpriteRenderer.sortingOrder = SpriteRenderer.sortingOrder + order;
		}

		public void EnableRenderer()
		{
			SpriteRenderer.enabled = true;
		}

		public void DisableRenderer()
		{
			SpriteRenderer.enabled = false;
		}

		public void AddToSprite(Transform t)
		{
			SpriteTr.AttachChild(t, false);
		}

		public void RemoveAllChildrenFromSprite()
		{
			SpriteTr.DetachChildren();
		}
		
		

		protected override void Awake()
		{
			base.Awake();
			
			// One block is created per view and refilled every frame, so Update does not allocate.
			materialPropertyBlock = new MaterialPropertyBlock();
			targetTileLight = TileLight.FindNearestTileLight(Position);
		}
		
		protected virtual void Update()
		{
			if (this.normalTex != null  &&  this.normalMat != null)
			{
				// Reads the renderer's current block first so values already on it are kept; the
				// normal texture and lighting are written over them and then set back.
				SpriteRenderer.GetPropertyBlock(materialPropertyBlock);
				materialPropertyBlock.SetTexture("_NormalTex", normalTex);
				UpdateMaterialPropertyBlock(materialPropertyBlock);
				SpriteRenderer.SetPropertyBlock(materialPropertyBlock);
			}
		}
		
		[Melvezo.Handler]
		private void Handler(TileLight.Setuped msg)
		{
			// A newly set-up light is adopted only when this tile is within its range, and it then
			// replaces any current target.
			if (!msg.Light.IsInRange(Position))
			{
				return;
			}
			targetTileLight = msg.Light;
		}
		
		[Melvezo.Handler]
		private void Handler(TileLight.CleaningUp msg)
		{
			if (targetTileLight == msg.Light)
			{
				targetTileLight = null;
			}
		}
			
		[Melvezo.Handler]
		private void Handler(TileLight.Moved msg)
		{
			// The current target is dropped if it moves out of range. Another light is adopted if
			// none is tracked and it is in range, or if it is nearer than the current target.
			if (targetTileLight == msg.Light)
			{
				if (!msg.Light.IsInRange(Position))
				{
					targetTileLight = null;
				}
				return;
			}
			
			if (targetTileLight == null)
			{
				if (msg.Light.IsInRange(Position))
				{
					targetTileLight = msg.Light;
				}
				return;
			}

			if ((msg.Light.Position - Position).magnitude < (targetTileLight.Position - Position).magnitude)
			{
				targetTileLight = msg.Light;
			}
		}
		
		protected void UpdateMaterialPropertyBlock(MaterialPropertyBlock propertyBlock)
		{
			if (Model.NormalMapOptions.MoveLightCircular)
			{
				// Debug mode: the angle is real time in seconds, so the direction circles once
				// about every 2π seconds; at t = 0 it is (1, 0, 1) normalised, about (0.71, 0,
				// 0.71). The options supply colour, intensity and shininess directly.
				float theta = Time.realtimeSinceStartup;
				Vector3 dirVec = new Vector3(Mathf.Cos(theta), Mathf.Sin(theta), 1.0f);
				dirVec = dirVec.normalized;
				Color specularColor = new Color(Model.NormalMapOptions.SpecularColorR, 
					Model.NormalMapOptions.SpecularColorG, 
					Model.NormalMapOptions.SpecularColorB, 
					1.0f);
				
				
				float specularIntensity = Model.NormalMapOptions.SpecularIntensity;
				float specularShiness = Model.NormalMapOptions.SpecularShiness;
				
				propertyBlock.SetVector("_LightDir", dirVec);
				propertyBlock.SetColor("_SpecularColor", specularColor);
				propertyBlock.SetFloat("_SpecularIntensity", specularIntensity);
				propertyBlock.SetFloat("_SpecularShininess", specularShiness);
				return;
			}
			
			
			// With no light, a specular intensity of 0 turns highlights off.
			if (targetTileLight == null)
			{
				propertyBlock.SetColor("_SpecularColor", Color.white);
				propertyBlock.SetFloat("_SpecularIntensity", 0.0f);
				propertyBlock.SetFloat("_SpecularShininess", 1.0f);
				return;
			}
			targetTileLight.ApplyMaterialProperty(propertyBlock, Position);
		}
	}
}
