/*
 * Holds a plain-data snapshot of a town scene: camera, screen border, grid walkability, three
 * sprite layers and characters. Extract methods read it from scene objects and Apply methods
 * rebuild scene objects from it. Each part has its own Extract/Apply pair. The atlas dictionary
 * given to the constructor is handed to every TownSprite created during extraction.
 */
using System.Collections.Generic;
using Melvezo;
using MT.Common;
using MT.Model;
using UnityEngine;
using UnityEngine.U2D;

namespace MT {

public class TownWorld {
	// MainCamera
	public MainCamera MainCameraInfo;
	/// <summary>
	/// Holds local position and rotation, not world values.
	/// </summary>
	public struct MainCamera {
		public Vector3 Position;
		public Quaternion Rotation;
		public float OrthographicSize;
	}

	// ScreenBorder
	public ScreenBorder ScreenBorderInfo;
	public struct ScreenBorder {
		public Vector3 Position;
		public Vector2 Size;
	}
	
	// GridMap
	public GridMapData GridMapInfo;
	/// <summary>
	/// CellInfo is flattened in Cells.RawList order; ApplyGridMapInfo reads it back by the same
	/// index.
	/// </summary>
	public struct GridMapData {
		public int XLength, YLength;
		public List<bool> CellInfo;
	}

	// TownSprite
	public List<TownSprite> FloorList = new List<TownSprite>();
	public List<TownSprite> UnderPropList = new List<TownSprite>();
	public List<TownSprite> PropList = new List<TownSprite>();
	public Dictionary<string , SpriteAtlas> Atlases;

	// TownCharacter
	public List<TownCharacter> CharacterList = new List<TownCharacter>();

	public TownWorld(Dictionary<string , SpriteAtlas> atlases) {
		Atlases = atlases;
	}
	
	public void ExtractMainCameraInfo(GameObject mainCamera) {
		MainCameraInfo.Position = mainCamera.transform.localPosition;
		MainCameraInfo.Rotation = mainCamera.transform.localRotation;
		MainCameraInfo.OrthographicSize = mainCamera.GetComponent<Camera>().orthographicSize;
	}
	
	public void ExtractScreenBorderInfo(GameObject screenBorder) {
		RectTransform rt = screenBorder.GetComponent<RectTransform>();
		ScreenBorderInfo.Position = rt.localPosition;
		ScreenBorderInfo.Size = rt.sizeDelta;
	}
	
	public void ExtractGridMapInfo(GridMap gridMap) {
		GridMapInfo.XLength = gridMap.Cells.Width;
		GridMapInfo.YLength = gridMap.Cells.Height;
		GridMapInfo.CellInfo = new List<bool>();
		foreach (GridMap.Cell cell in gridMap.Cells.RawList)
			GridMapInfo.CellInfo.Add(cell.IsMovable);
	}
	
	/// <summary>
	/// Replaces the chosen layer's list with one entry per direct child; an unknown view type logs
	/// an error and fills a throwaway list, so no stored list changes.
	/// </summary>
	public void ExtractTownSprite(GameObject viewObject, TownViewType viewType) {
		List<TownSprite> list;
		switch (viewType) {
			case TownViewType.Floor:     list = FloorList;     break;
			case TownViewType.UnderProp: list = UnderPropList; break;
			case TownViewType.Prop:      list = PropList;      break;
			default:                     list = new List<TownSprite>(); Debug.LogError("Unexpected view type: " + viewType); break;
		}
		list.Clear();
		foreach (Transform child in viewObject.transform) {
			TownSprite townSprite = new TownSprite(Atlases);
			townSprite.ExtractData(child.gameObject);
			townSprite.ExtractPropData(child.GetComponent<Prop>());
			list.Add(townSprite);
		}
	}

	public void ExtractTownCharacter(GameObject viewObject) {
		CharacterList.Clear();
		foreach (Transform child in viewObject.transform) {

			// Children whose name finds no spine character are skipped.
			CompositeSpineCharacter spineScript = TownEditorManager.FindSpineCharacter(child.name);
			if (spineScript == null)
				continue;

			TownCharacter character = new TownCharacter();
			character.ExtractData(spineScript);
			CharacterList.Add(character);
		}
	}
	
	public void ApplyMainCameraInfo(GameObject gameObject) {
		gameObject.transform.localPosition = MainCameraInfo.Position;
		gameObject.transform.localRotation = MainCameraInfo.Rotation;
		gameObject.GetComponent<Camera>().orthographicSize = MainCameraInfo.OrthographicSize;
	}
	
	public void ApplyScreenBorderInfo(GameObject gameObject) {
		RectTransform rt = gameObject.GetComponent<RectTransform>();
		rt.localPosition = ScreenBorderInfo.Position;
		rt.sizeDelta = ScreenBorderInfo.Size;
	}
	
	public void ApplyGridMapInfo(GridMap gridMap) {
		// Rebuilds the grid at the saved size, then copies walkability by index; CellInfo needs at
		// least Cells.Count entries in extraction order.
		gridMap.Initialize(new PointI(GridMapInfo.XLength, GridMapInfo.YLength));
		for (int i = 0; i < gridMap.Cells.Count; ++i)
			gridMap.Cells.RawList[i].IsMovable = GridMapInfo.CellInfo[i];
	}

	/// <summary>
	/// Returns the created transforms in list order; an unknown view type logs an error and creates
	/// nothing.
	/// </summary>
	public List<Transform> ApplyTownSprite(GameObject viewObject, TownViewType viewType, string regionId = null , string map = null) {
		List<Transform> createTransform = new List<Transform>();
		List<TownSprite> list;
		switch (viewType) {
			case TownViewType.Floor:     list = FloorList;     break;
			case TownViewType.UnderProp: list = UnderPropList; break;
			case TownViewType.Prop:      list = PropList;      break;
			default:                     list = new List<TownSprite>(); Debug.LogError("Unexpected view type: " + viewType); break;
		}
		foreach (TownSprite townSprite in list) {
			GameObject spriteObject = (GameObject)townSprite.CreateObject(viewObject);
			Prop propScript = spriteObject.GetComponent<Prop>();
			townSprite.ApplyPropData(propScript);
			// Only objects that are active after ApplyPropData are registered in the grid.
			if (true == spriteObject.activeSelf) {
				GridMap.AddSpriteGridInfo(viewType, propScript);
			}

			// A collider is added only when the prop has an active interaction id for the given
			// region and map; null region and map are passed straight through.
			if (StringExtMethod.IsNullOrEmpty(propScript.FindActivePropInteractionId(regionId , map)) == false) {
				spriteObject.AddComponent<PolygonCollider2D>();
			}

			createTransform.Add(spriteObject.transform);
		}
		return createTransform;
	}

	/// <summary>
	/// Creates every stored character and registers each one with TownEditorManager by name.
	/// </summary>
	public void ApplyTownCharacter(GameObject viewObject) {
		foreach (TownCharacter character in CharacterList) {
			CompositeSpineCharacter compositeSpine = (CompositeSpineCharacter)character.CreateObject(viewObject);
			TownEditorManager.AddNewTownCharacter(character.Name, compositeSpine);
		}
	}

	/// <summary>
	/// Returns without creating anything when no CharacterViewModule exists, and creates only the
	/// characters unlocked for the region.
	/// </summary>
	public void ApplyTownCharacter(GameObject viewObject, string regionId) {
		CharacterViewModule characterViewModule = GameSystem.FindModule<CharacterViewModule>();
		if (characterViewModule == null)
			return;

		foreach (TownCharacter character in CharacterList) {
			if (StoryStorage.CheckCharacterUnlocked(regionId, character.Name) == false)
				continue;

			CompositeSpineCharacter compositeSpine = (CompositeSpineCharacter)character.CreateObject(viewObject);
			characterViewModule.CreateCharacter(character.Name, compositeSpine);
		}
	}
}

} // namespace MT
