/*
 * Holds a tutorial as an ordered list of StageTutorialAction steps, with a list of stage ids and a
 * TurnOver flag, plus static tables naming the start and clear conditions and the four grid
 * directions. Clone and Clear go through each action's own Clone and Clear. The JSON form is one
 * object whose "Actions" array holds one object per action.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
public class StageTutorialInfo
{
	public bool TurnOver;
	public List<string> ClearedStageId = new List<string>();
	public List<StageTutorialAction> Actions = new List<StageTutorialAction>();

	public static readonly string[] START_CONDITIONS =
	{
		TutorialStartCondition.None.ToString(),
		TutorialStartCondition.PlayableColorObjectiveNotExist.ToString(),
	};

	public static readonly string[] CLEAR_CONDITIONS =
	{
		TutorialClearCondition.Match.ToString(),
		TutorialClearCondition.Touch.ToString(),
		TutorialClearCondition.SelectEraser.ToString(),
		TutorialClearCondition.UseEraser.ToString(),
		TutorialClearCondition.Waiting.ToString(),
		TutorialClearCondition.SelectScissors.ToString(),
		TutorialClearCondition.SelectHammer.ToString(),
		TutorialClearCondition.UseScissors.ToString(),
		TutorialClearCondition.UseHammer.ToString(),
	};

	/// <summary>
	/// Index-aligned with DIRECTIONS: the word at index i labels the vector at index i.
	/// </summary>
	public static readonly string[] DIRECTION_WORDS =
	{
		"TOP",
		"BOTTOM",
		"RIGHT",
		"LEFT",
	};

	public static readonly PointI[] DIRECTIONS =
	{
		PointI.Top,
		PointI.Bottom,
		PointI.Right,
		PointI.Left,
	};

	/// <summary>
	/// Puts NONE paired with PointI.Zero at index 0, so index i here equals index i-1 in the arrays
	/// without a center.
	/// </summary>
	public static readonly string[] DIRECTION_WORDS_WITH_CENTER =
	{
		"NONE",
		"TOP",
		"BOTTOM",
		"RIGHT",
		"LEFT",
	};

	public static readonly PointI[] DIRECTIONS_WITH_CENTER =
	{
		PointI.Zero,
		PointI.Top,
		PointI.Bottom,
		PointI.Right,
		PointI.Left,
	};

	public virtual void Clear()
	{
		ClearedStageId.Clear();

		// Each action is cleared before the list drops it.
		foreach (var a in Actions)
			a.Clear();

		Actions.Clear();
	}

	public StageTutorialInfo Clone()
	{
		var ti = new StageTutorialInfo();
		ti.ClearedStageId.AddRange(ClearedStageId);
		ti.TurnOver = TurnOver;

		foreach (var a in Actions)
			ti.Actions.Add(a.Clone());

		return ti;
	}

	/////////////////////////////////////////

	public void Serialize(Newtonsoft.Json.JsonTextWriter w)
	{
		w.StartObject();
		OnSerialize(w);
		w.EndObject();
	}

	protected virtual void OnSerialize(Newtonsoft.Json.JsonTextWriter w)
	{
		w.Property("ClearedStageId", ClearedStageId);
		w.Property("TurnOver", TurnOver);

		w.StartArrayProperty("Actions");
			foreach (var a in Actions)
				a.Serialize(w);
		w.End();
	}

	public void Deserialize(Newtonsoft.Json.JsonTextReader r)
	{
		r.StartObject();
		OnDeserialize(r);
		r.EndObject();
	}

	protected virtual void OnDeserialize(Newtonsoft.Json.JsonTextReader r)
	{
		r.Property("ClearedStageId", ClearedStageId);
		r.TryProperty("TurnOver", out TurnOver, false);

		// Actions is replaced only when the key is present; otherwise the current actions stay.
		if (r.TryPropertyName("Actions"))
		{
			Actions.Clear();
			r.StartArray();
			while (!r.TryEndArray())
			{
				var a = new StageTutorialAction();
				a.Deserialize(r);
				Actions.Add(a);
			}
		}
	}
}
}
