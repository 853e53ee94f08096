/*
 * Runs scripted town interactions. Each InteractionType has at most one RunningInteraction in
 * runningInteractions, built from a TownInteractionData whose actions are grouped into steps and
 * played as chores. PlayRandom checks the table's quest conditions, then picks a random file that
 * loads and whose characters exist and are not held by a running interaction of another type. Play
 * stops the previous run of that type before starting a new one. A looping chore started in
 * OnRegistered tries ActiveProp interactions, and Update keeps an Always interaction going.
 * Handlers add named locks; the first lock stops everything and pauses both until the set is empty
 * again.
 */
using MT.Model;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Melvezo;

namespace MT {

  public class TownInteraction: Melvezo.Module {
    [Melvezo.Injection]
    private CharacterViewModule characterViewModule;
    [Melvezo.Injection]
    private TownModule townModule;
    [Melvezo.Injection]
    private StoryQuest storyQuest;

    /// <summary>
    /// Used only when spawning missing characters for a test play.
    /// </summary>
    [Melvezo.SceneObject("2DRoot/GridMap")]
    private GridMap gridMap;

    /// <summary>
    /// State of one interaction of a given type: its copied action data, the characters it put into
    /// the TownInteraction state, the steps built by PrepareActions and the chores of the step now
    /// playing.
    /// </summary>
    public class RunningInteraction {
      public string InteractionId = string.Empty;
      public InteractionType InteractionType;
      public List<string> Characters = new List<string>();
      public Melvezo.Chore Chore;
      public TownInteractionData Data = new TownInteractionData();
      public List<List<TownInteractionAction>> ActionPlayList = new List<List<TownInteractionAction>>();
      public List<Melvezo.Chore> CurrentPlayingActions = new List<Melvezo.Chore>();

      /// <summary>
      /// Cancels the current step's chores before clearing their list, then resets the data and the
      /// main chore; unlike CleanUpInteraction it leaves character states as they are.
      /// </summary>
      public void Clear() {
        InteractionId = string.Empty;
        InteractionType = InteractionType.ActiveProp;
        Characters.Clear();
        ActionPlayList.Clear();
        foreach (var chore in CurrentPlayingActions) {
          chore.Cancel();
        }
        Data.Initialize();
        CurrentPlayingActions.Clear();
        Melvezo.Smart.Cleanup(ref Chore);
      }
    }

    /// <summary>
    /// Handled by playing the given data at once as an ActiveProp interaction with an empty id,
    /// after spawning any characters it names that are missing.
    /// </summary>
    public class TestPlayCall: Melvezo.MessageBase {
      public TownInteractionData InteractionData;
    }

    public class StopInteractionCall: Melvezo.MessageBase {
      public InteractionType InteractionType;
    }

    /// <summary>
    /// Every 8 game seconds, PlayAuto makes a 60% roll to decide whether to try an ActiveProp
    /// interaction.
    /// </summary>
    private const float AUTO_PLAY_TRY_TERM = 8.0f;
    private const float AUTO_PLAY_PROBABILITY = 0.6f;
    /// <summary>
    /// False while any lock is held; it gates Update's Always interactions and the reserved play
    /// after the camera opening.
    /// </summary>
    private bool isPlayable;
    /// <summary>
    /// Reasons currently pausing playback; only the transitions between empty and non-empty have an
    /// effect.
    /// </summary>
    private HashSet<AutoPlayLock> autoPlayLocks = new HashSet<AutoPlayLock>();
    /// <summary>
    /// Lets the delayed selection lock be skipped when selection ends during the curtain wait.
    /// </summary>
    private bool isCharacterSelecting;

    public enum AutoPlayLock {
      CharacterSelection,
      TownCutscene,
      WorldMap,
      Tutorial,
      CharacterHidden,
      ChangeMap,
    }

    /// <summary>
    /// Reset on the first lock and executed again when the last lock is removed.
    /// </summary>
    [Melvezo.Managed]
    private Melvezo.Chore autoPlayChore;

    /// <summary>
    /// Entries stay after their interaction finishes, so presence alone does not mean playing; Play
    /// replaces the entry for its type.
    /// </summary>
    private Melvezo.EnumDictionary<InteractionType, RunningInteraction> runningInteractions = new Melvezo.EnumDictionary<InteractionType, RunningInteraction>();

    public const string LEVEL_CLEAR_HARD_INTERACTION = "event_level_clear_hard";
    public const string LEVEL_CLEAR_FAIL_INTERACTION = "event_level_clear_fail";

    public const int LEVEL_CLEAR_HARD_PLAY_COUNT = 5;
    public const int LEVEL_CLEAR_FAIL_PLAY_COUNT = 5;

    /// <summary>
    /// Prop name to play as an Event interaction once the camera opening completes; it is cleared
    /// whether or not it plays.
    /// </summary>
    public static string ReservedInteraction = null;

    /// <summary>
    /// Starts the PlayAuto loop with playback allowed and no locks held.
    /// </summary>
    public override void OnRegistered() {
      this.isPlayable = true;
      this.autoPlayChore = Melvezo.Chore.Execute(this.PlayAuto);
    }

    public override void Update() {
      if (!this.isPlayable) {
        return;
      }
      this.TryPlayAlwaysInteraction();
    }

    /// <summary>
    /// Cancels every entry's chores and resets its data; character states are not returned to Idle
    /// here.
    /// </summary>
    public override void OnUnregistering() {
      foreach (var runningInteraction in this.runningInteractions.Values) {
        runningInteraction.Clear();
      }
    }

    [Melvezo.Handler]
    private void Handler(TestPlayCall call) {
      if (call.InteractionData == null) {
        return;
      }

      this.Dev_SpawnNonExistCharacter(call.InteractionData);
      this.Play(string.Empty, InteractionType.ActiveProp, call.InteractionData);
    }

    [Melvezo.Handler]
    private void Handler(StopInteractionCall call) {
      this.Stop(call.InteractionType);
    }

    /// <summary>
    /// Waits out the focus curtain before locking, and locks only if no CharacterSelectionEnded
    /// arrived during the wait.
    /// </summary>
    [Melvezo.Handler(Melvezo.ChoreScheme.Single)]
    private IEnumerator Handler(TownCanvasController.CharacterSelectionStarted msg) {
      this.isCharacterSelecting = true;
      yield return Melvezo.WaitFor.GameSeconds(Model.TransitionOptions.FocusCurtainTime);
      if (this.isCharacterSelecting) {
        this.LockAutoPlay(AutoPlayLock.CharacterSelection);
      }
    }

    [Melvezo.Handler]
    private void Handler(TownCanvasController.CharacterSelectionEnded msg) {
      this.isCharacterSelecting = false;
      this.UnlockAutoPlay(AutoPlayLock.CharacterSelection);
    }

    [Melvezo.Handler]
    private void Handler(TownCutscene.CutsceneStarted msg) {
      this.LockAutoPlay(AutoPlayLock.TownCutscene);
    }

    [Melvezo.Handler]
    private void Handler(TownCutscene.CutsceneEnded msg) {
      this.UnlockAutoPlay(AutoPlayLock.TownCutscene);
    }

    [Melvezo.Handler]
    private void Handler(WorldMapModule.WorldMapOpened msg) {
      this.LockAutoPlay(AutoPlayLock.WorldMap);
    }

    [Melvezo.Handler]
    private void Handler(WorldMapModule.WorldMapClosed msg) {
      this.UnlockAutoPlay(AutoPlayLock.WorldMap);
    }

    [Melvezo.Handler]
    private void Handler(TownPortalModule.ChangeMapStarted msg) {
      this.LockAutoPlay(AutoPlayLock.ChangeMap);
    }

    [Melvezo.Handler]
    private void Handler(TownPortalModule.ChangeMapEnded msg) {
      this.UnlockAutoPlay(AutoPlayLock.ChangeMap);
    }

    /// <summary>
    /// Looks up the reserved prop's Event interaction in the current region and map; when nothing
    /// matches, the empty id makes PlayRandom return false.
    /// </summary>
    [Melvezo.Handler]
    private void Handler(TownCameraController.OpenningCompleted msg) {
      if (!this.isPlayable) {
        ReservedInteraction = null;
        return;
      }
      if (!ReservedInteraction.IsNullOrEmpty()) {
        var interactionId = this.FindInteractionId(ReservedInteraction, InteractionType.Event);
        this.PlayRandom(interactionId);
        ReservedInteraction = null;
      }
    }
    /// <summary>
    /// The lock follows the visibility flag: hiding characters locks and showing them unlocks.
    /// </summary>
    [Melvezo.Handler]
    private void Handler(CharacterViewModule.SetCharacterVisibleCall call) {
      if (call.Status) {
        this.UnlockAutoPlay(AutoPlayLock.CharacterHidden);
      } else {
        this.LockAutoPlay(AutoPlayLock.CharacterHidden);
      }
    }

    /// <summary>
    /// Loads the data by file name, then plays it like the data overload.
    /// </summary>
    public void Play(string interactionId, InteractionType interactionType, string fileName) {
      var targetData = new TownInteractionData();
      targetData.LoadFromName(fileName);
      this.Play(interactionId, interactionType, targetData);
    }

    /// <summary>
    /// Stops any running interaction of the same type, which returns its characters to Idle, then
    /// removes the old entry before adding the new one, so a type never runs two at once. The entry
    /// must exist before the chore starts, because PlayInteraction reads it by type.
    /// </summary>
    public void Play(string interactionId, InteractionType interactionType, TownInteractionData targetData) {
      this.Stop(interactionType);
      this.runningInteractions.Remove(interactionType);

      this.runningInteractions.Add(interactionType, this.SetUpInteraction(interactionId, interactionType, targetData));
      this.runningInteractions[interactionType].Chore = Melvezo.Chore.Execute(this.PlayInteraction(interactionType));
    }

    /// <summary>
    /// Returns false for an empty or unknown id, unmet quest conditions or no playable file;
    /// otherwise it picks a file uniformly at random. Example: with files a, b and c where b names
    /// a missing character, Range(0, 2) selects a or c.
    /// </summary>
    public bool PlayRandom(string interactionId) {
      if (interactionId.IsNullOrEmpty()) {
        return false;
      }
      if (!this.IsPlayableInteraction(interactionId)) {
        return false;
      }

      var data = GameDB.TownInteractionTable.IdMap[interactionId];
      var interactionType = data.InteractionType;
      var playableList = new List<string>();
      foreach (var fileName in data.File) {
        if (this.IsPlayableFile(interactionType, fileName)) {
          playableList.Add(fileName);
        }
      }

      if (playableList.Count == 0) {
        return false;
      }

      var playFile = playableList[UnityEngine.Random.Range(0, playableList.Count)];
      this.Play(interactionId, interactionType, playFile);
      return true;
    }

    /// <summary>
    /// Acts only while the type's chore is executing; a finished entry has already been cleaned up
    /// by PlayInteraction.
    /// </summary>
    public void Stop(InteractionType interactionType) {
      if (!this.IsOnPlaying(interactionType)) {
        return;
      }
      Melvezo.Smart.Cleanup(ref this.runningInteractions[interactionType].Chore);
      this.CleanUpInteraction(interactionType);
    }

    /// <summary>
    /// Goes through every InteractionType value, so Always, Event and ActiveProp runs all stop.
    /// </summary>
    public void StopAll() {
      var types = Enum.GetValues(typeof(InteractionType));
      foreach (InteractionType interactionType in types) {
        this.Stop(interactionType);
      }
    }

    /// <summary>
    /// Because entries remain after finishing, the type counts as playing only while its chore is
    /// still executing.
    /// </summary>
    public bool IsOnPlaying(InteractionType interactionType) {
      if (!this.runningInteractions.ContainsKey(interactionType)) {
        return false;
      }
      return (this.runningInteractions[interactionType].Chore != null && this.runningInteractions[interactionType].Chore.IsExecuting);
    }

    /// <summary>
    /// Each round waits, skips if an ActiveProp interaction is running or the roll fails, and then
    /// keeps only AutoPlay rows for the current region and map whose prop name parses and whose
    /// sprite object is active. The loop runs backwards so RemoveAt does not skip entries. The
    /// chosen row can still fail in PlayRandom; when it does start, the loop waits for that chore
    /// before the next round.
    /// </summary>
    public IEnumerator PlayAuto() {
      while (true) {
        yield return Melvezo.WaitFor.GameSeconds(AUTO_PLAY_TRY_TERM);
        if (this.IsOnPlaying(InteractionType.ActiveProp)) {
          continue;
        }
        if (!Melvezo.RandomEx.Probability(AUTO_PLAY_PROBABILITY)) {
          continue;
        }
        var interactionDataList = this.FindInteractionByType(InteractionType.ActiveProp);
        if (interactionDataList.Count == 0) {
          continue;
        }
        for (var i = interactionDataList.Count - 1; 0 <= i; i--) {
          if (!interactionDataList[i].AutoPlay) {
            interactionDataList.RemoveAt(i);
            continue;
          }

          var isOk = true;
          var prop = Prop.ParsePropNameFromInteractionId(interactionDataList[i].Id);
          if (prop.IsNullOrEmpty()) {
            isOk = false;
          }
          var propInfo = GridMap.FindSpriteGridInfo(prop);
          if (propInfo == null || !propInfo.GameObject.activeSelf) {
            isOk = false;
          }
          if (!isOk) {
            interactionDataList.RemoveAt(i);
          }
        }
        if (interactionDataList.Count == 0) {
          continue;
        }
        var interactionId = interactionDataList[UnityEngine.Random.Range(0, interactionDataList.Count)].Id;
        this.PlayRandom(interactionId);
        if (this.IsOnPlaying(InteractionType.ActiveProp)) {
          yield return Melvezo.WaitFor.Chore(this.runningInteractions[InteractionType.ActiveProp].Chore);
        }
      }
    }

    /// <summary>
    /// Adds each action from targetData into the new entry's own data and collects the characters
    /// it names. Characters missing from the view get a warning and are skipped; the others switch
    /// to the TownInteraction state.
    /// </summary>
    private RunningInteraction SetUpInteraction(string interactionId, InteractionType interactionType, TownInteractionData targetData) {
      var runningInteraction = new RunningInteraction() {
        InteractionId = interactionId,
        InteractionType = interactionType,
      };

      runningInteraction.Data.Initialize();
      var targetActionList = targetData.GetActionList();
      foreach (var targetAction in targetActionList) {
        runningInteraction.Data.AddAction(targetAction);
      }
      runningInteraction.Characters = this.GetAllCharacterIds(runningInteraction.Data);

      foreach (var characterId in runningInteraction.Characters) {
        var character = this.characterViewModule.FindCharacter(characterId);
        if (character == null) {
          UnityEngine.Debug.LogWarning("인터랙션에 필요한 캐릭터가 존재하지 않습니다. characterId = " + characterId);
          continue;
        }
        character.ChangeState(Character.State.TownInteraction, false);
      }
      return runningInteraction;
    }

    /// <summary>
    /// Keeps the entry but empties it: it cancels the current step's chores, clears the steps,
    /// returns the listed characters to Idle and resets the data. The Characters list itself is
    /// left unchanged. It runs both at the normal end of PlayInteraction and from Stop.
    /// </summary>
    private void CleanUpInteraction(InteractionType interactionType) {
      if (!this.runningInteractions.ContainsKey(interactionType)) {
        return;
      }
      foreach (var chore in this.runningInteractions[interactionType].CurrentPlayingActions) {
        chore.Cancel();
      }
      this.runningInteractions[interactionType].CurrentPlayingActions.Clear();
      this.runningInteractions[interactionType].ActionPlayList.Clear();
      foreach (var characterId in this.runningInteractions[interactionType].Characters) {
        var character = this.characterViewModule.FindCharacter(characterId);
        if (character == null) {
          continue;
        }
        // ChangeState
        character.ChangeState(Character.State.Idle, false);
      }
      this.runningInteractions[interactionType].Data.Initialize();
    }

    /// <summary>
    /// Every PlayCondition must name a quest that is either current or among the new unlockable
    /// quests; an empty condition list counts as playable. Example: with conditions q1 and q2,
    /// where q1 is current and q2 appears nowhere, the result is false.
    /// </summary>
    private bool IsPlayableInteraction(string interactionId) {
      if (!GameDB.TownInteractionTable.IdMap.ContainsKey(interactionId)) {
        return false;
      }
      var tableData = GameDB.TownInteractionTable.IdMap[interactionId];
      var playConditions = tableData.PlayCondition;
      foreach (var condition in playConditions) {
        var isOk = false;
        if (this.storyQuest.CurrentQuests.ContainsKey(condition)) {
          isOk = true;
          continue;
        }
        foreach (var quest in this.storyQuest.NewUnlockableQuests) {
          if (quest.Id == condition) {
            isOk = true;
            break;
          }
        }
        if (!isOk) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Rejects a file that fails to load, names a character missing from the view, or uses a
    /// character held by a running interaction of another type. The same type is skipped because
    /// Play stops it first. Null or empty ids pass the presence check. The inner break exits only
    /// the type loop, but isPlayable stays false.
    /// </summary>
    private bool IsPlayableFile(InteractionType interactionType, string fileName) {
      var targetData = new TownInteractionData();
      var ret = targetData.LoadFromName(fileName);
      if (!ret) {
        return false;
      }
      var allCharacters = this.GetAllCharacterIds(targetData);

      var isPlayable = true;
      foreach (var characterId in allCharacters) {
        if (!characterId.IsNullOrEmpty() && this.characterViewModule.FindCharacter(characterId) == null) {
          isPlayable = false;
          break;
        }

        var types = Enum.GetValues(typeof(InteractionType));
        foreach (InteractionType checkInteractionType in types) {
          if (checkInteractionType == interactionType) {
            continue;
          }
          if (!this.IsOnPlaying(checkInteractionType)) {
            continue;
          }
          if (this.runningInteractions[checkInteractionType].Characters.Exists(x => x == characterId)) {
            isPlayable = false;
            break;
          }
        }
      }

      return isPlayable;
    }

    /// <summary>
    /// Returns the id the action refers to, using TargetCharacter for camera actions, and null for
    /// any other type; a camera action with no target gives an empty id.
    /// </summary>
    private string ExtractCharacterIdFromAction(TownInteractionAction action) {
      string ret = null;
      switch (action.Type) {
      case TownInteractionAction.ActionType.Move:
        var moveAction = (TownInteractionMoveAction)action;
        ret = moveAction.CharacterId;
        break;
      case TownInteractionAction.ActionType.Animation:
        var animAction = (TownInteractionAnimationAction)action;
        ret = animAction.CharacterId;
        break;
      case TownInteractionAction.ActionType.Direction:
        var dirAction = (TownInteractionDirectionAction)action;
        ret = dirAction.CharacterId;
        break;
      case TownInteractionAction.ActionType.Speech:
        var speechAction = (TownInteractionSpeechAction)action;
        ret = speechAction.CharacterId;
        break;
      case TownInteractionAction.ActionType.Camera:
        var cameraAction = (TownInteractionCameraAction)action;
        ret = cameraAction.TargetCharacter;
        break;
      default:
        break;
      }

      return ret;
    }

    /// <summary>
    /// Body of the per-type chore: build the steps, run them, then clean up once they complete.
    /// </summary>
    private IEnumerator PlayInteraction(InteractionType interactionType) {
      this.PrepareActions(interactionType);
      yield return this.DoActions(interactionType);
      this.CleanUpInteraction(interactionType);
    }

    /// <summary>
    /// Groups the actions into steps. The first action opens step 0, an Immediate action joins the
    /// current step and a Sequential action starts a new one. Example: A Sequential, B Immediate, C
    /// Sequential, D Immediate gives [[A, B], [C, D]]. The first action's own timing is never
    /// checked.
    /// </summary>
    private void PrepareActions(InteractionType interactionType) {
      if (!this.runningInteractions.ContainsKey(interactionType)) {
        return;
      }
      int subIndex = 0;

      var actions = this.runningInteractions[interactionType].Data.GetActionList();
      if (actions.Count == 0) {
        return;
      }
      this.runningInteractions[interactionType].ActionPlayList.Clear();
      this.runningInteractions[interactionType].ActionPlayList.Add(new List<TownInteractionAction>());
      this.runningInteractions[interactionType].ActionPlayList[subIndex].Add(actions[0]);
      for (int i = 1; i < actions.Count; ++i) {
        if (actions[i].Timing == TownInteractionAction.ActionTiming.Immediate) {
          this.runningInteractions[interactionType].ActionPlayList[subIndex].Add(actions[i]);
        } else if (actions[i].Timing == TownInteractionAction.ActionTiming.Sequential) {
          this.runningInteractions[interactionType].ActionPlayList.Add(new List<TownInteractionAction>());
          this.runningInteractions[interactionType].ActionPlayList[++subIndex].Add(actions[i]);
        }
      }
    }

    /// <summary>
    /// Starts each action of a step as its own chore and records it, so that Stop and Clear can
    /// cancel it. The next step begins only after all chores of the current step finish.
    /// </summary>
    private IEnumerator DoActions(InteractionType interactionType) {
      if (!this.runningInteractions.ContainsKey(interactionType)) {
        yield break;
      }
      if (this.runningInteractions[interactionType].ActionPlayList.Count == 0) {
        yield break;
      }

      List<Melvezo.ChoreSignalChoreFinished> choreSignals = new List<Melvezo.ChoreSignalChoreFinished>();

      foreach (var actions in this.runningInteractions[interactionType].ActionPlayList) {
        this.runningInteractions[interactionType].CurrentPlayingActions.Clear();
        choreSignals.Clear();

        foreach (var action in actions) {
          var actionChore = Melvezo.Chore.Execute(action.DoAction);
          this.runningInteractions[interactionType].CurrentPlayingActions.Add(actionChore);
          choreSignals.Add(Melvezo.WaitFor.Chore(actionChore));
        }
        yield return Melvezo.WaitFor.All(choreSignals);
      }
      this.runningInteractions[interactionType].CurrentPlayingActions.Clear();
      this.runningInteractions[interactionType].ActionPlayList.Clear();
    }

    /// <summary>
    /// Keeps rows of the given type in the current region whose map is the current map, or which
    /// have no map while the current map is the region's first map.
    /// </summary>
    private List<TownInteractionRow> FindInteractionByType(InteractionType interactionType) {
      var curRegionId = this.townModule.GetCurrentRegionId();
      var curMap = this.townModule.GetCurrentMap();
      var mainMap = GameDB.RegionTable[curRegionId].Maps[0];
      return GameDB.TownInteractionTable.Rows.FindAll(x => {
        return (x.RegionId == curRegionId && (x.Map == curMap || (curMap == mainMap && x.Map.IsNullOrEmpty())) && x.InteractionType == interactionType);
      });
    }

    /// <summary>
    /// Distinct ids in first-seen order; the list may contain null or empty entries for actions
    /// without a character.
    /// </summary>
    private List<string> GetAllCharacterIds(TownInteractionData targetData) {
      List<string> allCharacters = new List<string>();
      var list = targetData.GetActionList();
      foreach (var action in list) {
        var characterId = this.ExtractCharacterIdFromAction(action);
        if (!allCharacters.Exists(x => x == characterId)) {
          allCharacters.Add(characterId);
        }
      }
      return allCharacters;
    }

    /// <summary>
    /// Uses the same region and map filter as FindInteractionByType, plus a prop-name match; it
    /// returns the first match's id, or an empty string.
    /// </summary>
    private string FindInteractionId(string propName, InteractionType type) {
      var curRegionId = this.townModule.GetCurrentRegionId();
      var curMap = this.townModule.GetCurrentMap();
      var mainMap = GameDB.RegionTable[curRegionId].Maps[0];
      var row = GameDB.TownInteractionTable.Rows.Find(x => {
                  return (x.RegionId == curRegionId && (x.Map == curMap || (curMap == mainMap && x.Map.IsNullOrEmpty())) && x.PropName == propName && x.InteractionType == type);
                });
      return row != null ? row.Id : string.Empty;
    }

    /// <summary>
    /// Runs every frame while playback is allowed. A running Always interaction is stopped once its
    /// quest conditions stop holding; otherwise each matching Always row is tried in table order
    /// until one starts.
    /// </summary>
    private void TryPlayAlwaysInteraction() {
      if (this.IsOnPlaying(InteractionType.Always)) {
        if (!this.runningInteractions[InteractionType.Always].InteractionId.IsNullOrEmpty() && !this.IsPlayableInteraction(this.runningInteractions[InteractionType.Always].InteractionId)) {
          this.Stop(InteractionType.Always);
        }
        return;
      }

      var curRegionId = this.townModule.GetCurrentRegionId();
      var curMap = this.townModule.GetCurrentMap();
      var mainMap = GameDB.RegionTable[curRegionId].Maps[0];
      foreach (var row in GameDB.TownInteractionTable.Rows) {
        if (row.RegionId != curRegionId || (row.Map != curMap && (!row.Map.IsNullOrEmpty() || curMap != mainMap) || row.InteractionType != InteractionType.Always)) {
          continue;
        }
        var ret = this.PlayRandom(row.Id);
        if (ret) {
          return;
        }
      }
    }

    /// <summary>
    /// Creates each missing character at the world center of a random movable cell, unflipped and
    /// at default scale, so that test data can play.
    /// </summary>
    private void Dev_SpawnNonExistCharacter(TownInteractionData targetData) {

      // NOTE : ActiveProp으로 캐릭터 누끼 노가다를 줄이기 위함-!

      var allCharacters = this.GetAllCharacterIds(targetData);
      foreach (var characterId in allCharacters) {
        if (!characterId.IsNullOrEmpty() && this.characterViewModule.FindCharacter(characterId) == null) {
          var rndPos = this.gridMap.GetRandomMovablePosition();
          var data = new TownCharacter();

          data.Name = characterId;
          data.FlipX = false;
          data.Position = this.gridMap.TransCellCenterToWorldCoord(rndPos);
          data.Rotation = Quaternion.identity;
          data.Scale = TownCharacter.DEFAULT_LOCAL_SCALE;

          var c = this.characterViewModule.CreateCharacter(characterId, (CompositeSpineCharacter)data.CreateObject(this.characterViewModule.GetViewObject()));
        }
      }
    }

    /// <summary>
    /// Only the first lock stops all interactions, resets the auto-play chore and clears
    /// isPlayable; later locks just join the set, and adding a reason twice changes nothing.
    /// </summary>
    private void LockAutoPlay(AutoPlayLock e) {
      if (this.autoPlayLocks.Count == 0) {
        this.StopAll();
        this.autoPlayChore.Reset();
        this.isPlayable = false;
      }
      this.autoPlayLocks.Add(e);
    }

    /// <summary>
    /// Playback and the auto-play loop resume only when this removal leaves the set empty.
    /// </summary>
    private void UnlockAutoPlay(AutoPlayLock e) {
      this.autoPlayLocks.Remove(e);
      if (this.autoPlayLocks.Count == 0) {
        this.isPlayable = true;
        this.autoPlayChore.Execute();
      }
    }
  }
}
