/*
 * Tile view that drives several sprite renderers at once. NormalTextureList and RendererList pair
 * up by index. ApplyNormal swaps in a normal-mapped material for each renderer that has a texture,
 * and restores the material remembered from its first call for those that do not. Update then
 * writes each renderer's normal texture into a shared property block every frame. SetSortingOrder
 * and ToggleActive apply to all the renderers.
 */
using System.Collections.Generic;
using Melvezo;
using MT;
using UnityEngine;

namespace MT
{
	public class MultiSpriteTileView : TileView
	{
		public List<Texture> NormalTextureList = new(); // 참조에 의해 초기화되기 때문에 이니셜라이저를 걸어 줌!!
		public List<SpriteRenderer> RendererList = new(); // 참조에 의해 초기화되기 때문에 이니셜라이저를 걸어 줌!!

		MaterialPropertyBlock materialPropertyBlock;
		/// <summary>
		/// Materials captured on the first ApplyNormal, so that a renderer can be switched back
		/// later.
		/// </summary>
		List<Material> originalMaterials;

		//
		// Method.
		//

		// NormalTexture 있을 시 해당 노말맵 적용,
		// 값이 없으면 원래 material 로 돌려놓음.
		public void ApplyNormal()
		{
			if (null == originalMaterials)
			{
				originalMaterials = new List<Material>();
				originalMaterials.Fill(RendererList.Count);
			}

			for (int i = 0; i < RendererList.Count; ++i)
			{
				// An original is stored only once per index, so later calls do not record the
				// normal material as the original.
				if (null == originalMaterials[i])
				{
					originalMaterials[i] = RendererList[i].sharedMaterial;
				}

				if (NormalTextureList != null && NormalTextureList.Count > i && NormalTextureList[i] != null)
				{
					RendererList[i].sharedMaterial = Resources.Load<Material>("Tile/Material/SpriteNormalMat");
				}
				else
				{
					RendererList[i].sharedMaterial = originalMaterials[i];
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();

			materialPropertyBlock = new MaterialPropertyBlock();
		}

		public override void SetSortingOrder(StageSortingOrder sort)
		{
			foreach (var renderer in RendererList)
				renderer.SetSortingOrder(sort);
		}

		/// <summary>
		/// Only the renderer at activeIndex stays active; an index outside the list deactivates all
		/// of them.
		/// </summary>
		public void ToggleActive(int activeIndex)
		{
			for (int i = 0; i < RendererList.Count; ++i)
				RendererList[i].transform.SetActive(i == activeIndex);
		}

		protected override void Update()
		{
			for (int i = 0; i < RendererList.Count; ++i)
			{
				if (NormalTextureList != null && NormalTextureList.Count > i && NormalTextureList[i] != null)
				{
					var renderer = RendererList[i];
					if (renderer)
					{
						// Reading the renderer's current block first keeps the properties it
						// already holds, and only the normal texture and the base class's updates
						// are changed.
						renderer.GetPropertyBlock(materialPropertyBlock);
						materialPropertyBlock.SetTexture("_NormalTex", NormalTextureList[i]);
						UpdateMaterialPropertyBlock(materialPropertyBlock);
						renderer.SetPropertyBlock(materialPropertyBlock);
					}
				}
			}
		}
	}
}
