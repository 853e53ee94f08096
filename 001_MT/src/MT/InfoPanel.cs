/*
 * Keeps the stage info panel in step with the stage. It shows the remaining action count, the
 * stage title and the objective items, refreshed on setup and again on each
 * StageDomain.Initialized message. Focusing messages darken chosen sub-panels with mask images and
 * set their alpha. Arrow messages toggle an arrow beside the action count. Once
 * RemainTurnUseStepFinished arrives, the whole panel slides off to the left. Scene objects come
 * from SceneObject paths, and stage and stageData come from Injection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using static MT.StageTutorial;
using static MT.StageFinishDirect;

namespace MT
{
/// <summary>
/// 스테이지 정보(남은 턴 수, 남은 행동 수, 목표 등)에 대한 UI 표시 담당.
/// </summary>
public class InfoPanel : ResettableEntity
{
    [SceneObject("UIRoot/StageCanvas/InfoPanel")]
    RectTransform clearInfoPanel;

    [SceneObject("UIRoot/StageCanvas/InfoPanel/FrameMask")]
    Image clearInfoPanelMask;
    [SceneObject("UIRoot/StageCanvas/InfoPanel/ObjectiveGroupMask")]
    Image objectiveGroupMask;
    [SceneObject("UIRoot/StageCanvas/InfoPanel/StageNumberPanel/StageNumber")]
    Text stageNumberText;
    [SceneObject("UIRoot/StageCanvas/InfoPanel/StageNumberPanel/FrameMask")]
    Image stageNumberPanelMask;
    [SceneObject("UIRoot/StageCanvas/InfoPanel/ActionCount/ActionCountPanel")]
    RectTransform actionCountPanel;
    [SceneObject("UIRoot/StageCanvas/InfoPanel/ActionCount/ActionCountText")]
    Text actionCountText;
    [SceneObject("UIRoot/StageCanvas/InfoPanel/ActionCount/ActionCountMask")]
    Image actionCountMask;
    [SceneObject("UIRoot/StageCanvas/InfoPanel/ActionCount/Arrow")]
    RectTransform actionCountArrow;

    [Injection]
    Stage stage;
    [Injection]
    StageData stageData;

    /// <summary>
    /// Holds each objective's TargetItem so ClearObjective can despawn them through PrefabPool. It
    /// is emptied after every clear, so no item is despawned twice.
    /// </summary>
    List<ObjectiveItem> objectiveItems = new List<ObjectiveItem>();

    public InfoPanel() { }

    protected override bool OnSetup()
    {
        actionCountArrow.SetActive(false);

        // Resets X to 0, undoing the slide-out done by the RemainTurnUseStepFinished handler.
        clearInfoPanel.anchoredPosition = clearInfoPanel.anchoredPosition.OverrideX(0.0f);
        InactiveAllMasks();
        // Clearing before setup keeps a repeated setup from appending duplicate items.
        ClearObjective();
        SetupObjective();
        UpdateActionCount();
        UpdateStageName();

        return true;
    }

    protected override void OnCleanup()
    {
        ClearObjective();
        InactiveAllMasks();
    }

    [Handler]
    void Handler(Stage.ActionCountChanged msg)
    {
        UpdateActionCount();
    }

    [Handler]
    void Handler(StageDomain.Initialized msg)
    {
        ClearObjective();
        SetupObjective();
        UpdateActionCount();
        UpdateStageName();
    }

    [Handler]
    IEnumerator Handler(RemainTurnUseStepFinished msg)
    {
        var parentTr = (RectTransform)clearInfoPanel.parent;
        var rootTr = (RectTransform)parentTr.parent;

        // Gap between the root's left edge and the parent's left edge. For example, root xMin -540
        // and parent xMin -500 give -40, so a 300-wide panel ends at x = -340, fully past the
        // parent's left side.
        var safeAreaLeft = rootTr.rect.xMin - parentTr.rect.xMin;

        var fromPos = clearInfoPanel.anchoredPosition;
        var toPos = clearInfoPanel.anchoredPosition.OverrideX(-clearInfoPanel.rect.size.x + safeAreaLeft);
        
        // Runs for 0.7 on Unity frame time. QuintIn starts slowly and speeds up, and the loop
        // yields once per update until the interval is over.
        var tracker = TimeTracker.Create(0.7f, ClockType.UnityFrameTime);
        while (!tracker.IsIntervalOver)
        {
            var t = Easing.QuintIn(tracker.IntervalRate01);
            clearInfoPanel.anchoredPosition = (Vector2)Vector3.LerpUnclamped(fromPos, toPos, t);
            yield return WaitFor.Update();
        }
        // Snaps to the exact target, since the last eased frame may stop short of rate 1.
        clearInfoPanel.anchoredPosition = toPos;
    }

    [Handler]
    void Handler(Focusing.FocusingBegin msg)
    {
        if (msg.IsHideClearInfoPanel)
        {
            clearInfoPanelMask.SetActive(true);
        }

        if (msg.IsHideActionCount)
        {
            actionCountMask.SetActive(true);
        }

        // Only when the clear info panel is masked and the action count is not does
        // actionCountPanel get shown; InactiveAllMasks hides it again.
        if (msg.IsHideClearInfoPanel && !msg.IsHideActionCount)
        {
            actionCountPanel.SetActive(true);
        }

        if (msg.IsHideObjectiveGroup)
        {
            objectiveGroupMask.SetActive(true);
        }

        if (msg.IsHideStageNumberPanel)
        {
            stageNumberPanelMask.SetActive(true);
        }

        // Starting alpha for the masks until FocusingUpdate supplies new values. Masks left
        // inactive also get the alpha but stay hidden.
        SetMaskAlpha(0.8f);
    }

    [Handler]
    void Handler(Focusing.FocusingUpdate msg)
    {
        SetMaskAlpha(msg.Alpha);
    }

    [Handler]
    void Handler(Focusing.FocusingEnd msg)
    {
        InactiveAllMasks();
    }

    [Handler]
    void Handler(DrawArrowBegin msg)
    {
        if (msg.ActionCount)
        {
            actionCountArrow.SetActive(true);
        }
    }

    [Handler]
    void Handler(DrawArrowEnd msg)
    {
        actionCountArrow.SetActive(false);
    }

    void UpdateActionCount()
    {
        // Shows moves left, not moves used. For example, max 20 and used 7 display "13".
        actionCountText.SetText((stage.MaxActionCount - stage.ActionCount).ToString());
    }

    void SetupObjective()
    {
        // With no Objective entities, only a warning is logged and objectiveItems stays empty.
        if (!EntitySystem.IsExist<Objective>())
        {
            Debug.LogWarning("No objective");
            return;
        }

        foreach (var objective in EntitySystem.Enumerable<Objective>())
        {
            objectiveItems.Add(objective.TargetItem);
        }
    }

    void ClearObjective()
    {
        foreach (var item in objectiveItems)
        {
            PrefabPool.Despawn(item, true);
        }
        objectiveItems.Clear();
    }

    void UpdateStageName()
    {
        var stageName = stageData.PlayInfo.GetStageTitle();
        stageNumberText.SetText(stageName);
    }

    void InactiveAllMasks()
    {
        clearInfoPanelMask.SetActive(false);
        objectiveGroupMask.SetActive(false);
        actionCountMask.SetActive(false);
        // actionCountPanel is reset with the masks because FocusingBegin can turn it on.
        actionCountPanel.SetActive(false);
        stageNumberPanelMask.SetActive(false);
    }

    void SetMaskAlpha(float alpha)
    {
        // Only alpha changes, so each mask keeps its own colour.
        clearInfoPanelMask.color = clearInfoPanelMask.color.OverrideAlpha(alpha);
        objectiveGroupMask.color = objectiveGroupMask.color.OverrideAlpha(alpha);
        stageNumberPanelMask.color = stageNumberPanelMask.color.OverrideAlpha(alpha);
        actionCountMask.color = actionCountMask.color.OverrideAlpha(alpha);
    }
}
}
