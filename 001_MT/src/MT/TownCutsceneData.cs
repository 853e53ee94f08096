/*
 * Keeps a cutscene's ordered list of actions, lets edits to that list be queued and applied later
 * in one batch, and reads and writes the list as JSON. The Reserve methods only enqueue a
 * ChangeActionData; DoChangeAction then applies the queue in order against actionList and
 * dispatches ActionChanged after each step. SaveToFile writes each action as one JSON object,
 * picking a per-type writer from the action's Type. LoadFromFile clears both collections, reads
 * each object's Type first and passes the reader to the matching per-type reader. The reader moves
 * forward through the tokens, so each per-type reader consumes properties in the order its writer
 * emits them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Melvezo;
using MT;
using MT.Common;
using MT.Model;
using Newtonsoft.Json;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// Holds one editable cutscene. actionList is the play order, and changeActionQueue holds edits
    /// that have been requested but not yet applied. Nothing in actionList changes until
    /// DoChangeAction runs, except through AddAction, Initialize and loading.
    /// </summary>
    public class TownCutsceneData
    {
        /// <summary>
        /// Message sent once per applied queued edit, so listeners can refresh after each change
        /// instead of once per batch.
        /// </summary>
        public class ActionChanged : MessageBase
        {

        }

        /// <summary>
        /// Folder prefix used by LoadFromName. It ends in a slash so a bare file name can be
        /// appended directly.
        /// </summary>
        public const string CUTSCENE_FILE_FOLDER = "Assets/MT/Resources/Cutscene/TownCutscene/";

        /// <summary>
        /// Actions in play order. Entries are matched by reference in DeleteAction and CloneAction,
        /// so the same instance added twice is two slots that share one object.
        /// </summary>
        private List<TownCutsceneAction> actionList = new List<TownCutsceneAction>();
        /// <summary>
        /// Pending edits, applied first in, first out by DoChangeAction.
        /// </summary>
        private Queue<ChangeActionData> changeActionQueue = new Queue<ChangeActionData>();

        public TownCutsceneData()
        {

        }

        /// <summary>
        /// Empties both the pending edits and the action list. LoadFromFile calls this before
        /// parsing so a load replaces the previous contents instead of adding to them.
        /// </summary>
        public void Initialize()
        {
            changeActionQueue.Clear();
            actionList.Clear();
        }

        /// <summary>
        /// Only records the request. The action stays in the list until DoChangeAction runs, and it
        /// is then found by reference, not by position.
        /// </summary>
        public void ReserveDelete(TownCutsceneAction action)
        {
            changeActionQueue.Enqueue(new ChangeActionData { Type = ChangeActionType.Delete, Action = action });
        }

        /// <summary>
        /// Deferred like ReserveDelete. The copy is made when the queue is applied, from the
        /// action's state at that moment, not from its state now.
        /// </summary>
        public void ReserveClone(TownCutsceneAction action)
        {
            changeActionQueue.Enqueue(new ChangeActionData { Type = ChangeActionType.Clone, Action = action });
        }

        /// <summary>
        /// index is the position at apply time. toUpward true swaps with index - 1 and false swaps
        /// with index + 1, so earlier queued inserts or deletes shift which actions are swapped.
        /// </summary>
        public void ReserveSwap(int index, bool toUpward)
        {
            changeActionQueue.Enqueue(new ChangeActionData { Type = ChangeActionType.Swap, Index = index, ToUpward = toUpward });
        }

        /// <summary>
        /// The new action is built now, not when the queue is applied, so its character id comes
        /// from baseAction as it is at this call. index is used with List.Insert later, so it must
        /// be between 0 and the list count at apply time.
        /// </summary>
        public void ReserveInsert(TownCutsceneAction.ActionType actionType, int index, TownCutsceneAction baseAction)
        {
            changeActionQueue.Enqueue(new ChangeActionData { Type = ChangeActionType.Insert, Action = MakeAction(actionType, baseAction), Index = index });
        }

        /// <summary>
        /// Paste appends the given instance itself at the end of the list. Pasting the same object
        /// twice leaves one object in two slots.
        /// </summary>
        public void ReservePaste(TownCutsceneAction action)
        {
            changeActionQueue.Enqueue(new ChangeActionData { Type = ChangeActionType.Paste, Action = action });
        }

        /// <summary>
        /// Iterates a snapshot of the queue, so anything enqueued while this runs, for example by
        /// an ActionChanged listener, stays queued for the next call. Each entry is dequeued only
        /// after its edit succeeds. If an edit throws, such as a swap past either end, that entry
        /// stays at the front of the queue and the loop stops.
        /// </summary>
        public void DoChangeAction()
        {
            foreach (ChangeActionData action in this.changeActionQueue.ToList())
            {
                switch (action.Type)
                {
                    case ChangeActionType.Delete:
                        DeleteAction(action.Action);
                        break;
                    case ChangeActionType.Clone:
                        CloneAction(action.Action);
                        break;
                    case ChangeActionType.Swap:
                        SwapAction(action.Index, action.ToUpward);
                        break;
                    case ChangeActionType.Insert:
                        InsertAction(action.Action, action.Index);
                        break;
                    case ChangeActionType.Paste:
                        AddAction(action.Action);
                        break;
                }

                // Dequeue removes the head, which is the same entry as the current snapshot item
                // because entries are applied in queue order.
                this.changeActionQueue.Dequeue();
                // Sent after every single edit, so a batch of three reserved edits produces three
                // messages.
                new ActionChanged().Dispatch();
            }
        }

        /// <summary>
        /// Kind of deferred edit. It selects which fields of ChangeActionData are used when the
        /// edit is applied.
        /// </summary>
        public enum ChangeActionType
        {
            Delete,
            Clone,
            Swap,
            Insert,
            Paste
        }

        /// <summary>
        /// One queued edit. Delete, Clone, Insert and Paste use Action. Swap and Insert use Index.
        /// Only Swap uses ToUpward, and fields that an edit does not use keep their defaults.
        /// </summary>
        public struct ChangeActionData
        {
            public ChangeActionType Type;
            public TownCutsceneAction Action;
            public int Index;
            public bool ToUpward;
        }

        /// <summary>
        /// Appends a new, default-filled action of the given type right away, without going through
        /// the queue and without sending ActionChanged.
        /// </summary>
        public void AddAction(TownCutsceneAction.ActionType actionType)
        {
            actionList.Add(MakeAction(actionType, null));
        }

        /// <summary>
        /// Appends immediately. Deserialize uses this for every loaded action, and Paste uses it
        /// when the queue is applied.
        /// </summary>
        public void AddAction(TownCutsceneAction action)
        {
            actionList.Add(action);
        }

        /// <summary>
        /// Builds a new action of the requested type. Disguise, Direction, Speech, Animation and
        /// Move start with the character id of baseAction, and the other types ignore baseAction.
        /// Without a baseAction the id stays empty. Spawn and any value not listed both produce a
        /// spawn action.
        /// </summary>
        public TownCutsceneAction MakeAction(TownCutsceneAction.ActionType actionType, TownCutsceneAction baseAction = null)
        {
            string characterId = string.Empty;
            if (baseAction != null)
            {
                characterId = baseAction.GetCharacterIdOrEmpty();
            }

            TownCutsceneAction action;
            switch (actionType)
            {
                case TownCutsceneAction.ActionType.Sound:
                    action = new TownCutsceneSoundAction();
                    break;
                case TownCutsceneAction.ActionType.Disguise:
                    action = new TownCutsceneDisguiseAction { CharacterId = characterId };
                    break;
                case TownCutsceneAction.ActionType.Transition:
                    action = new TownCutsceneTransitionAction();
                    break;
                case TownCutsceneAction.ActionType.Map:
                    action = new TownCutsceneMapAction();
                    break;
                case TownCutsceneAction.ActionType.Prop:
                    action = new TownCutscenePropAction();
                    break;
                case TownCutsceneAction.ActionType.Camera:
                    action = new TownCutsceneCameraAction();
                    break;
                case TownCutsceneAction.ActionType.Reward:
                    action = new TownCutsceneRewardAction();
                    break;
                case TownCutsceneAction.ActionType.Direction:
                    action = new TownCutsceneDirectionAction { CharacterId = characterId };
                    break;
                case TownCutsceneAction.ActionType.Speech:
                    action = new TownCutsceneSpeechAction { CharacterId = characterId };
                    break;
                case TownCutsceneAction.ActionType.Animation:
                    action = new TownCutsceneAnimationAction { CharacterId = characterId };
                    break;
                case TownCutsceneAction.ActionType.Move:
                    action = new TownCutsceneMoveAction { CharacterId = characterId };
                    break;
                case TownCutsceneAction.ActionType.Spawn:
                default:
                    action = new TownCutsceneSpawnAction();
                    break;
            }

            return action;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it act on this cutscene
        /// directly and skip the queue and the ActionChanged messages.
        /// </summary>
        public List<TownCutsceneAction> GetActionList()
        {
            return actionList;
        }

        /// <summary>
        /// Writes the whole action list to path as one JSON object holding an Actions array.
        /// StreamWriter replaces any file already at path.
        /// </summary>
        public void SaveToFile(string path)
        {
            using (JsonTextWriter writer = new JsonTextWriter(new StreamWriter(path)))
            {
                Serialize(writer);
                writer.Close();
            }
        }

        /// <summary>
        /// Builds a resource path from the bare name, e.g. "Intro" becomes the folder constant
        /// followed by Intro.json, and returns LoadFromFile's result.
        /// </summary>
        public bool LoadFromName(string fileName)
        {
            return LoadFromFile($"{CUTSCENE_FILE_FOLDER}{fileName}.json");
        }

        /// <summary>
        /// Returns false without touching the current data when the text is null or empty.
        /// Otherwise the current list and queue are cleared first. A parse exception is logged and
        /// swallowed, and the method still returns true, keeping whatever actions were read before
        /// the failure.
        /// </summary>
        public bool LoadFromFile(string path)
        {
            string content = Melvezo.ResourcesEx.LoadText(path);
            if (content.IsNullOrEmpty())
            {
                return false;
            }

            Initialize();
            using (StringReader stringReader = new StringReader(content))
            {
                using (JsonTextReader reader = new JsonTextReader(stringReader))
                {
                    try
                    {
                        // Moves the reader onto the first token, the opening brace that
                        // Deserialize expects to find.
                        reader.Read();
                        Deserialize(reader);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Removes the first entry that is the same object as target, and does nothing if none is.
        /// The break is needed because removing during foreach would make the enumerator throw on
        /// its next step.
        /// </summary>
        private void DeleteAction(TownCutsceneAction target)
        {
            foreach (var action in actionList)
            {
                if (ReferenceEquals(action, target))
                {
                    actionList.Remove(action);
                    break;
                }
            }
        }

        /// <summary>
        /// Inserts a copy directly after the first entry that is the same object as target. The
        /// break stops the search at once, so the inserted copy at i + 1 is never examined. Does
        /// nothing if target is not in the list.
        /// </summary>
        private void CloneAction(TownCutsceneAction target)
        {
            for (int i = 0; i < actionList.Count; ++i)
            {
                if (ReferenceEquals(actionList[i], target))
                {
                    var clone = actionList[i].Clone();
                    actionList.Insert(i + 1, clone);
                    break;
                }
            }
        }

        /// <summary>
        /// Swaps the entry at index with its neighbour, e.g. index 2 with toUpward true exchanges
        /// entries 1 and 2. Index 0 upward or the last index downward is outside the list and
        /// throws.
        /// </summary>
        private void SwapAction(int index, bool toUpward)
        {
            int target = toUpward ? index - 1 : index + 1;
            var action = actionList[index];
            actionList[index] = actionList[target];
            actionList[target] = action;
        }

        /// <summary>
        /// List.Insert accepts 0 through Count, where Count appends at the end. Any other index
        /// throws.
        /// </summary>
        private void InsertAction(TownCutsceneAction action, int index)
        {
            actionList.Insert(index, action);
        }

        /// <summary>
        /// Writes { "Actions": [ ... ] }, with one object per action in list order. Type decides
        /// which writer is used, and each writer casts the action to its matching class. Spawn and
        /// any unlisted type share the spawn writer, the same fallback Deserialize uses when
        /// reading.
        /// </summary>
        private void Serialize(JsonTextWriter w)
        {
            w.StartObject();
            {
                w.StartArrayProperty("Actions");
                foreach (TownCutsceneAction action in actionList)
                {
                    switch (action.Type)
                    {
                        case TownCutsceneAction.ActionType.Sound: SerializeSoundAction(w, action as TownCutsceneSoundAction); break;
                        case TownCutsceneAction.ActionType.Disguise: SerializeDisguiseAction(w, action as TownCutsceneDisguiseAction); break;
                        case TownCutsceneAction.ActionType.Transition: SerializeTransitionAction(w, action as TownCutsceneTransitionAction); break;
                        case TownCutsceneAction.ActionType.Map: SerializeMapAction(w, action as TownCutsceneMapAction); break;
                        case TownCutsceneAction.ActionType.Prop: SerializePropAction(w, action as TownCutscenePropAction); break;
                        case TownCutsceneAction.ActionType.Camera: SerializeCameraAction(w, action as TownCutsceneCameraAction); break;
                        case TownCutsceneAction.ActionType.Reward: SerializeRewardAction(w, action as TownCutsceneRewardAction); break;
                        case TownCutsceneAction.ActionType.Direction: SerializeDirectionAction(w, action as TownCutsceneDirectionAction); break;
                        case TownCutsceneAction.ActionType.Speech: SerializeSpeechAction(w, action as TownCutsceneSpeechAction); break;
                        case TownCutsceneAction.ActionType.Animation: SerializeAnimationAction(w, action as TownCutsceneAnimationAction); break;
                        case TownCutsceneAction.ActionType.Move: SerializeMoveAction(w, action as TownCutsceneMoveAction); break;
                        case TownCutsceneAction.ActionType.Spawn:
                        default: SerializeSpawnAction(w, action as TownCutsceneSpawnAction); break;
                    }
                }
                // This first End closes the Actions array, and the one after the block closes the
                // outer object.
                w.End();
            }
            w.End();
        }

        /// <summary>
        /// Every writer starts with Type, because Deserialize reads Type before handing the reader
        /// to the per-type reader. The order of the remaining properties matches
        /// DeserializeSpawnAction.
        /// </summary>
        private void SerializeSpawnAction(JsonTextWriter w, TownCutsceneSpawnAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.Property("CharacterId", action.CharacterId);
                w.Property("UseCellCenter", action.UseCellCenter);
                // Position is written as a nested object whose X and Y are the float components.
                w.PropertyName("Position");
                w.StartObject();
                {
                    w.Property("X", action.Position.x);
                    w.Property("Y", action.Position.y);
                }
                w.End();
                w.PropertyEnum("Direction", action.Direction);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
            }
            w.End();
        }

        /// <summary>
        /// Same layout as the spawn writer, with MoveTo in place of Position and NoAnim in place of
        /// Direction. DeserializeMoveAction reads in this order.
        /// </summary>
        private void SerializeMoveAction(JsonTextWriter w, TownCutsceneMoveAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.Property("CharacterId", action.CharacterId);
                w.Property("UseCellCenter", action.UseCellCenter);
                w.PropertyName("MoveTo");
                w.StartObject();
                {
                    w.Property("X", action.MoveTo.x);
                    w.Property("Y", action.MoveTo.y);
                }
                w.End();
                w.Property("NoAnim", action.NoAnim);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
            }
            w.End();
        }

        /// <summary>
        /// Writes the animation fields in the order DeserializeAnimationAction reads them.
        /// </summary>
        private void SerializeAnimationAction(JsonTextWriter w, TownCutsceneAnimationAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.Property("CharacterId", action.CharacterId);
                w.PropertyEnum("AnimType", action.AnimType);
                w.Property("Repeat", action.Repeat);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
            }
            w.End();
        }

        /// <summary>
        /// ContentType and the fields after it are written last. DeserializeSpeechAction reads them
        /// with defaults, so files saved before these were added still load.
        /// </summary>
        private void SerializeSpeechAction(JsonTextWriter w, TownCutsceneSpeechAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.Property("CharacterId", action.CharacterId);
                w.PropertyEnum("BubbleType", action.BubbleType);
                w.Property("Content", action.Content);
                w.Property("WithAnim", action.WithAnim);
                w.PropertyEnum("AnimType", action.AnimType);
                w.Property("ShowQuestNotice", action.ShowQuestNotice);
                // QuestId is a collection. The reader accepts either an array or a single value
                // here.
                w.Property("QuestId", action.QuestId);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
                w.PropertyEnum("ContentType", action.ContentType);
                w.Property("AnimRepeat", action.AnimRepeat);
                w.Property("WithSound", action.WithSound);
                w.Property("SoundName", action.SoundName);
                w.Property("SoundRepeat", action.SoundRepeat);
                w.Property("SoundDelay", action.SoundDelay);
            }
            w.End();
        }

        /// <summary>
        /// Writes the direction fields in the order DeserializeDirectionAction reads them.
        /// </summary>
        private void SerializeDirectionAction(JsonTextWriter w, TownCutsceneDirectionAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.Property("CharacterId", action.CharacterId);
                w.PropertyEnum("Mode", action.Mode);
                w.PropertyEnum("Direction", action.Direction);
                w.Property("TargetCharacter", action.TargetCharacter);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
            }
            w.End();
        }

        /// <summary>
        /// RewardInfo writes its own nested value right after the property name.
        /// </summary>
        private void SerializeRewardAction(JsonTextWriter w, TownCutsceneRewardAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.PropertyName("RewardInfo");
                RewardInfo.Serialize(w, action.RewardInfo);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
            }
            w.End();
        }

        /// <summary>
        /// Field order matches DeserializeCameraAction. UseSpecificPosition comes last because the
        /// reader treats it as optional, defaulting to true when absent.
        /// </summary>
        private void SerializeCameraAction(JsonTextWriter w, TownCutsceneCameraAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.PropertyEnum("Mode", action.Mode);
                w.Property("CameraSize", action.CameraSize);
                w.Property("TargetPosition", action.TargetPosition);
                w.Property("TargetCharacter", action.TargetCharacter);
                w.Property("Offset", action.Offset);
                w.Property("ConversationTargets", action.ConversationTargets);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
                w.Property("UseSpecificPosition", action.UseSpecificPosition);
            }
            w.End();
        }

        /// <summary>
        /// Entries with a null or empty PropName are skipped, so the saved list can be shorter than
        /// the one in memory. Reloading only brings back the named entries.
        /// </summary>
        private void SerializePropAction(JsonTextWriter w, TownCutscenePropAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.StartArrayProperty("PropChangeDataList");
                foreach (PropChangeData data in action.PropChangeDataList)
                {
                    if (data.PropName.IsNullOrEmpty())
                    {
                        continue;
                    }

                    w.StartObject();
                    {
                        w.PropertyEnum("ViewType", data.ViewType);
                        w.Property("PropName", data.PropName);
                        w.Property("IsActive", data.IsActive);
                        w.Property("Delay", data.Delay);
                    }
                    w.End();
                }
                w.End();
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
                w.Property("UseSimpleAnimation", action.UseSimpleAnimation);
            }
            w.End();
        }

        /// <summary>
        /// Map comes last and the camera fields are optional in DeserializeMapAction, so they can
        /// be missing from a file.
        /// </summary>
        private void SerializeMapAction(JsonTextWriter w, TownCutsceneMapAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.Property("EpisodeId", action.EpisodeId);
                w.Property("UseCameraSetting", action.UseCameraSetting);
                w.Property("InitialCameraSize", action.InitialCameraSize);
                w.Property("InitialCameraPosition", action.InitialCameraPosition);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
                w.Property("Map", action.Map);
            }
            w.End();
        }

        /// <summary>
        /// Illustrations is always written. The reader only reads it depending on what it gets back
        /// for UseIllustration.
        /// </summary>
        private void SerializeTransitionAction(JsonTextWriter w, TownCutsceneTransitionAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.Property("DarkDuration", action.DarkDuration);
                w.Property("NoticeTextKey", action.NoticeTextKey);
                w.Property("UseIllustration", action.UseIllustration);
                w.Property("Illustrations", action.Illustrations);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
            }
            w.End();
        }

        /// <summary>
        /// Restore and AllowNotHave are optional when read. Both reward infos are always written
        /// and always read.
        /// </summary>
        private void SerializeDisguiseAction(JsonTextWriter w, TownCutsceneDisguiseAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.Property("CharacterId", action.CharacterId);
                w.Property("Restore", action.Restore);
                w.Property("AllowNotHave", action.AllowNotHave);
                w.PropertyName("ClothRewardInfo");
                RewardInfo.Serialize(w, action.ClothRewardInfo);
                w.PropertyName("CosmeticRewardInfo");
                RewardInfo.Serialize(w, action.CosmeticRewardInfo);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
            }
            w.End();
        }

        /// <summary>
        /// Writes the sound fields in the order DeserializeSoundAction reads them.
        /// </summary>
        private void SerializeSoundAction(JsonTextWriter w, TownCutsceneSoundAction action)
        {
            w.StartObject();
            {
                w.PropertyEnum("Type", action.Type);
                w.Property("SoundName", action.SoundName);
                w.Property("Repeat", action.Repeat);
                w.PropertyEnum("Timing", action.Timing);
                w.Property("Delay", action.Delay);
            }
            w.End();
        }

        /// <summary>
        /// Expects the reader on the outer start object. For each element of Actions it reads Type,
        /// lets the matching reader consume the rest of that object, appends the result, then
        /// closes the object. A Type value that is not listed is read as a spawn action.
        /// </summary>
        private void Deserialize(JsonTextReader r)
        {
            r.StartObject();
            {
                r.PropertyName("Actions");
                r.StartArray();
                {
                    while (!r.TryEndArray())
                    {
                        r.StartObject();
                        {
                            TownCutsceneAction.ActionType actionType;
                            r.PropertyEnum("Type", out actionType);
                            TownCutsceneAction action;
                            switch (actionType)
                            {
                                case TownCutsceneAction.ActionType.Sound: action = DeserializeSoundAction(r); break;
                                case TownCutsceneAction.ActionType.Disguise: action = DeserializeDisguiseAction(r); break;
                                case TownCutsceneAction.ActionType.Transition: action = DeserializeTransitionAction(r); break;
                                case TownCutsceneAction.ActionType.Map: action = DeserializeMapAction(r); break;
                                case TownCutsceneAction.ActionType.Prop: action = DeserializePropAction(r); break;
                                case TownCutsceneAction.ActionType.Camera: action = DeserializeCameraAction(r); break;
                                case TownCutsceneAction.ActionType.Reward: action = DeserializeRewardAction(r); break;
                                case TownCutsceneAction.ActionType.Direction: action = DeserializeDirectionAction(r); break;
                                case TownCutsceneAction.ActionType.Speech: action = DeserializeSpeechAction(r); break;
                                case TownCutsceneAction.ActionType.Animation: action = DeserializeAnimationAction(r); break;
                                case TownCutsceneAction.ActionType.Move: action = DeserializeMoveAction(r); break;
                                case TownCutsceneAction.ActionType.Spawn:
                                default: action = DeserializeSpawnAction(r); break;
                            }
                            AddAction(action);
                        }
                        // Closes one action's object, so each per-type reader must stop right
                        // after its last property.
                        r.EndObject();
                    }
                }
                r.EndObject();
            }
        }

        /// <summary>
        /// Reads what SerializeSpawnAction writes after Type. The Position layout depends on what
        /// TryProperty returns for UseCellCenter.
        /// </summary>
        private TownCutsceneSpawnAction DeserializeSpawnAction(JsonTextReader r)
        {
            TownCutsceneSpawnAction action = new TownCutsceneSpawnAction();
            r.Property("CharacterId", out action.CharacterId);
            // When this returns true, X and Y are read straight into the float fields of Position.
            if (r.TryProperty("UseCellCenter", out action.UseCellCenter, false))
            {
                r.PropertyName("Position");
                r.StartObject();
                {
                    r.Property("X", out action.Position.x);
                    r.Property("Y", out action.Position.y);
                }
                r.EndObject();
            }
            else
            {
                // Otherwise UseCellCenter is forced to true, and X and Y are read as ints and
                // widened into a PointF, e.g. X 3 and Y 5 become PointF(3, 5).
                action.UseCellCenter = true;
                r.PropertyName("Position");
                r.StartObject();
                {
                    int x, y;
                    r.Property("X", out x);
                    r.Property("Y", out y);
                    action.Position = new PointF(x, y);
                }
                r.EndObject();
            }
            r.PropertyEnum("Direction", out action.Direction);
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            return action;
        }

        /// <summary>
        /// Mirrors DeserializeSpawnAction for MoveTo, including forcing UseCellCenter to true and
        /// reading integer X and Y in the fallback branch.
        /// </summary>
        private TownCutsceneMoveAction DeserializeMoveAction(JsonTextReader r)
        {
            TownCutsceneMoveAction action = new TownCutsceneMoveAction();
            r.Property("CharacterId", out action.CharacterId);
            if (r.TryProperty("UseCellCenter", out action.UseCellCenter, false))
            {
                r.PropertyName("MoveTo");
                r.StartObject();
                {
                    r.Property("X", out action.MoveTo.x);
                    r.Property("Y", out action.MoveTo.y);
                }
                r.EndObject();
            }
            else
            {
                // With UseCellCenter forced on, coordinates read as ints land on whole values,
                // e.g. 4 and 7 become PointF(4, 7).
                action.UseCellCenter = true;
                r.PropertyName("MoveTo");
                r.StartObject();
                {
                    int x, y;
                    r.Property("X", out x);
                    r.Property("Y", out y);
                    action.MoveTo = new PointF(x, y);
                }
                r.EndObject();
            }
            r.Property("NoAnim", out action.NoAnim);
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            return action;
        }

        /// <summary>
        /// Reads the animation fields in the order SerializeAnimationAction writes them. All of
        /// them are required.
        /// </summary>
        private TownCutsceneAnimationAction DeserializeAnimationAction(JsonTextReader r)
        {
            TownCutsceneAnimationAction action = new TownCutsceneAnimationAction();
            r.Property("CharacterId", out action.CharacterId);
            r.PropertyEnum("AnimType", out action.AnimType);
            r.Property("Repeat", out action.Repeat);
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            return action;
        }

        /// <summary>
        /// The first fields are required. ContentType and the sound fields are optional, with
        /// defaults for files that lack them.
        /// </summary>
        private TownCutsceneSpeechAction DeserializeSpeechAction(JsonTextReader r)
        {
            TownCutsceneSpeechAction action = new TownCutsceneSpeechAction();
            r.Property("CharacterId", out action.CharacterId);
            r.PropertyEnum("BubbleType", out action.BubbleType);
            r.Property("Content", out action.Content);
            r.Property("WithAnim", out action.WithAnim);
            r.PropertyEnum("AnimType", out action.AnimType);
            r.Property("ShowQuestNotice", out action.ShowQuestNotice);
            // QuestId may be a JSON array or a single value. Either way each value is stored as
            // its string form and added to the action's existing QuestId collection.
            r.PropertyName("QuestId");
            if (r.TokenType == JsonToken.StartArray)
            {
                r.StartArray();
                while (!r.TryEndArray())
                {
                    action.QuestId.Add(r.Value.ToString());
                    // Advances past the value just taken, so TryEndArray sees the next element or
                    // the closing bracket.
                    r.Read();
                }
            }
            else
            {
                action.QuestId.Add(r.Value.ToString());
                // A single value is also stepped over, leaving the reader on the Timing property
                // name.
                r.Read();
            }

            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);

            // Defaults: Text content, one animation repeat, no sound, empty sound name, one sound
            // repeat and zero sound delay.
            r.TryPropertyEnum("ContentType", out action.ContentType, CharacterSpeech.ContentType.Text);
            r.TryProperty("AnimRepeat", out action.AnimRepeat, 1);
            r.TryProperty("WithSound", out action.WithSound, false);
            r.TryProperty("SoundName", out action.SoundName, string.Empty);
            r.TryProperty("SoundRepeat", out action.SoundRepeat, 1);
            r.TryProperty("SoundDelay", out action.SoundDelay, 0f);
            return action;
        }

        /// <summary>
        /// Reads the direction fields in the order SerializeDirectionAction writes them.
        /// </summary>
        private TownCutsceneDirectionAction DeserializeDirectionAction(JsonTextReader r)
        {
            TownCutsceneDirectionAction action = new TownCutsceneDirectionAction();
            r.Property("CharacterId", out action.CharacterId);
            r.PropertyEnum("Mode", out action.Mode);
            r.PropertyEnum("Direction", out action.Direction);
            r.Property("TargetCharacter", out action.TargetCharacter);
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            return action;
        }

        /// <summary>
        /// RewardInfo.Deserialize consumes the nested value that follows the property name.
        /// </summary>
        private TownCutsceneRewardAction DeserializeRewardAction(JsonTextReader r)
        {
            TownCutsceneRewardAction action = new TownCutsceneRewardAction();
            r.PropertyName("RewardInfo");
            RewardInfo.Deserialize(r, out action.RewardInfo);
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            return action;
        }

        /// <summary>
        /// ConversationTargets is passed as the existing collection rather than with out, so its
        /// values go into the collection the new action already holds. UseSpecificPosition defaults
        /// to true when absent.
        /// </summary>
        private TownCutsceneCameraAction DeserializeCameraAction(JsonTextReader r)
        {
            TownCutsceneCameraAction action = new TownCutsceneCameraAction();
            r.PropertyEnum("Mode", out action.Mode);
            r.Property("CameraSize", out action.CameraSize);
            r.Property("TargetPosition", out action.TargetPosition);
            r.Property("TargetCharacter", out action.TargetCharacter);
            r.Property("Offset", out action.Offset);
            r.Property("ConversationTargets", action.ConversationTargets);
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            r.TryProperty("UseSpecificPosition", out action.UseSpecificPosition, true);
            return action;
        }

        /// <summary>
        /// Clears the list first so it holds only the loaded entries, whatever the constructor put
        /// in it.
        /// </summary>
        private TownCutscenePropAction DeserializePropAction(JsonTextReader r)
        {
            TownCutscenePropAction action = new TownCutscenePropAction();
            action.PropChangeDataList.Clear();
            r.PropertyName("PropChangeDataList");
            r.StartArray();
            while (!r.TryEndArray())
            {
                r.StartObject();
                {
                    string propName;
                    bool isActive;
                    float delay;
                    TownViewType viewType;
                    r.PropertyEnum("ViewType", out viewType);
                    r.Property("PropName", out propName);
                    r.Property("IsActive", out isActive);
                    r.Property("Delay", out delay);
                    // Closes the entry object before building the PropChangeData from the four
                    // locals.
                    r.EndObject();
                    action.PropChangeDataList.Add
                    (new PropChangeData
                        {
                            ViewType = viewType,
                            PropName = propName,
                            IsActive = isActive,
                            Delay = delay
                        }
                    );
                }
            }
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            r.TryProperty("UseSimpleAnimation", out action.UseSimpleAnimation, false);
            return action;
        }

        private TownCutsceneMapAction DeserializeMapAction(JsonTextReader r)
        {
            TownCutsceneMapAction action = new TownCutsceneMapAction();
            r.Property("EpisodeId", out action.EpisodeId);
            // The stored EpisodeId is replaced by StoryStorage's corrected id right after reading,
            // so a save followed by a load can change this value.
            action.EpisodeId = StoryStorage.GetCorrectedRegionId(action.EpisodeId);
            r.TryProperty("UseCameraSetting", out action.UseCameraSetting, false);
            r.TryProperty("InitialCameraSize", out action.InitialCameraSize, 0f);
            // Optional camera setup. It defaults to off, size 0 and Vector3.zero, and Map defaults
            // to null.
            r.TryProperty("InitialCameraPosition", out action.InitialCameraPosition, Vector3.zero);
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            r.TryProperty("Map", out action.Map, ((string)null));
            return action;
        }

        private TownCutsceneTransitionAction DeserializeTransitionAction(JsonTextReader r)
        {
            TownCutsceneTransitionAction action = new TownCutsceneTransitionAction();
            r.Property("DarkDuration", out action.DarkDuration);
            r.Property("NoticeTextKey", out action.NoticeTextKey);
            // Illustrations is read only in this branch, filling the action's existing collection,
            // which depends on what TryProperty returns for UseIllustration.
            if (r.TryProperty("UseIllustration", out action.UseIllustration, false))
            {
                r.Property("Illustrations", action.Illustrations);
            }
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            return action;
        }

        /// <summary>
        /// Restore and AllowNotHave default to false when absent. Both reward infos are required,
        /// and each is read from the nested value after its name.
        /// </summary>
        private TownCutsceneDisguiseAction DeserializeDisguiseAction(JsonTextReader r)
        {
            TownCutsceneDisguiseAction action = new TownCutsceneDisguiseAction();
            r.Property("CharacterId", out action.CharacterId);
            r.TryProperty("Restore", out action.Restore, false);
            r.TryProperty("AllowNotHave", out action.AllowNotHave, false);
            r.PropertyName("ClothRewardInfo");
            RewardInfo.Deserialize(r, out action.ClothRewardInfo);
            r.PropertyName("CosmeticRewardInfo");
            RewardInfo.Deserialize(r, out action.CosmeticRewardInfo);
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            return action;
        }

        /// <summary>
        /// Reads the sound fields in the order SerializeSoundAction writes them. All of them are
        /// required.
        /// </summary>
        private TownCutsceneSoundAction DeserializeSoundAction(JsonTextReader r)
        {
            TownCutsceneSoundAction action = new TownCutsceneSoundAction();
            r.Property("SoundName", out action.SoundName);
            r.Property("Repeat", out action.Repeat);
            r.PropertyEnum("Timing", out action.Timing);
            r.Property("Delay", out action.Delay);
            return action;
        }
    }
}
