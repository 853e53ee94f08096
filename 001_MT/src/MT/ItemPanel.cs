/*
 * Owns the eraser, scissors and hammer buttons and binds each one to its transform under the stage
 * canvas. Setup and cleanup are passed on to all three buttons. Setup reports success even when a
 * button's own setup fails because its transform is missing.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
/// <summary>
/// 스테이지 아이템 버튼(지우개, 가위, 망치)을 묶어 관리한다.
/// </summary>
public class ItemPanel : ResettableEntity
{
    [SceneObject("UIRoot/StageCanvas/ItemPanel/EraserButton")]
    RectTransform eraserButtonTr;
    [SceneObject("UIRoot/StageCanvas/ItemPanel/ScissorsButton")]
    RectTransform scissorsButtonTr;
    [SceneObject("UIRoot/StageCanvas/ItemPanel/HammerButton")]
    RectTransform hammerButtonTr;

    EraserButton eraserButton = new EraserButton();
    ScissorsButton scissorsButton = new ScissorsButton();
    HammerButton hammerButton = new HammerButton();

    public ItemPanel() { }

    protected override bool OnSetup()
    {
        eraserButton.Setup(eraserButtonTr);
        scissorsButton.Setup(scissorsButtonTr);
        hammerButton.Setup(hammerButtonTr);
        return true;
    }

    protected override void OnCleanup()
    {
        eraserButton.Cleanup();
        scissorsButton.Cleanup();
        hammerButton.Cleanup();
    }
}
}
