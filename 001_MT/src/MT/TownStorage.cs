/*
 * Writes a TownWorld to a JSON file and reads it back using a streaming JSON writer and reader
 * rather than object serialization. Save emits one root object holding Camera, ScreenBorder and
 * GridMap sections, followed by arrays keyed Floor, UnderProp, Prop and Character. Load walks the
 * same keys in the same order and fills the given TownWorld in place, clearing its lists before
 * refilling them. Every Serialize helper has a Deserialize twin, so adding, removing or reordering
 * a field on one side must be mirrored on the other or later reads will fail. Load reports failure
 * as false, while a failing save surfaces as an exception.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Melvezo;

namespace MT
{
	public class TownStorage
	{
		public TownStorage() { }

		/// <summary>
		/// Returns whatever SaveImpl returned and logs the outcome. An exception from opening the
		/// file or writing JSON is not caught here and passes straight to the caller.
		/// </summary>
		public static bool Save(string filePath, TownWorld townWorld)
		{
			bool result = SaveImpl(filePath, townWorld);
			if (result)
			{
				UnityEngine.Debug.Log("Export successful!");
				return result;
			}

			UnityEngine.Debug.Log("Failed to export.");
			return result;
		}

		public static bool Load(string filePath, TownWorld townWorld)
		{
			// A null world fails at once, without reading the file or logging anything.
			if (townWorld == null)
			{
				return false;
			}

			if (LoadImpl(filePath, townWorld) == false)
			{
				Debug.LogError("TownStorage load FAILED.");
			}

			return LoadImpl(filePath, townWorld);
		}

		/// <summary>
		/// Returns true once the writer has been disposed. The method has no false path; any
		/// failure while writing shows up only as a thrown exception.
		/// </summary>
		static bool SaveImpl(string filePath, TownWorld townWorld)
		{
			using (var w = new JsonTextWriter(new StreamWriter(filePath)))
			{
				Serialize(w, townWorld);
				w.Close();
			}

			return true;
		}

		/// <summary>
		/// The section order here is the order the reader expects. Deserialize reads Camera,
		/// ScreenBorder, GridMap, then Floor, UnderProp, Prop and Character, and cannot skip ahead.
		/// </summary>
		static void Serialize(JsonTextWriter w, TownWorld townWorld)
		{
			w.StartObject();
			SerializeCamera(w, townWorld.MainCameraInfo);
			SerializeScreenBorder(w, townWorld.ScreenBorderInfo);
			SerializeGridMap(w, townWorld.GridMapInfo);
			SerializeTownSpriteList(w, MT.Common.TownViewType.Floor      , townWorld.FloorList     );
			SerializeTownSpriteList(w, MT.Common.TownViewType.UnderProp  , townWorld.UnderPropList );
			SerializeTownSpriteList(w, MT.Common.TownViewType.Prop       , townWorld.PropList      );
			SerializeTownCharacterList(w, MT.Common.TownViewType.Character, townWorld.CharacterList);
			w.End();
		}

		static void SerializeCamera(JsonTextWriter w, TownWorld.MainCamera mainCameraInfo)
		{
			w.StartObjectProperty("Camera");
			w.Property("Position"           , mainCameraInfo.Position           );
			w.Property("Rotation"           , mainCameraInfo.Rotation           );
			w.Property("OrthographicSize"   , mainCameraInfo.OrthographicSize   );
			w.End();
		}

		static void SerializeScreenBorder(JsonTextWriter w, TownWorld.ScreenBorder screenBorderInfo)
		{
			w.StartObjectProperty("ScreenBorder");
			w.Property("Position"           , screenBorderInfo.Position           );
			w.Property("Size"               , screenBorderInfo.Size               );
			w.End();
		}

		static void SerializeGridMap(JsonTextWriter w, TownWorld.GridMapData gridMapInfo)
		{
			w.StartObjectProperty("GridMap");
			w.Property("XLength"           , gridMapInfo.XLength           );
			w.Property("YLength"           , gridMapInfo.YLength           );
			w.Property("CellInfo"         , gridMapInfo.CellInfo           );
			w.End();
		}

		/// <summary>
		/// The array key is the enum member name from ToString, and the loader looks up the same
		/// name. Renaming a TownViewType member therefore stops existing files from loading.
		/// </summary>
		static void SerializeTownSpriteList(JsonTextWriter w, MT.Common.TownViewType viewType, List<TownSprite> townSpriteList)
		{
			w.StartArrayProperty(viewType.ToString());
			foreach(TownSprite townSprite in townSpriteList)
			{
				w.StartObject();
				// Each array element is a single flat object: the common sprite fields come first,
				// then the prop fields in the same object, with no nesting between them.
				SerializeTownSprite(w, townSprite);
				SerializePropData(w, townSprite);
				w.End();
			}
			w.End();
		}

		static void SerializeTownSprite(JsonTextWriter w, TownSprite townSprite)
		{
			w.Property("Name"                , townSprite.Name                );
			w.Property("ResourceName"        , townSprite.ResourceName        );
			w.Property("SortingLayer"        , townSprite.SortingLayer        );
			w.Property("SortingOrder"        , townSprite.SortingOrder        );
			w.Property("SpriteSortingOrder"  , townSprite.SpriteSortingOrder  );
			w.Property("FlipX"               , townSprite.FlipX               );
			w.Property("FlipY"               , townSprite.FlipY               );
			w.Property("IsActive"            , townSprite.IsActive            );
			// ChildPrefabInfos is always written, even when the list is empty, but the reader
			// treats it as optional.
			SerializeChildPrefabInfos(w, townSprite.ChildPrefabInfos);
			w.StartObjectProperty("Transform");
			SerializeTransform(w, townSprite);
			w.End();
		}

		/// <summary>
		/// Size and Bottom are written as nested objects with X and Y keys via SerializePointI. The
		/// remaining values go through the writer's Property and PropertyEnum helpers.
		/// </summary>
		static void SerializePropData(JsonTextWriter w, TownSprite townSprite)
		{
			w.Property("IsMovable"             , townSprite.IsMovable             );
			w.PropertyName("Size");
			SerializePointI(w, townSprite.Size);			
			w.PropertyName("Bottom");
			SerializePointI(w, townSprite.Bottom);
			w.Property("Offset"                , townSprite.Offset                );
			w.Property("AncillaryOrder"        , townSprite.AncillaryOrder        );
			w.Property("ConnectedMap"      	   , townSprite.ConnectedMap          );
			w.PropertyEnum("IndicatorType"     , townSprite.IndicatorType         );
		}

		static void SerializeChildPrefabInfos(JsonTextWriter w, List<TownSprite.ChildPrefabInfo> infos)
		{
			w.StartArrayProperty("ChildPrefabInfos");
			foreach (var info in infos)
			{
				w.StartObject();
				w.Property("Path", info.Path);
				w.Property("Position", info.Position);
				w.Property("Rotation", info.Rotation);
				w.Property("Scale", info.Scale);
				w.End();
			}
			w.End();
		}

		static void SerializeTownCharacterList(JsonTextWriter w, MT.Common.TownViewType viewType, List<TownCharacter> townCharacterList)
		{
			w.StartArrayProperty(viewType.ToString());
			foreach (TownCharacter townCharacter in townCharacterList)
			{
				w.StartObject();
				SerializeTownCharacter(w, townCharacter);
				w.End();
			}
			w.End();
		}

		static void SerializeTownCharacter(JsonTextWriter w, TownCharacter townCharacter)
		{
			w.Property("Name"                , townCharacter.Name                );
			w.Property("FlipX"               , townCharacter.FlipX               );
			w.StartObjectProperty("Transform");
			SerializeTransform(w, townCharacter);
			w.End();
		}
		
		/// <summary>
		/// Takes the TownObject base type so that sprites and characters share one Transform layout
		/// of Position, Rotation and Scale.
		/// </summary>
		static void SerializeTransform(JsonTextWriter w, TownObject viewObject)
		{
			w.Property("Position"            , viewObject.Position               );
			w.Property("Rotation"            , viewObject.Rotation               );
			w.Property("Scale"               , viewObject.Scale                  );
		}

		static void SerializePointI(JsonTextWriter w, PointI point)
		{
			w.StartObject();
			w.Property("X"                   , point.x              );
			w.Property("Y"                   , point.y              );
			w.End();
		}

		/// <summary>
		/// Missing or empty text returns false before any parsing starts. Any exception thrown
		/// while reading, such as a key out of order or a wrong token type, is logged and turned
		/// into false. The world may be left partly filled when that happens, because the earlier
		/// sections have already been written into it.
		/// </summary>
		static bool LoadImpl(string filePath, TownWorld townWorld)
		{
			string jsonString = ResourcesEx.LoadText(filePath, null);
			if (jsonString.IsNullOrEmpty())
			{
				return false;
			}

			using (StringReader sReader = new StringReader(jsonString))
			using (var r = new JsonTextReader(sReader))
			{
				try
				{
					r.Read();  // This line is Required to read first '{'.
					Deserialize(r, townWorld);
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Reads in exactly the order Serialize writes. Because the reader is forward-only, a
		/// section out of place throws and ends the load.
		/// </summary>
		static void Deserialize(JsonTextReader r, TownWorld townWorld)
		{
			r.StartObject();
			DeserializeCamera(r, out townWorld.MainCameraInfo);
			DeserializeScreenBorder(r, out townWorld.ScreenBorderInfo);
			DeserializeGridMap(r, out townWorld.GridMapInfo);
			DeserializeTownSpriteList(r, MT.Common.TownViewType.Floor , townWorld);
			DeserializeTownSpriteList(r, MT.Common.TownViewType.UnderProp, townWorld);
			DeserializeTownSpriteList(r, MT.Common.TownViewType.Prop , townWorld);
			DeserializeTownCharacterList(r, MT.Common.TownViewType.Character, townWorld);
			r.EndObject();
		}

		static void DeserializeCamera(JsonTextReader r, out TownWorld.MainCamera mainCameraInfo)
		{
			// These are the same fallback values passed to TryProperty below: zero position, no
			// rotation and an orthographic size of 3.
			mainCameraInfo.Position				= Vector3.zero;
			mainCameraInfo.Rotation				= Quaternion.identity;
			mainCameraInfo.OrthographicSize		= 3.0f;
			r.PropertyName("Camera");
			r.StartObject();
			r.TryProperty("Position"			, out mainCameraInfo.Position			, Vector3.zero	 );
			r.TryProperty("Rotation"			, out mainCameraInfo.Rotation			, Quaternion.identity);
			r.TryProperty("OrthographicSize"	, out mainCameraInfo.OrthographicSize	, 3.0f		 );
			r.EndObject();
		}

		static void DeserializeScreenBorder(JsonTextReader r, out TownWorld.ScreenBorder screenBorderInfo)
		{
			screenBorderInfo.Position				= Vector3.zero;
			screenBorderInfo.Size					= Vector2.one;
			r.PropertyName("ScreenBorder");
			r.StartObject();
			r.TryProperty("Position"			, out screenBorderInfo.Position	, Vector3.zero );
			r.TryProperty("Size"				, out screenBorderInfo.Size		, Vector2.one  );
			r.EndObject();
		}

		static void DeserializeGridMap(JsonTextReader r, out TownWorld.GridMapData gridMapInfo)
		{
			// The grid starts empty, 0 by 0 with no cells, and is then filled from the file.
			gridMapInfo.XLength		= 0;
			gridMapInfo.YLength		= 0;
			gridMapInfo.CellInfo	= new List<bool>();

			r.PropertyName("GridMap");
			r.StartObject();
			r.TryProperty("XLength"		, out gridMapInfo.XLength		, 0);
			r.TryProperty("YLength"		, out gridMapInfo.YLength		, 0);

			r.PropertyName("CellInfo");
			r.StartArray();
			// Each iteration unboxes the current token as a bool and advances. A non-boolean or
			// null entry throws, which LoadImpl catches. The number of cells comes from the array
			// length and is not checked against XLength and YLength.
			while (r.TryEndArray() == false)
			{
				gridMapInfo.CellInfo.Add((bool)r.Value);
				r.Read();
			}

			r.EndObject();
		}

		static void DeserializeTownSpriteList(JsonTextReader r, MT.Common.TownViewType viewType, TownWorld townWorld)
		{
			List<TownSprite> townSpriteList;
			// Maps the view type to the world's matching list. Any other type, such as Character,
			// returns without consuming anything from the reader.
			switch (viewType)
			{
			case MT.Common.TownViewType.Floor: townSpriteList = townWorld.FloorList; break;
			case MT.Common.TownViewType.Prop: townSpriteList = townWorld.PropList; break;
			case MT.Common.TownViewType.UnderProp: townSpriteList = townWorld.UnderPropList; break;
			default: return;
			}
			// Clearing first means a load replaces the list's contents instead of appending to
			// them.
			townSpriteList.Clear();
			r.PropertyName(viewType.ToString());
			r.StartArray();
			while (r.TryEndArray() == false)
			{
				// Each sprite is built with the world's Atlases before its fields are read.
				TownSprite townSprite = new TownSprite(townWorld.Atlases);
				r.StartObject();
				DeserializeTownSprite(r, townSprite);
				DeserializePropData(r, townSprite);
				r.EndObject();					
				townSpriteList.Add(townSprite);
			}
		}

		static void DeserializeTownSprite(JsonTextReader r, TownSprite townSprite)
		{
			r.Property("Name"                , out townSprite.Name                );
			r.Property("ResourceName"        , out townSprite.ResourceName        );
			r.Property("SortingLayer"        , out townSprite.SortingLayer        );
			r.Property("SortingOrder"        , out townSprite.SortingOrder        );
			r.Property("SpriteSortingOrder"  , out townSprite.SpriteSortingOrder  );
			r.Property("FlipX"               , out townSprite.FlipX               );
			r.Property("FlipY"               , out townSprite.FlipY               );
			r.Property("IsActive"            , out townSprite.IsActive            );
			// Files without this key keep the sprite's existing ChildPrefabInfos and go straight
			// on to Transform.
			if (r.CheckPropertyName("ChildPrefabInfos"))
			{
				DeserializeChildPrefabInfos(r, townSprite.ChildPrefabInfos);
			}
			r.PropertyName("Transform");
			DeserializeTransform(r, townSprite);
		}

		static void DeserializePropData(JsonTextReader r, TownSprite townSprite)
		{
			// IsMovable, Size, Bottom, Offset and AncillaryOrder are required and read in write
			// order. ConnectedMap falls back to null and IndicatorType to Top when absent.
			r.Property("IsMovable"         , out townSprite.IsMovable               );
			r.PropertyName("Size");
			DeserializePointI(r, out townSprite.Size);
			r.PropertyName("Bottom");
			DeserializePointI(r, out townSprite.Bottom);
			r.Property("Offset"            , out townSprite.Offset                  );
			r.Property("AncillaryOrder"    , out townSprite.AncillaryOrder          );
			r.TryProperty("ConnectedMap"   , out townSprite.ConnectedMap, null      );
			r.TryPropertyEnum("IndicatorType", out townSprite.IndicatorType, TownPortalModule.IndicatorType.Top);
		}

		static void DeserializeChildPrefabInfos(JsonTextReader r, List<TownSprite.ChildPrefabInfo> infos)
		{
			// Clearing first means the list holds only the entries from the file.
			infos.Clear();

			r.PropertyName("ChildPrefabInfos");
			r.StartArray();
			while (r.TryEndArray() == false)
			{
				TownSprite.ChildPrefabInfo info;
				info = new TownSprite.ChildPrefabInfo();
				r.StartObject();
				r.Property("Path", out info.Path);
				r.Property("Position", out info.Position);
				r.Property("Rotation", out info.Rotation);
				r.Property("Scale", out info.Scale);
				r.EndObject();
				infos.Add(info);
			}
		}

		static void DeserializeTownCharacterList(JsonTextReader r, MT.Common.TownViewType viewType, TownWorld townWorld)
		{
			// The character list is replaced rather than appended to, matching how the sprite
			// lists are handled.
			townWorld.CharacterList.Clear();
			r.PropertyName(viewType.ToString());
			r.StartArray();
			while (r.TryEndArray() == false)
			{
				TownCharacter townCharacter = new TownCharacter();
				r.StartObject();
				DeserializeTownCharacter(r, townCharacter);
				r.EndObject();					
				townWorld.CharacterList.Add(townCharacter);
			}
		}

		static void DeserializeTownCharacter(JsonTextReader r, TownCharacter townCharacter)
		{
			r.Property("Name"                , out townCharacter.Name                );
			r.Property("FlipX"               , out townCharacter.FlipX               );
			r.PropertyName("Transform");
			DeserializeTransform(r, townCharacter);
		}

		/// <summary>
		/// Each transform key has a fallback: Position defaults to zero, Rotation to identity and
		/// Scale to one.
		/// </summary>
		static void DeserializeTransform(JsonTextReader r, TownObject townObjectData)
		{
			r.StartObject();
			r.TryProperty("Position"            , out townObjectData.Position               , Vector3.zero);
			r.TryProperty("Rotation"            , out townObjectData.Rotation               , Quaternion.identity);
			r.TryProperty("Scale"               , out townObjectData.Scale                  , Vector3.one);
			r.EndObject();
		}

		/// <summary>
		/// A missing X or Y reads as -1. For example, {"X": 4} yields the point (4, -1).
		/// </summary>
		static void DeserializePointI(JsonTextReader r, out PointI outValue)
		{
			r.StartObject();
			r.TryProperty("X"                   , out outValue.x                            , -1);
			r.TryProperty("Y"                   , out outValue.y                            , -1);
			r.EndObject();
		}
	}
}
