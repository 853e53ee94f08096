/*
 * Drives a RectTransform's anchors so they cover either the whole root canvas or the device safe
 * area, expressed relative to the parent rect, while keeping the existing offsets. SetDirty caches
 * the rect, its parent and the root canvas, and marks the component initialized only when all
 * three are found. UpdateAnchor then recomputes the anchors on enable, on parent change and on
 * every size change, and does nothing until the component is initialized. The tracker marks the
 * anchors as driven while the component is active and releases them on disable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Melvezo;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
[DisallowMultipleComponent]
public class ScreenAnchor : UIBehaviour, ILayoutSelfController
{
	[SerializeField]
	private ScreenAnchorType anchorType;

	[SerializeField]
	private bool ignoreParentRect;

	private RectTransform rectTr;
	private RectTransform parentRectTr;
	private RectTransform rootCanvasRectTr;

	private DrivenRectTransformTracker tracker;

	private bool isInitilized;

	protected override void OnEnable()
	{
		base.OnEnable();

		SetDirty();
	}

	protected override void OnDisable()
	{
		// Clearing the tracker hands the anchors back to normal editing, and the rebuild lets the
		// layout catch up.
		isInitilized = false;
		tracker.Clear();
		LayoutRebuilder.MarkLayoutForRebuild(rectTr);

		base.OnDisable();
	}

	protected override void OnTransformParentChanged()
	{
		SetDirty();
	}

	protected override void OnRectTransformDimensionsChange()
	{
		UpdateAnchor();
	}

	/// <summary>
	/// ILayoutSelfController requires this method, but it is left empty because anchors are applied
	/// from UpdateAnchor instead.
	/// </summary>
	public void SetLayoutHorizontal() { }

	public void SetLayoutVertical() { }

	private void SetDirty()
	{
		isInitilized = false;

		rectTr = GetComponent<RectTransform>();
		if (rectTr == null)
			return;

		if (transform.parent == null)
			return;

		parentRectTr = transform.parent.GetComponent<RectTransform>();
		if (parentRectTr == null)
			return;

		var canvas = GetComponentInParent<Canvas>();
		if (canvas == null)
			return;

		rootCanvasRectTr = canvas.rootCanvas.RectTransform();
		// A root canvas cannot be anchored relative to itself, so the component stays
		// uninitialized there.
		if (rootCanvasRectTr.transform == transform)
			return;
			
		isInitilized = true;
		UpdateAnchor();
	}

	private void UpdateAnchor()
	{
		if (!IsActive() || !isInitilized)
			return;

		// The tracker is cleared before the type check, so Disable releases the anchors without
		// setting new ones.
		tracker.Clear();
		if (anchorType == ScreenAnchorType.Disable)
			return;

		tracker.Add(this, rectTr,
			DrivenTransformProperties.Anchors);

		var anchorMin = Vector2.zero;
		var anchorMax = Vector2.one;
		switch (anchorType) {
			case ScreenAnchorType.Screen:
				CalculateLocalAnchor(Vector2.zero, Vector2.one, out anchorMin, out anchorMax);
				break;

			case ScreenAnchorType.SafeArea:
				var safeArea = SafeAreaHelper.GetSafeArea();
				// The safe area is in pixels. Dividing by the screen size gives 0-to-1 values, the
				// same range as the full-screen case.
				var safeAreaNorMin = new Vector2(safeArea.xMin / Screen.width, safeArea.yMin / Screen.height);
				var safeAreaNorMax = new Vector2(safeArea.xMax / Screen.width, safeArea.yMax / Screen.height);
				CalculateLocalAnchor(safeAreaNorMin, safeAreaNorMax, out anchorMin, out anchorMax);
				break;
		}

		// Offsets are read before the anchors change and written back afterwards, so the edges
		// keep the same distances from the new anchors.
		var offsetMin = rectTr.offsetMin;
		var offsetMax = rectTr.offsetMax;

		rectTr.anchorMin = anchorMin;
		rectTr.anchorMax = anchorMax;
		rectTr.offsetMin = offsetMin;
		rectTr.offsetMax = offsetMax;
	}

	/// <summary>
	/// Builds a world-space rect by transforming the rect's bottom-left and top-right corners.
	/// </summary>
	private Rect GetWorldRect(RectTransform rectTransform)
	{
		var matrix = rectTransform.localToWorldMatrix;
		var rect = rectTransform.rect;

		var min = matrix.MultiplyPoint(new Vector3(rect.x, rect.y, 0f));
		var max = matrix.MultiplyPoint(new Vector3(rect.xMax, rect.yMax, 0f));

		return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
	}

	private void CalculateLocalAnchor(Vector2 anchorMin, Vector2 anchorMax, out Vector2 localAnchorMin, out Vector2 localAnchorMax)
	{
		// With ignoreParentRect set, the normalized values are used directly as the
		// parent-relative anchors.
		if (ignoreParentRect) {
			localAnchorMin = anchorMin;
			localAnchorMax = anchorMax;
		} else {
			var rootAnchorRect = GetWorldRect(rootCanvasRectTr);
			rootAnchorRect.xMin += anchorMin.x * rootAnchorRect.width;
			rootAnchorRect.xMax += (anchorMax.x - 1.0f) * rootAnchorRect.width;
			rootAnchorRect.yMin += anchorMin.y * rootAnchorRect.height;
			rootAnchorRect.yMax += (anchorMax.y - 1.0f) * rootAnchorRect.height;

			var parentRect = GetWorldRect(parentRectTr);
			// For example, with Screen type, the root spanning 0 to 1000 and the parent 100 to
			// 900, anchorMin.x is (0 - 100) / 800 = -0.125 and anchorMax.x is 1 + (1000 - 900) /
			// 800 = 1.125. The anchors reach past the parent to the screen edges.
			localAnchorMin.x = (rootAnchorRect.xMin - parentRect.xMin) / parentRect.width;
			localAnchorMax.x = 1.0f + (rootAnchorRect.xMax - parentRect.xMax) / parentRect.width;
			localAnchorMin.y = (rootAnchorRect.yMin - parentRect.yMin) / parentRect.height;
			localAnchorMax.y = 1.0f + (rootAnchorRect.yMax - parentRect.yMax) / parentRect.height;
		}
	}
}
