/*
 * Shrinks a Text's font size, counting down from fontSize, until its wrapped height fits the rect
 * height or the LayoutOption maximum. The size never goes below fontSizeMin. It runs whenever the
 * Text's vertices are marked dirty.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[RequireComponent(typeof(Text))]
public class ShrinkText : UIBehaviour
{
	[SerializeField]
	private int fontSize;		//! 텍스트의 기본 폰트 사이즈.
	[SerializeField]
	private int fontSizeMin;	//! 텍스트의 최소 폰트 사이즈.

	private Text text;
	private LayoutOption layoutOption;

	protected override void OnEnable()
	{
		text = GetComponent<Text>();
		layoutOption = GetComponent<LayoutOption>();
		if (text != null) {
			text.RegisterDirtyVerticesCallback(UpdateFontSize);
		}
	}

	protected override void OnDisable()
	{
		if (text != null) {
			text.UnregisterDirtyVerticesCallback(UpdateFontSize);
		}
	}

	private void UpdateFontSize()
	{
		// The callback is unregistered while running because setting fontSize dirties the vertices
		// again and would call this method recursively.
		text.UnregisterDirtyVerticesCallback(UpdateFontSize);

		var maxWidth = (layoutOption == null || !layoutOption.AllowMaxWidth) ?
			text.GetPixelAdjustedRect().size.x : layoutOption.MaxWidth;
		var generationSettings = text.GetGenerationSettings(new Vector2(maxWidth, 0.0f));
		// Overflow lets the generator report the full height instead of clipping it to the rect.
		generationSettings.verticalOverflow = VerticalWrapMode.Overflow;

		if (layoutOption != null && !layoutOption.AllowMaxHeight) {
			text.fontSize = fontSize;
		}
		
		var rectTr = transform as RectTransform;
		var maxHeight = (layoutOption == null || !layoutOption.AllowMaxHeight) ?
			rectTr.rect.height : layoutOption.MaxHeight;
		var applySize = fontSize;
		
		for (; applySize > 1; --applySize) {
			generationSettings.fontSize = applySize;
			// Dividing by pixelsPerUnit converts the generator's pixel height to rect units.
			var preferredHeight = text.cachedTextGeneratorForLayout.GetPreferredHeight(text.text, generationSettings) / text.pixelsPerUnit;
			if (preferredHeight <= maxHeight) {
				break;
			}
		}

		ApplyFontSize(applySize);

		// re-register for maximum update
		text.RegisterDirtyVerticesCallback(UpdateFontSize);
	}
	
	private void ApplyFontSize(int applySize)
	{
		// Best fit is turned off because it would pick its own size over this one.
		if (text.resizeTextForBestFit) {
			text.resizeTextForBestFit = false;
		}
		if (text.verticalOverflow != VerticalWrapMode.Overflow && text.alignByGeometry) {
			Debug.LogWarning("<ShirnkText> Text의 Align By Geometry를 비활성화 했습니다. 해당 옵션을 사용하려면 먼저 Vertical Overflow의 값을 Overflow로 설정하십시오.");
			text.alignByGeometry = false;
		}
		if (text.fontSize != applySize) {
			// For example, with fontSize 40 and fontSizeMin 24, text that fits at 30 gets 30. Text
			// that never fits leaves the loop at 1 and gets 24.
			text.fontSize = Mathf.Max(applySize, fontSizeMin);
		}
	}
}
