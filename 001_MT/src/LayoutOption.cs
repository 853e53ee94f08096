using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 레이아웃 요소의 최대 크기 제한. 제한을 켠 방향으로는 MaxWidth, MaxHeight보다 커지지 않는다.
/// </summary>
public class LayoutOption : UIBehaviour
{
	public bool AllowMaxWidth;
	public bool AllowMaxHeight;
	public float MaxWidth;
	public float MaxHeight;

	public void SetMaxSize(float maxWidth, float maxHeight)
	{
		AllowMaxWidth = true;
		AllowMaxHeight = true;
		MaxWidth = maxWidth;
		MaxHeight = maxHeight;
	}
}
