/*
 * Watches stage, objective, match and turn messages to drive presentation. It switches to an
 * intense BGM, broadcasts LastOne, FewLeft and Compliment voice messages, and asks item buttons to
 * draw attention. Tile destructions and completed matches are counted and evaluated on each
 * Stage.Stabled, then zeroed; the counts are also zeroed at each turn start. Voice messages are
 * held back once all objectives count as cleared or on the last turn. OnCleanup restores every
 * flag so the entity can be reused for the next play.
 */
using System;
using UnityEngine;
using Melvezo;

namespace MT
{
  public class StagePlayDirect : ResettableEntity
  {
    public bool IsPlayIntenseBGM { get; private set; }

    [Injection]
    Stage stage;

    [Injection]
    StageData stageData;

    #region Message
    public class Compliment : MessageBase
    {
      public int Count;
    }

    public class FewLeft : MessageBase
    {
      public int Count;
    }

    public class LastOne : MessageBase
    {
    }
    #endregion

    public const string INTENSE_BGM = "StageBgm_Intense";
    const int ITEM_BUTTON_TWEEN_TURN_COUNT = 3;

    bool isFewLeft = false;
    bool isLastOne = false;
    int comboCount = 0;
    int matchCount = 0;
    bool isStageCleared = false;
    bool isLastTurn = false;

    /// <summary>
    /// Remaining turns seen on the previous TweenItemButton call; -1 means there has been no call
    /// yet.
    /// </summary>
    int lastTurnCount = -1;

    protected override bool OnSetup()
    {
      return true;
    }

    protected override void OnCleanup()
    {
      IsPlayIntenseBGM = false;

      isFewLeft = false;
      isLastOne = false;
      ResetComboCount();
      lastTurnCount = -1;
      isStageCleared = false;
      isLastTurn = false;
    }

    [Handler]
    void Handler(Stage.Stabled msg)
    {
      var objectives = EntitySystem.GetContainer<Objective>();

      // The last-one and few-left checks apply only when exactly one objective is unfinished, and
      // each fires at most once until cleanup. Last-one also sets isFewLeft, so few-left cannot
      // follow it.
      if (GetObjectiveRemainCount(objectives) == 1)
      {
        if (!isLastOne && IsLastOne(objectives))
        {
          isLastOne = true;
          isFewLeft = true;
          PlayIntenseBGM();
          TweenItemButton();

          if (IsVoiceAllowed())
          {
            new LastOne().Dispatch();
          }
          ResetComboCount();
          return;
        }

        int remainCount;
        if (!isFewLeft && IsFewLeft(objectives, out remainCount))
        {
          isFewLeft = true;
          PlayIntenseBGM();

          if (IsVoiceAllowed())
          {
            new FewLeft() { Count = remainCount }.Dispatch();
          }
          ResetComboCount();
          return;
        }
      }

      if(isLastOne)
      {
        TweenItemButton();
      }

      // For example, 16 tiles destroyed across 4 matches since the last reset sends Compliment
      // with Count 16.
      if (IsVoiceAllowed() && 15 <= comboCount && 3 <= matchCount)
      {
        new Compliment() { Count = comboCount }.Dispatch();
      }

      ResetComboCount();
    }
    

    [Handler]
    void Handler(Stage.ActionCountChanged msg)
    {
      // True when ActionCount reaches MaxActionCount, that is, when no actions remain.
      isLastTurn = msg.ActionCount == msg.MaxActionCount;
      TweenItemButton();
    }

    [Handler]
    void Handler(Tile.DestroyBegined msg)
    {
      comboCount++;
    }

    [Handler]
    void Handler(Match.Complete msg)
    {
      matchCount++;
    }

    [Handler]
    void Handler(TurnCounter.TurnStart msg)
    {
      ResetComboCount();
    }

    [Handler]
    void Handler(Objective.Completed msg)
    {
      if (!CheckObjectivesCleared()) { return; }
      
      isStageCleared = true;
    }

    [Handler]
    void Handler(CollectableObjective.CompleteReserved msg)
    {
      if(!CheckObjectivesCleared()) { return; }
      
      isStageCleared = true;
    }
    
    [Handler]
    void Handler(Match.MatchBegin msg)
    {
      // Cube bombs always get a voice and other bombs get one half the time; each picks one of the
      // two clips at random.
      if(msg.Match.BombType != BombType.None && !stage.IsFinished)
      {
        if(msg.Match.BombType == BombType.Cube || UnityEngine.Random.value < 0.5f)
        {
          StageDirectorModule.PlayVoice(UnityEngine.Random.value < 0.5f ? "Yeah" : "Yes");
        }
      }
    }

    int GetObjectiveRemainCount(ObjectContainer<Objective> objectives)
    {
      int remainCount = 0;
      foreach (var obj in objectives)
      {
        if (IsCompleted(obj)) { continue; }

        remainCount++;
      }
      return remainCount;
    }

    /// <summary>
    /// Looks only at the first unfinished objective, which the stable handler ensures is the only
    /// one.
    /// </summary>
    bool IsLastOne(ObjectContainer<Objective> objectives)
    {
      foreach (var obj in objectives)
      {
        if (IsCompleted(obj)) { continue; }

        return obj.GetPieceCount() == 1;
      }
      return false;
    }
    
    /// <summary>
    /// "Few left" means at most 5 pieces and progress of at least 0.7, for example 4 pieces at 0.8
    /// progress. count is that objective's piece count, or 0 when none remain.
    /// </summary>
    bool IsFewLeft(ObjectContainer<Objective> objectives, out int count)
    {
      foreach (var obj in objectives)
      {
        if (IsCompleted(obj)) { continue; }

        count = obj.GetPieceCount();
        return obj.GetPieceCount() <= 5 && 0.7f <= obj.GetPieceProgress();
      }
      count = 0;
      return false;
    }

    /// <summary>
    /// The BGM starts only on the first call; the flag is cleared only by cleanup.
    /// </summary>
    void PlayIntenseBGM()
    {
      if (!IsPlayIntenseBGM)
      {
        SoundModule.PlayBGM(INTENSE_BGM);
      }
      IsPlayIntenseBGM = true;
    }
    

    void TweenItemButton()
    {
      int remainCount = stage.MaxActionCount - stage.ActionCount;
      if (stage.IsFinished ||
          remainCount == 0)
      {
        return;
      }

      // Remaining turns must not have grown since the previous call and must be 3 or fewer.
      // Because lastTurnCount starts at -1, the first call after cleanup only records the count.
      // For example, a previous value of 3 and a current value of 2 qualifies.
      if (isLastOne &&
          remainCount <= lastTurnCount &&
          remainCount <= ITEM_BUTTON_TWEEN_TURN_COUNT)
      {
        if(GetRemainedObjectiveType() == Common.ObjectiveType.Dye)
        {
          //　使用対象のアイテムじゃない場合はチュートリアル時は演出なし
          var info = stageData.PlayInfo;
          // The partner decides which button is focused. With no partner, the scissors focus needs
          // a group other than "Main" or stage 17 or later.
          if(info.Partner == Common.PartnerCharacter.None)
          {
            if(info.Group !=  "Main" || (17 <= info.StageNumber))
            {
              new ScissorsButton.FocusingCall().Dispatch();
            }
          }
          // The other partner checked here gets the hammer, with a stage threshold of 21.
          if(info.Partner == Common.PartnerCharacter.Jerome)
          {
            if(info.Group != "Main" || (21 <= info.StageNumber))
            {
              new HammerButton.FocusingCall().Dispatch();
            }
          }
        }
        else
        {
          new EraserButton.FocusingCall().Dispatch();
        }
      }
      // Updated on every call that passes the early return, whether or not a focus call was sent.
      lastTurnCount = remainCount;
    }

    /// <summary>
    /// A collectable objective whose completion is reserved counts as done before IsCompleted is
    /// set.
    /// </summary>
    bool IsCompleted(Objective obj)
    {
      if(obj.IsCompleted) { return true; }

      var collectableObj = obj as CollectableObjective;
      if(collectableObj != null)
      {
        if (collectableObj.IsCompleteReserved) { return true; }
      }

      return false;
    }

    bool IsVoiceAllowed()
    {
      return !isStageCleared && !isLastTurn;
    }

    /// <summary>
    /// Collectable objectives count as cleared once their completion is reserved. Returns true when
    /// there are no objectives.
    /// </summary>
    bool CheckObjectivesCleared()
    {
      foreach (var objective in EntitySystem.Enumerable<Objective>())
      {
        var collectableObj = objective as CollectableObjective;
        if (collectableObj != null)
        {
          if (!collectableObj.IsCompleteReserved) { return false; }
        }
        else
        {
          if(!objective.IsCompleted) { return false; }
        }
      }
      
      return true;
    }

    /// <summary>
    /// Returns the type of the first unfinished objective in enumeration order, or None.
    /// </summary>
    Common.ObjectiveType GetRemainedObjectiveType()
    {
      foreach (var objective in EntitySystem.Enumerable<Objective>())
      {
        var collectableObj = objective as CollectableObjective;
        if (collectableObj != null)
        {
          if (!collectableObj.IsCompleteReserved)
          {
            return objective.Info.ObjectiveType;
          }
          else
          {
            continue;
          }
        }
        
        if(!objective.IsCompleted)
        {
          return objective.Info.ObjectiveType;
        }
      }
      return Common.ObjectiveType.None;
    }

    void ResetComboCount()
    {
      comboCount = 0;
      matchCount = 0;
    }
  }
}
