/*
 * Describes one tutorial step for a grid stage. It holds cell lists, arrows, hands, text boxes and
 * images, together with highlight, arrow and prohibit flags, start and clear conditions, a waiting
 * time and delays. Serialize and Deserialize wrap the virtual OnSerialize and OnDeserialize in a
 * single JSON object, so a subclass can add keys inside it. OnDeserialize reads keys in the same
 * sequence that OnSerialize writes them. Clone gives a copy with its own lists, and ApplyTemplate
 * copies only texts and sprite paths from another action.
 */
using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
public class StageTutorialAction
{
	/// <summary>
	/// GetSprite searches a path for this marker and drops everything up to and including it before
	/// calling Resources.Load.
	/// </summary>
	const string RESOURCES_FOLDER = "/Resources/";

	public string Id = string.Empty;
	public string TemplateId = string.Empty;
	public string Name = string.Empty;
	public string Description = string.Empty;

	public List<PointI> HighlightCells = new List<PointI>();
	public bool HighlightActionCount= false;

	public bool HighlightObjectiveGroup = false;

	public bool HighlightEraserButton = false;
	public bool HighlightScissorsButton = false;
	public bool HighlightHammerButton = false;

	public List<DirCell> Recommends = new List<DirCell>();

	public List<PointI> ControlCells = new List<PointI>();
	public bool ProhibitSwap = false;
	public bool ProhibitBurst = false;

	public List<DirCell> Arrows = new List<DirCell>();
	public bool ActionCountArrow = false;
	public bool EraserButtonArrow = false;
	public bool ScissorsButtonArrow = false;
	public bool HammerButtonArrow = false;

	public List<DirCell> Hands = new List<DirCell>();
	public List<PointI> AimTargetCells = new List<PointI>();

	public List<TextBox> TextBoxes = new List<TextBox>();
	public List<Image> Images = new List<Image>();

	/// <summary>
	/// Starts as None, which is also the fallback OnDeserialize passes when reading.
	/// </summary>
	public TutorialStartCondition StartCondition = TutorialStartCondition.None;
	/// <summary>
	/// Starts as Match, which is also the fallback OnDeserialize passes when reading.
	/// </summary>
	public TutorialClearCondition Condition = TutorialClearCondition.Match;

	public float WaitingTime = 0;
	public int WaitForScene = 0;

	public List<string> TemplateStages = new List<string>();

	public float DelayBefore = 0;
	public float DelayAfter = 0;

	///////////////////////////

	public virtual void Clear()
	{
		// Empties the highlight, control, arrow, hand, aim-target, text box, image and template
		// stage lists in place; strings, flags, conditions and delays keep their values.
		HighlightCells.Clear();
		ControlCells.Clear();
		Arrows.Clear();
		Hands.Clear();
		AimTargetCells.Clear();
		TextBoxes.Clear();
		Images.Clear();
		TemplateStages.Clear();
	}

	/// <summary>
	/// Copies field by field into a new action; its lists are new instances filled by AddRange, so
	/// adding to or removing from the clone's lists leaves this action's lists unchanged, and
	/// DirCell, TextBox and Image entries are structs copied by value.
	/// </summary>
	public StageTutorialAction Clone()
	{
		var a = new StageTutorialAction();
		a.Id = Id;
		a.TemplateId = TemplateId;
		a.Name = Name;
		a.Description = Description;
		a.HighlightCells.AddRange(HighlightCells);
		a.HighlightActionCount = HighlightActionCount;
		a.HighlightObjectiveGroup = HighlightObjectiveGroup;
		a.HighlightEraserButton = HighlightEraserButton;
		a.HighlightScissorsButton = HighlightScissorsButton;
		a.HighlightHammerButton = HighlightHammerButton;
		a.Recommends.AddRange(Recommends);
		a.ControlCells.AddRange(ControlCells);
		a.ProhibitSwap = ProhibitSwap;
		a.ProhibitBurst = ProhibitBurst;
		a.Arrows.AddRange(Arrows);
		a.ActionCountArrow = ActionCountArrow;
		a.EraserButtonArrow = EraserButtonArrow;
		a.ScissorsButtonArrow = ScissorsButtonArrow;
		a.HammerButtonArrow = HammerButtonArrow;
		a.Hands.AddRange(Hands);
		a.AimTargetCells.AddRange(AimTargetCells);
		a.TextBoxes.AddRange(TextBoxes);
		a.Images.AddRange(Images);
		a.StartCondition = StartCondition;
		a.Condition = Condition;
		a.WaitingTime = WaitingTime;
		a.WaitForScene = WaitForScene;
		a.TemplateStages.AddRange(TemplateStages);
		a.DelayBefore = DelayBefore;
		a.DelayAfter = DelayAfter;

		return a;
	}

	public bool HasTemplate()
	{
		return !TemplateId.IsNullOrEmpty();
	}

	/// <summary>
	/// Matches entries by index and takes only Text and SpritePath from t, keeping this action's
	/// sizes, positions and other fields; t must have at least as many text boxes and images as
	/// this action, since with two text boxes here and one in t the second pass indexes past the
	/// end of t.TextBoxes and the List indexer throws.
	/// </summary>
	public void ApplyTemplate(StageTutorialAction t)
	{
		for (int i = 0;i < TextBoxes.Count;i++)
		{
			// A List of structs hands out copies, so the element is read, changed and written back
			// to the same index; setting tb.Text alone would leave the list unchanged.
			var tb = TextBoxes[i];
			tb.Text = t.TextBoxes[i].Text;
			TextBoxes[i] = tb;
		}

		for (int i = 0;i < Images.Count;i++)
		{
			var img = Images[i];
			img.SpritePath = t.Images[i].SpritePath;
			Images[i] = img;
		}
	}

	/// <summary>
	/// A grid position plus an integer direction, written as a flat object with PositionX,
	/// PositionY and Direction, and read back with 0 as the fallback for each.
	/// </summary>
	public struct DirCell
	{
		public PointI Position;
		public int Direction;

		public DirCell(PointI pos, int dir) { Position = pos; Direction = dir; }

		public void Serialize(Newtonsoft.Json.JsonTextWriter w)
		{
			w.StartObject();
			w.Property("PositionX", Position.x);
			w.Property("PositionY", Position.y);
			w.Property("Direction", Direction);
			w.EndObject();
		}

		public void Deserialize(Newtonsoft.Json.JsonTextReader r)
		{
			r.StartObject();
			r.TryProperty("PositionX", out Position.x, 0);
			r.TryProperty("PositionY", out Position.y, 0);
			r.TryProperty("Direction", out Direction, 0);
			r.EndObject();
		}
	}

	/// <summary>
	/// Text with a size and position as float pairs; on reading, the fallbacks passed are 1 for
	/// each size axis and 0 for each position axis.
	/// </summary>
	public struct TextBox
	{
		public string Text;
		public PointF Size;
		public PointF Position;

		public TextBox(string text, PointF size, PointF position) { Text = text; Size = size; Position = position; }

		public void Serialize(Newtonsoft.Json.JsonTextWriter w)
		{
			w.StartObject();
			w.Property("Text", Text);
			w.Property("SizeX", Size.x);
			w.Property("SizeY", Size.y);
			w.Property("PositionX", Position.x);
			w.Property("PositionY", Position.y);
			w.End();
		}

		public void Deserialize(Newtonsoft.Json.JsonTextReader r)
		{
			r.StartObject();
			r.TryProperty("Text", out Text, string.Empty);
			r.TryProperty("SizeX", out Size.x, 1);
			r.TryProperty("SizeY", out Size.y, 1);
			r.TryProperty("PositionX", out Position.x, 0);
			r.TryProperty("PositionY", out Position.y, 0);
			r.EndObject();
		}
	}

	/// <summary>
	/// Same keys and fallbacks as TextBox, with SpritePath in place of Text.
	/// </summary>
	public struct Image
	{
		public string SpritePath;
		public PointF Size;
		public PointF Position;

		public Image(string spritePath, PointF size, PointF position) { SpritePath = spritePath; Size = size; Position = position; }

		public void Serialize(Newtonsoft.Json.JsonTextWriter w)
		{
			w.StartObject();
			w.Property("SpritePath", SpritePath);
			w.Property("SizeX", Size.x);
			w.Property("SizeY", Size.y);
			w.Property("PositionX", Position.x);
			w.Property("PositionY", Position.y);
			w.End();
		}

		public void Deserialize(Newtonsoft.Json.JsonTextReader r)
		{
			r.StartObject();
			r.TryProperty("SpritePath", out SpritePath, string.Empty);
			r.TryProperty("SizeX", out Size.x, 1);
			r.TryProperty("SizeY", out Size.y, 1);
			r.TryProperty("PositionX", out Position.x, 0);
			r.TryProperty("PositionY", out Position.y, 0);
			r.EndObject();
		}
	}

	/// <summary>
	/// Turns a file path into a Resources.Load key by keeping only what follows the first
	/// "/Resources/" and cutting at the first dot, so "Assets/Resources/Tutorial/hand.png" becomes
	/// "Tutorial/hand". It returns null for a null or empty path, for a path without the marker, or
	/// when Resources.Load finds no sprite.
	/// </summary>
	public Sprite GetSprite(string path)
	{
		if(path.IsNullOrEmpty())
			return null;

		int idx = path.IndexOf(RESOURCES_FOLDER);
		if (idx < 0)
			return null;
		path = path.Substring(idx + RESOURCES_FOLDER.Length);

		// IndexOf finds the first dot anywhere in the remainder and everything from it on is
		// dropped; a path with no dot goes to Resources.Load as it is.
		int extensionidx = path.IndexOf(".");
		if (extensionidx != -1)
			path = path.Substring(0, extensionidx);

		var sprite = Resources.Load<Sprite>(path);
		return sprite;
	}

	/////////////////////////

	public void Serialize(Newtonsoft.Json.JsonTextWriter w)
	{
		// The object is opened and closed here so that OnSerialize and any override write only
		// properties; an override that calls base.OnSerialize adds its keys to this same object.
		w.StartObject();
		OnSerialize(w);
		w.EndObject();
	}

	/// <summary>
	/// A few keys differ from field names: Condition is written as "TutorialClearCondition",
	/// StartCondition as "TutorialStartCondition" and TemplateStages as "TemplateStageIds". Struct
	/// lists become arrays of nested objects through each element's Serialize.
	/// </summary>
	protected virtual void OnSerialize(Newtonsoft.Json.JsonTextWriter w)
	{
		w.Property("Id", Id);
		w.Property("TemplateId", TemplateId);
		w.Property("Name", Name);
		w.Property("Description", Description);

		w.Property("HighlightCells", HighlightCells);
		w.Property("HighlightActionCount", HighlightActionCount);
		w.Property("HighlightEraserButton", HighlightEraserButton);
		w.Property("HighlightScissorsButton", HighlightScissorsButton);
		w.Property("HighlightHammerButton", HighlightHammerButton);
		
		w.StartArrayProperty("Arrows");
			foreach (var a in Arrows)
			{
				a.Serialize(w);
			}
		w.End();

		w.StartArrayProperty("TextBoxes");
		foreach (var a in TextBoxes)
		{
			a.Serialize(w);
		}
		w.End();

		w.StartArrayProperty("Images");
		foreach (var a in Images)
		{
			a.Serialize(w);
		}
		w.End();

		w.PropertyEnumInt<TutorialClearCondition>("TutorialClearCondition", Condition);
		w.Property("HighlightObjectiveGroup", HighlightObjectiveGroup);
		w.Property("TemplateStageIds", TemplateStages);
		w.Property("ActionCountArrow", ActionCountArrow);
		w.Property("EraserButtonArrow", EraserButtonArrow);
		w.Property("ScissorsButtonArrow", ScissorsButtonArrow);
		w.Property("HammerButtonArrow", HammerButtonArrow);
		w.Property("AimTargetCells", AimTargetCells);
		w.Property("ProhibitSwap", ProhibitSwap);
		w.Property("ProhibitBurst", ProhibitBurst);
		w.Property("ControlCells", ControlCells);
		w.Property("WaitingTime", WaitingTime);
		w.Property("WaitForScene", WaitForScene);
		w.Property("DelayBefore", DelayBefore);
		w.Property("DelayAfter", DelayAfter);
		
		w.StartArrayProperty("Recommends");
		foreach (var a in Recommends)
		{
			a.Serialize(w);
		}
		w.End();

		w.StartArrayProperty("Hands");
		foreach (var a in Hands)
		{
			a.Serialize(w);
		}
		w.End();

		w.PropertyEnumInt<TutorialStartCondition>("TutorialStartCondition", StartCondition);
	}

	public void Deserialize(Newtonsoft.Json.JsonTextReader r)
	{
		r.StartObject();
		OnDeserialize(r);
		r.EndObject();
	}

	/// <summary>
	/// Scalars use TryProperty with an explicit fallback. A list is cleared and refilled only when
	/// its key is found, so a missing key leaves whatever the list already held.
	/// </summary>
	protected virtual void OnDeserialize(Newtonsoft.Json.JsonTextReader r)
	{
		r.TryProperty("Id", out Id, string.Empty);
		r.TryProperty("TemplateId", out TemplateId, string.Empty);
		r.TryProperty("Name", out Name, string.Empty);
		r.TryProperty("Description", out Description, string.Empty);

		if (r.TryPropertyName("HighlightCells"))
		{
			HighlightCells.Clear();
			r.StartArray();
			// Reads one point per pass until TryEndArray reports the end, so an empty array leaves
			// the list empty after the Clear above.
			while (!r.TryEndArray())
			{
				PointI p;
				r.Object(out p);
				HighlightCells.Add(p);
			}
		}
		r.TryProperty("HighlightActionCount", out HighlightActionCount, false);
		r.TryProperty("HighlightEraserButton", out HighlightEraserButton, false);
		r.TryProperty("HighlightScissorsButton", out HighlightScissorsButton, false);
		r.TryProperty("HighlightHammerButton", out HighlightHammerButton, false);
		
		if (r.TryPropertyName("Arrows"))
		{
			Arrows.Clear();
			r.StartArray();
			while (!r.TryEndArray())
			{
				// DirCell is a struct, so Deserialize fills this local, and only the filled copy
				// is added to the list.
				var a = new DirCell();
				a.Deserialize(r);
				Arrows.Add(a);
			}
		}

		if (r.TryPropertyName("TextBoxes"))
		{
			TextBoxes.Clear();
			r.StartArray();
			while (!r.TryEndArray())
			{
				var a = new TextBox();
				a.Deserialize(r);
				TextBoxes.Add(a);
			}
		}

		if (r.TryPropertyName("Images"))
		{
			Images.Clear();
			r.StartArray();
			while (!r.TryEndArray())
			{
				var a = new Image();
				a.Deserialize(r);
				Images.Add(a);
			}
		}


		r.TryPropertyEnumInt<TutorialClearCondition>("TutorialClearCondition", out Condition, TutorialClearCondition.Match);
		r.TryProperty("HighlightObjectiveGroup", out HighlightObjectiveGroup, false);
		// Unlike the lists above, TemplateStages is handed straight to r.Property instead of being
		// cleared and refilled here.
		r.Property("TemplateStageIds", TemplateStages);
		r.TryProperty("ActionCountArrow", out ActionCountArrow, false);
		r.TryProperty("EraserButtonArrow", out EraserButtonArrow, false);
		r.TryProperty("ScissorsButtonArrow", out ScissorsButtonArrow, false);
		r.TryProperty("HammerButtonArrow", out HammerButtonArrow, false);
		if (r.TryPropertyName("AimTargetCells"))
		{
			AimTargetCells.Clear();
			r.StartArray();
			while (!r.TryEndArray())
			{
				PointI p;
				r.Object(out p);
				AimTargetCells.Add(p);
			}
		}
		r.TryProperty("ProhibitSwap", out ProhibitSwap, false);
		r.TryProperty("ProhibitBurst", out ProhibitBurst, false);
		if (r.TryPropertyName("ControlCells"))
		{
			ControlCells.Clear();
			r.StartArray();
			while (!r.TryEndArray())
			{
				PointI p;
				r.Object(out p);
				ControlCells.Add(p);
			}
		}
		r.TryProperty("WaitingTime", out WaitingTime, 0);
		r.TryProperty("WaitForScene", out WaitForScene, 0);
		r.TryProperty("DelayBefore", out DelayBefore, 0);
		r.TryProperty("DelayAfter", out DelayAfter, 0);

		if (r.TryPropertyName("Recommends"))
		{
			Recommends.Clear();
			r.StartArray();
			while (!r.TryEndArray())
			{
				var a = new DirCell();
				a.Deserialize(r);
				Recommends.Add(a);
			}
		}
		if (r.TryPropertyName("Hands"))
		{
			Hands.Clear();
			r.StartArray();
			while (!r.TryEndArray())
			{
				var a = new DirCell();
				a.Deserialize(r);
				Hands.Add(a);
			}
		}

		r.TryPropertyEnumInt<TutorialStartCondition>("TutorialStartCondition", out StartCondition, TutorialStartCondition.None);
	}
}
}
