/*
 * Fits the "UIRoot/SafeArea" rect to the area returned by SafeAreaHelper.GetSafeArea. It also
 * offers dev commands that toggle a debug canvas and show device model, name and type in a dialog.
 */
using System.Collections;
using Melvezo;
using MT;
using UnityEngine;

/// <summary>
/// 노치 영역에 대응하는 SafeArea 모듈
/// </summary>
public class SafeAreaController : Module
{
    [SceneObject("UIRoot/SafeArea")] 
    private RectTransform safeAreaRect;

    [SceneObject("UIRoot/SafeArea/SafeAreaDebugCanvas")]
    private RectTransform debugCanvasRect;

    public override void OnRegistered()
    {
        debugCanvasRect.SetActive(false);
        
        // The safe area is applied only at registration. A later resolution or orientation change
        // is not picked up.
        UpdateSafeArea();
    }

    public override void OnUnregistering()
    {
        debugCanvasRect.SetActive(false);
    }

    [DevCommand("MT", "SafeArea 영역 표시 토글")]
    private void ToggleDebug()
    {
        debugCanvasRect.SetActive(!debugCanvasRect.GetActiveSelf());
    }

    [DevCommand("MT", "Device Model 정보 보기")]
    IEnumerator ShowDeviceModel()
    {
        yield return BasicDialog.Wait(string.Format("DeviceModel={0}\nDeviceName={1}\nDeviceType={2}",
                SystemInfo.deviceModel,
                SystemInfo.deviceName,
                SystemInfo.deviceType),
            MT.Model.I18N.GetText("btn_ok"),
            DialogOptions.AutoClose);
    }

    /// <summary>
    /// SafeArea 모듈 적용
    /// </summary>
    void UpdateSafeArea()
    {
        var safeArea = SafeAreaHelper.GetSafeArea();
        // Anchors are screen fractions. For example, a safe area from x = 100 to 1900 on a
        // 2000-pixel-wide screen gives anchors 0.05 and 0.95.
        safeAreaRect.anchorMin = new Vector2(safeArea.xMin / Screen.width, safeArea.yMin / Screen.height);
        safeAreaRect.anchorMax = new Vector2(safeArea.xMax / Screen.width, safeArea.yMax / Screen.height);
        // Zero offsets put the rect's edges exactly on its anchors.
        safeAreaRect.offsetMin = Vector2.zero;
        safeAreaRect.offsetMax = Vector2.zero;
    }
}
