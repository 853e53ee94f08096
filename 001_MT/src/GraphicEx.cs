/*
 * Null-tolerant wrappers over the UnityEngine.UI Graphic dirty-marking calls, where a null graphic
 * is ignored instead of being dereferenced.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

public static class GraphicEx
{
	public static void SetMaterialDirty(Graphic graphic)
	{
		if (graphic == null)
			return;
		graphic.SetMaterialDirty();
	}

	public static void SetVerticesDirty(Graphic graphic)
	{
		if (graphic == null)
			return;
		graphic.SetVerticesDirty();
	}

	public static void SetLayoutDirty(Graphic graphic)
	{
		if (graphic == null)
			return;
		graphic.SetLayoutDirty();
	}


	public static void SetAllDirty(Graphic graphic)
	{
		if (graphic == null)
			return;
		graphic.SetAllDirty();
	}

	/// <summary>
	/// Call sites of these Conditional methods are compiled only when UNITY_EDITOR is defined, and
	/// both bodies are empty.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void RepaintScene()
	{
	}

	[Conditional("UNITY_EDITOR")]
	private static void SetDirty(Graphic graphic)
	{
	}
}
