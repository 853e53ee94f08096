/*
 * Holds an ordered list of town interaction actions, edits it through a queue of deferred changes,
 * and reads and writes it as JSON. Callers reserve deletes, clones, swaps and inserts, and
 * DoChangeAction then applies them in queue order, sending an ActionChanged message after each
 * one. MakeAction builds a new action of a chosen type and copies the character id from a base
 * action when one is given. Saving writes one JSON object per action under an Actions array.
 * Loading clears all state, reads that array back and rebuilds each action from its Type field.
 */
using Melvezo;
using MT.Model;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MT
{
  public class TownInteractionData
  {
    /// <summary>
    /// Message sent once for each applied change, so listeners can refresh after every edit rather
    /// than once per batch.
    /// </summary>
    public class ActionChanged : MessageBase { }

    public const string INTERACTION_FILE_FOLDER = "Assets/MT/Resources/Cutscene/TownInteraction/";
    /// <summary>
    /// The edited sequence of actions. Every reserved change, AddAction and loading all work on
    /// this same list instance.
    /// </summary>
    List<TownInteractionAction> actionList = new List<TownInteractionAction>();

    /// <summary>
    /// Edits waiting to be applied. Deferring them leaves actionList untouched until DoChangeAction
    /// runs.
    /// </summary>
    Queue<ChangeActionData> changeActionQueue = new Queue<ChangeActionData>();

    public enum ChangeActionType
    {
      Delete = 0,
      Clone,
      Swap,
      Insert
    }
    /// <summary>
    /// One queued edit. Delete and Clone use only Action, Swap uses Index and ToUpward, and Insert
    /// uses Action and Index.
    /// </summary>
    public struct ChangeActionData
    {
      public ChangeActionType Type;
      public TownInteractionAction Action;
      public int Index;
      public bool ToUpward;
    }

    public TownInteractionData()
    {
    }

    /// <summary>
    /// Clears the list and also drops any reserved changes that have not been applied yet.
    /// </summary>
    public void Initialize()
    {
      changeActionQueue.Clear();
      actionList.Clear();
    }

    public void ReserveDelete(TownInteractionAction action)
    {
      changeActionQueue.Enqueue(new ChangeActionData { Type = ChangeActionType.Delete, Action = action });
    }

    public void ReserveClone(TownInteractionAction action)
    {
      changeActionQueue.Enqueue(new ChangeActionData { Type = ChangeActionType.Clone, Action = action });
    }

    /// <summary>
    /// Index is read against the list as it stands when this entry is applied, after any earlier
    /// entries in the queue have run.
    /// </summary>
    public void ReserveSwap(int index, bool toUpward)
    {
      changeActionQueue.Enqueue(new ChangeActionData { Type = ChangeActionType.Swap, Index = index, ToUpward = toUpward });
    }

    /// <summary>
    /// The new action is built here with MakeAction, so its character id comes from baseAction at
    /// reservation time. It is only placed at index later, inside DoChangeAction.
    /// </summary>
    public void ReserveInsert(TownInteractionAction.ActionType actionType, int index, TownInteractionAction baseAction)
    {
      changeActionQueue.Enqueue(new ChangeActionData { Type = ChangeActionType.Insert, Action = MakeAction(actionType, baseAction), Index = index });
    }

    /// <summary>
    /// Iterates over a snapshot and dequeues one entry after each change. Entries that are enqueued
    /// while handling ActionChanged stay at the back of the queue and are not applied in this pass.
    /// </summary>
    public void DoChangeAction()
    {
      List<ChangeActionData> localList = changeActionQueue.ToList();
      foreach (ChangeActionData value in localList)
      {
        switch (value.Type)
        {
          case ChangeActionType.Delete:
            DeleteAction(value.Action);
            break;
          case ChangeActionType.Clone:
            CloneAction(value.Action);
            break;
          case ChangeActionType.Swap:
            SwapAction(value.Index, value.ToUpward);
            break;
          case ChangeActionType.Insert:
            InsertAction(value.Action, value.Index);
            break;
        }
        // Removes the entry just applied. The snapshot and the queue share the same order, so the
        // front of the queue is always the entry that was just processed.
        changeActionQueue.Dequeue();
        new ActionChanged().Dispatch(null);
      }
    }

    public void AddAction(TownInteractionAction.ActionType actionType)
    {
      actionList.Add(MakeAction(actionType));
    }

    public void AddAction(TownInteractionAction action)
    {
      actionList.Add(action);
    }

    /// <summary>
    /// Builds a fresh action with default values. If baseAction is given, its CharacterId carries
    /// over, so an action inserted next to a Speech for one character starts out aimed at the same
    /// character.
    /// </summary>
    public TownInteractionAction MakeAction(TownInteractionAction.ActionType actionType, TownInteractionAction baseAction = null)
    {
      string baseCharacterId = string.Empty;

      if (baseAction != null)
      {
        switch (baseAction.Type)
        {
          // A camera action has no character, so the id stays empty.
          case TownInteractionAction.ActionType.Camera:
            //아무것도 없는 상태 유지.
            break;
          case TownInteractionAction.ActionType.Direction:
            baseCharacterId = (baseAction as TownInteractionDirectionAction).CharacterId;
            break;
          case TownInteractionAction.ActionType.Speech:
            baseCharacterId = (baseAction as TownInteractionSpeechAction).CharacterId;
            break;
          case TownInteractionAction.ActionType.Animation:
            baseCharacterId = (baseAction as TownInteractionAnimationAction).CharacterId;
            break;
          case TownInteractionAction.ActionType.Move:
          default:
            baseCharacterId = (baseAction as TownInteractionMoveAction).CharacterId;
            break;
        }
      }

      switch (actionType)
      {
        case TownInteractionAction.ActionType.Camera:
          return new TownInteractionCameraAction();
        case TownInteractionAction.ActionType.Direction:
          return new TownInteractionDirectionAction { CharacterId = baseCharacterId };
        case TownInteractionAction.ActionType.Speech:
          return new TownInteractionSpeechAction { CharacterId = baseCharacterId };
        case TownInteractionAction.ActionType.Animation:
          return new TownInteractionAnimationAction { CharacterId = baseCharacterId };
        case TownInteractionAction.ActionType.Move:
        default:
          return new TownInteractionMoveAction { CharacterId = baseCharacterId };
      }
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes a caller makes to it go straight into this
    /// object.
    /// </summary>
    public List<TownInteractionAction> GetActionList()
    {
      return actionList;
    }

    /// <summary>
    /// StreamWriter creates or overwrites the file at path.
    /// </summary>
    public void SaveToFile(string path)
    {
      using (var sw = new StreamWriter(path))
      using (var jw = new JsonTextWriter(sw))
      {
        Serialize(jw);

        jw.Close();
      }
    }

    public bool LoadFromName(string fileName)
    {
      // For example, "Intro" resolves to the folder constant followed by "Intro.json".
      return LoadFromFile($"{INTERACTION_FILE_FOLDER}{fileName}.json");
    }

    /// <summary>
    /// Returns false only when no text is loaded. Once text is found, any existing actions and
    /// pending changes are cleared before parsing.
    /// </summary>
    public bool LoadFromFile(string path)
    {
      string text = ResourcesEx.LoadText(path);
      if (text.IsNullOrEmpty())
      {
        return false;
      }

      Initialize();

      using (var sr = new StringReader(text))
      using (var jr = new JsonTextReader(sr))
      {
        // A parse error is logged and not rethrown. The method still returns true, and the list
        // keeps whatever actions were added before the error.
        try
        {
          // Moves the reader onto the first token, because a new JsonTextReader starts with no
          // current token.
          jr.Read();
          Deserialize(jr);
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      }
      return true;
    }

    /// <summary>
    /// Matches by reference, so an equal-looking copy is not removed. The loop returns right after
    /// Remove, so enumeration never continues over the changed list.
    /// </summary>
    private void DeleteAction(TownInteractionAction target)
    {
      foreach (var action in actionList)
      {
        if (ReferenceEquals(action, target))
        {
          actionList.Remove(action);
          return;
        }
      }
    }

    /// <summary>
    /// Inserts the copy directly after the original. For example, cloning B in [A, B, C] gives [A,
    /// B, B', C].
    /// </summary>
    private void CloneAction(TownInteractionAction target)
    {
      for (int i = 0; i < actionList.Count; i++)
      {
        if (ReferenceEquals(actionList[i], target))
        {
          TownInteractionAction action = actionList[i].Clone();
          actionList.Insert(i + 1, action);
          return;
        }
      }
    }

    /// <summary>
    /// Swaps the entry at index with the entry above it (index - 1) or below it (index + 1). For
    /// example, index 2 with toUpward swaps entries 2 and 1. Both positions must lie within the
    /// list.
    /// </summary>
    private void SwapAction(int index, bool toUpward)
    {
      int targetIndex = toUpward ? index - 1 : index + 1;

      TownInteractionAction tempAction = actionList[index];
      actionList[index] = actionList[targetIndex];
      actionList[targetIndex] = tempAction;
    }

    private void InsertAction(TownInteractionAction action, int index)
    {
      actionList.Insert(index, action);
    }

    #region Serializer
    /// <summary>
    /// Writes { "Actions": [ ... ] } with one object per action. The two End calls close the array
    /// first and then the root object.
    /// </summary>
    private void Serialize(JsonTextWriter w)
    {
      w.StartObject();
      w.StartArrayProperty("Actions");

      //List
      foreach (var action in actionList)
      {
        switch (action.Type)
        {
          case TownInteractionAction.ActionType.Camera:
            SerializeCameraAction(w, action as TownInteractionCameraAction);
            break;
          case TownInteractionAction.ActionType.Direction:
            SerializeDirectionAction(w, action as TownInteractionDirectionAction);
            break;
          case TownInteractionAction.ActionType.Speech:
            SerializeSpeechAction(w, action as TownInteractionSpeechAction);
            break;
          case TownInteractionAction.ActionType.Animation:
            SerializeAnimationAction(w, action as TownInteractionAnimationAction);
            break;
          case TownInteractionAction.ActionType.Move:
          default:
            SerializeMoveAction(w, action as TownInteractionMoveAction);
            break;
        }
      }

      w.End();
      w.End();
    }

    /// <summary>
    /// Type is written first because Deserialize reads it to choose the subtype. The Deserialize
    /// methods read the remaining properties in this same order, so keep the two in step when
    /// adding fields.
    /// </summary>
    private void SerializeMoveAction(JsonTextWriter w, TownInteractionMoveAction action)
    {
      w.StartObject();
      w.PropertyEnum("Type", action.Type);
      w.Property("CharacterId", action.CharacterId);
      //Move
      w.Property("UseCellCenter", action.UseCellCenter);
      w.StartObjectProperty("MoveTo");
      w.Property("X", action.MoveTo.x);
      w.Property("Y", action.MoveTo.y);
      w.End();
      //Branch
      w.PropertyEnum("Timing", action.Timing);
      w.Property("Delay", action.Delay);

      w.End();
    }

    private void SerializeAnimationAction(JsonTextWriter w, TownInteractionAnimationAction action)
    {
      w.StartObject();
      w.PropertyEnum("Type", action.Type);
      w.Property("CharacterId", action.CharacterId);
      //Animation
      w.PropertyEnum("AnimType", action.AnimType);
      w.Property("Repeat", action.Repeat);
      //Branch
      w.PropertyEnum("Timing", action.Timing);
      w.Property("Delay", action.Delay);

      w.End();
    }

    private void SerializeSpeechAction(JsonTextWriter w, TownInteractionSpeechAction action)
    {
      w.StartObject();
      w.PropertyEnum("Type", action.Type);
      w.Property("CharacterId", action.CharacterId);
      //Speech
      w.Property("Content", action.Content);
      w.Property("WithAnim", action.WithAnim);
      w.PropertyEnum("AnimType", action.AnimType);
      //Branch
      w.PropertyEnum("Timing", action.Timing);
      w.Property("Delay", action.Delay);
      // ContentType and AnimRepeat come after Delay. On reading they are optional and fall back to
      // Text and 1.
      w.PropertyEnum("ContentType", action.ContentType);
      w.Property("AnimRepeat", action.AnimRepeat);
      w.End();
    }

    private void SerializeDirectionAction(JsonTextWriter w, TownInteractionDirectionAction action)
    {
      w.StartObject();
      w.PropertyEnum("Type", action.Type);
      w.Property("CharacterId", action.CharacterId);
      //Direction
      w.PropertyEnum("Mode", action.Mode);
      w.PropertyEnum("Direction", action.Direction);
      w.Property("TargetCharacter", action.TargetCharacter);
      //Branch
      w.PropertyEnum("Timing", action.Timing);
      w.Property("Delay", action.Delay);

      w.End();
    }

    /// <summary>
    /// Camera actions write no CharacterId, and DeserializeCameraAction does not read one.
    /// </summary>
    private void SerializeCameraAction(JsonTextWriter w, TownInteractionCameraAction action)
    {
      w.StartObject();
      w.PropertyEnum("Type", action.Type);
      //Camera
      w.PropertyEnum("Mode", action.Mode);
      w.Property("CameraSize", action.CameraSize);
      w.Property("TargetPosition", action.TargetPosition);
      w.Property("TargetCharacter", action.TargetCharacter);
      w.Property("Offset", action.Offset);
      //Branch
      w.PropertyEnum("Timing", action.Timing);
      w.Property("Delay", action.Delay);

      w.End();
    }

    /// <summary>
    /// Reads the Type string from each object and hands the reader to the matching subtype method,
    /// which reads the rest of that object's properties. A type that matches none of the listed
    /// cases is read as a Move action.
    /// </summary>
    void Deserialize(JsonTextReader r)
    {
      r.StartObject();
      r.PropertyName("Actions");
      r.StartArray();
      while (r.TryEndArray() == false)
      {
        r.StartObject();

        string type;

        r.Property("Type", out type);

        TownInteractionAction action;

        switch (type.ToEnum<TownInteractionAction.ActionType>())
        {
          case TownInteractionAction.ActionType.Camera:
            action = DeserializeCameraAction(r);
            break;
          case TownInteractionAction.ActionType.Direction:
            action = DeserializeDirectionAction(r);
            break;
          case TownInteractionAction.ActionType.Speech:
            action = DeserializeSpeechAction(r);
            break;
          case TownInteractionAction.ActionType.Animation:
            action = DeserializeAnimationAction(r);
            break;
          case TownInteractionAction.ActionType.Move:
          default:
            action = DeserializeMoveAction(r);
            break;
        }
        AddAction(action);

        // Closes the action object after the subtype method has read its properties.
        r.EndObject();
      }
      r.EndObject();
    }

    private TownInteractionMoveAction DeserializeMoveAction(JsonTextReader r)
    {
      TownInteractionMoveAction action = new TownInteractionMoveAction();

      //BaseAction
      r.Property("CharacterId", out action.CharacterId);
      //Move
      if (r.TryProperty("UseCellCenter", out action.UseCellCenter, false))
      {
        r.PropertyName("MoveTo");
        r.StartObject();
        r.Property("X", out float x);
        r.Property("Y", out float y);
        action.MoveTo = new PointF(x, y);
        r.EndObject();
      }
      else
      {
        action.UseCellCenter = true;
        r.PropertyName("MoveTo");
        r.StartObject();
        r.Property("X", out int x);
        r.Property("Y", out int y);
        action.MoveTo = new PointF(x, y);
        r.EndObject();
      }
      //Branch
      r.PropertyEnum("Timing", out action.Timing);
      r.Property("Delay", out action.Delay);

      return action;
    }

    private TownInteractionAnimationAction DeserializeAnimationAction(JsonTextReader r)
    {
      TownInteractionAnimationAction action = new TownInteractionAnimationAction();

      //BaseAction
      r.Property("CharacterId", out action.CharacterId);
      //Animation
      r.PropertyEnum("AnimType", out action.AnimType);
      r.Property("Repeat", out action.Repeat);
      //Branch
      r.PropertyEnum("Timing", out action.Timing);
      r.Property("Delay", out action.Delay);

      return action;
    }

    private TownInteractionSpeechAction DeserializeSpeechAction(JsonTextReader r)
    {
      TownInteractionSpeechAction action = new TownInteractionSpeechAction();

      //BaseAction
      r.Property("CharacterId", out action.CharacterId);
      //Speech
      r.Property("Content", out action.Content);
      r.Property("WithAnim", out action.WithAnim);
      r.PropertyEnum("AnimType", out action.AnimType);
      //Branch
      r.PropertyEnum("Timing", out action.Timing);
      r.Property("Delay", out action.Delay);
      // Missing ContentType and AnimRepeat fall back to Text and 1, the same defaults the speech
      // action's constructor sets.
      r.TryPropertyEnum("ContentType", out action.ContentType, CharacterSpeech.ContentType.Text);
      r.TryProperty("AnimRepeat", out action.AnimRepeat, 1);

      return action;
    }

    private TownInteractionDirectionAction DeserializeDirectionAction(JsonTextReader r)
    {
      TownInteractionDirectionAction action = new TownInteractionDirectionAction();

      //BaseAction
      r.Property("CharacterId", out action.CharacterId);
      //Direction
      r.PropertyEnum("Mode", out action.Mode);
      r.PropertyEnum("Direction", out action.Direction);
      r.Property("TargetCharacter", out action.TargetCharacter);
      //Branch
      r.PropertyEnum("Timing", out action.Timing);
      r.Property("Delay", out action.Delay);

      return action;
    }

    private TownInteractionCameraAction DeserializeCameraAction(JsonTextReader r)
    {
      TownInteractionCameraAction action = new TownInteractionCameraAction();

      //Camera
      r.PropertyEnum("Mode", out action.Mode);
      r.Property("CameraSize", out action.CameraSize);
      r.Property("TargetPosition", out action.TargetPosition);
      r.Property("TargetCharacter", out action.TargetCharacter);
      r.Property("Offset", out action.Offset);
      //Branch
      r.PropertyEnum("Timing", out action.Timing);
      r.Property("Delay", out action.Delay);
      return action;
    }
    #endregion
  }
}
