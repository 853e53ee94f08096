/*
 * Invisible UI Graphic that builds an empty mesh and ignores dirty calls, so it draws nothing yet
 * still takes raycasts.
 */
using UnityEngine;
using UnityEngine.UI;

[AddComponentMenu("UI/Raycast Target")]
public class RaycastTarget : Graphic
{
	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();
	}
	
	public override void SetMaterialDirty()
	{
		// Do nothing
	}

	public override void SetVerticesDirty()
	{
		// Do nothing
	}
}
