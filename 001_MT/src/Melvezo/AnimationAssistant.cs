/*
 * Receives Unity animation events and turns them into MasterAudio sound and playlist calls, or
 * into messages delivered through the assistant base class. Sound and FX event strings are split
 * into a name plus optional parts, then cached in static dictionaries keyed by the raw string and
 * shared by every instance. Each handler either acts itself or dispatches a shared static message,
 * depending on the Process flags. The Query flags send the parsed name through a query message
 * that may replace or suppress it. Without a query, every filter in the event string must be a key
 * of Conditions for playback to happen.
 */
using System.Collections.Generic;

using UnityEngine;

using DarkTonic.MasterAudio;

using Random = UnityEngine.Random;

using SoundGroupVariation = DarkTonic.MasterAudio.SoundGroupVariation;

namespace Melvezo
{
    [AddComponentMenu("SUF/Assistant/AnimationAssistant")]
    public class AnimationAssistant : UnityAssistantBase
    {
        #region Message
        /// <summary>
        /// Base for every message sent by Dispatch; Event and GameObj are filled only while Deliver
        /// runs and are reset to null afterwards.
        /// </summary>
        public class EventBase : MessageBase
        {
            public AnimationEvent Event;
            public GameObject GameObj;
        }

        public class EventHappened : EventBase { }

        public class SoundHappened : EventBase
        {
            public SoundEvent SoundEvent;
        }

        public class SoundStopHappened : EventBase { }

        /// <summary>
        /// Shared query whose Input is the parsed sound name and whose Conditions is the
        /// component's dictionary; HandleSound reads Output only when Query() returns true.
        /// </summary>
        public class SoundQuery : QueryBase
        {
            public string Input;
            public Dictionary<string, string> Conditions;

            public string Output;
        }

        public class BGMHappened : EventBase { }
        public class BGMStopHappened : EventBase { }
        public class BGMNextHappened : EventBase { }

        public class FXHappened : EventBase
        {
            public FXEvent FxEvent;
        }

        public class FXQuery : QueryBase
        {
            public string Input;
            public Dictionary<string, string> Conditions;

            public string Output;
        }
        #endregion

        #region Data
        /// <summary>
        /// Parsed form of a sound event string: the first part is SoundName and any later parts are
        /// Filters.
        /// </summary>
        public class SoundEvent
        {
            public string RawData;

            public string SoundName;
            public List<string> Filters = new List<string>();
        }

        /// <summary>
        /// Parsed form of an FX event string: the first part is FxName, the second is Child, and
        /// parts from the third onward are Filters.
        /// </summary>
        public class FXEvent
        {
            public string RawData;

            public string FxName;
            public string Child;
            public List<string> Filters = new List<string>();
        }
        #endregion

        #region Static
        /// <summary>
        /// Both overloads forward to the generic base helper with this component type, the
        /// GameObject overload passing its transform.
        /// </summary>
        public static bool SetReceiver(GameObject obj, object receiver)
        {
            return SetReceiver<AnimationAssistant>(obj.transform, receiver);
        }

        public static bool SetReceiver(Component compo, object receiver)
        {
            return SetReceiver<AnimationAssistant>(compo, receiver);
        }

        /// <summary>
        /// Caches keyed by the raw event string, static so every instance shares them; each
        /// distinct string is parsed once and the same object, Filters list included, is returned
        /// afterwards.
        /// </summary>
        private static Dictionary<string, SoundEvent> soundEvents = new Dictionary<string, SoundEvent>();
        private static Dictionary<string, FXEvent> fxEvents = new Dictionary<string, FXEvent>();

        /// <summary>
        /// These message objects are reused for every dispatch by every instance instead of being
        /// allocated per event.
        /// </summary>
        private static EventHappened eventHappenedMsg = new EventHappened();
        private static SoundHappened soundHappenedMsg = new SoundHappened();
        private static SoundStopHappened soundStopHappenedMsg = new SoundStopHappened();

        private static BGMHappened bgmHappenedMsg = new BGMHappened();
        private static BGMStopHappened bgmStopHappenedMsg = new BGMStopHappened();
        private static BGMNextHappened bgmNextHappenedMsg = new BGMNextHappened();

        private static SoundQuery soundQuery = new SoundQuery();

        private static FXHappened fxHappenedMsg = new FXHappened();

        private static FXQuery fxQuery = new FXQuery();
        #endregion

        #region Property
        /// <summary>
        /// When a Query flag is set, names go through the query message instead of the filter
        /// check; the Log flags print each incoming event of that kind.
        /// </summary>
        public bool QuerySoundEvent = false;
        public bool LogSoundEvent = false;

        public bool QueryFXEvent = false;
        public bool LogFXEvent = false;

        private Transform tr;

        /// <summary>
        /// Keys are matched against event filters; the values are handed to queries but are not
        /// read by the filter check.
        /// </summary>
        public Dictionary<string, string> Conditions = new Dictionary<string, string>();

        public bool ProcessSoundEvent = true;
        
        public bool ProcessFXEvent = true;
        /// <summary>
        /// Only consulted when ProcessFXEvent is true; unprocessed FX events are always dispatched.
        /// </summary>
        public bool DoNotDispatchProcessedFXEvent = true;
        #endregion

        #region Instance
        protected override void Start()
        {
            base.Start();

            // Cached transform whose position is where 3D sounds play, so sound handling relies on
            // Start having run.
            tr = transform;
        }
        #endregion

        #region MessageHandler
        /// <summary>
        /// Unity animation events call these private handlers by method name; this one only
        /// dispatches, with no parsing or playback.
        /// </summary>
        private void Event_General(AnimationEvent e)
        {
            Dispatch(eventHappenedMsg, e);
        }

        private void Event_Sound(AnimationEvent e)
        {
            if(LogSoundEvent) LogEvent(e);

            var soundEvent = ParseSoundEvent(e);
            if(soundEvent == null) return;

            // Processed sounds are played here and not dispatched; otherwise listeners get the
            // parsed event and must act on it themselves.
            if (ProcessSoundEvent)
            {
                HandleSound(e, soundEvent);
            }
            else
            {
                soundHappenedMsg.SoundEvent = soundEvent;
                Dispatch(soundHappenedMsg, e);
            }
        }

        /// <summary>
        /// Stop and BGM events use the raw string directly, without parsing or caching.
        /// </summary>
        private void Event_SoundStop(AnimationEvent e)
        {
            if(LogSoundEvent) LogEvent(e);

            if (ProcessSoundEvent)
                HandleSoundStop(e);
            else
                Dispatch(soundStopHappenedMsg, e);
        }

        private void Event_BGM(AnimationEvent e)
        {
            if(LogSoundEvent) LogEvent(e);

            if (ProcessSoundEvent)
                HandleBGM(e);
            else
                Dispatch(bgmHappenedMsg, e);
        }

        private void Event_BGMStop(AnimationEvent e)
        {
            if(LogSoundEvent) LogEvent(e);

            if (ProcessSoundEvent)
                HandleBGMStop(e);
            else
                Dispatch(bgmStopHappenedMsg, e);
        }

        private void Event_BGMNext(AnimationEvent e)
        {
            if(LogSoundEvent) LogEvent(e);

            if (ProcessSoundEvent)
                HandleBGMNext(e);
            else
                Dispatch(bgmNextHappenedMsg, e);
        }

        private void Event_FX(AnimationEvent e)
        {
            if(LogFXEvent) LogEvent(e);

            var fxEvent = ParseFXEvent(e);
            if(fxEvent == null) return;

            if (ProcessFXEvent)
            {
                HandleFX(e, fxEvent);

                // With this flag set a processed FX event ends here; clearing it lets the same
                // event also be dispatched to listeners.
                if (DoNotDispatchProcessedFXEvent) return;
            }

            fxHappenedMsg.FxEvent = fxEvent;
            Dispatch(fxHappenedMsg, e);
        }
        #endregion

        #region AnimationEvent
        private void Dispatch(EventBase baseEvent, AnimationEvent e)
        {
            baseEvent.Event = e;
            baseEvent.GameObj = gameObject;

            Deliver(baseEvent);

            // Clearing after Deliver keeps the shared static message from holding the event and
            // this GameObject between dispatches.
            baseEvent.Event = null;
            baseEvent.GameObj = null;
        }

        private void LogEvent(AnimationEvent e)
        {
            // Legacy Animation events carry an AnimationState, while Animator events carry state
            // and clip info, so the state hash and clip info are logged instead.
            if (e.isFiredByLegacy)
                Debug.Log(
                    "AnimationAssistant(" + name + "): " +
                    e.animationState.name + e.stringParameter + " / " +
                    e.floatParameter + " / " +
                    e.intParameter + " / " +
                    e.animationState.clip.name + " / " +
                    e.time
                );
            else
                Debug.Log(
                    "AnimationAssistant(" + name + "): " +
                    e.animatorStateInfo.fullPathHash + e.stringParameter + " / " +
                    e.floatParameter + " / " +
                    e.intParameter + " / " +
                    e.animatorClipInfo.clip.name + " / " +
                    e.time
                );
        }
        #endregion

        #region SoundEvent
        private SoundEvent ParseSoundEvent(AnimationEvent e)
        {
            var rawData = e.stringParameter;
            var soundEvent = soundEvents.GetOrDefault(rawData);
            if (soundEvent == null)
            {
                soundEvent = new SoundEvent();
                soundEvent.RawData = rawData;
                // RemoveEmptyEntries drops empty parts, so a raw string split into a, b and c
                // yields SoundName a and Filters b and c, while an empty string yields no parts.
                var splitted = rawData.Split(Separator.DOT_SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries);
                // With no parts the event still gets a placeholder name and is cached, so the
                // error is logged once per distinct string.
                if (splitted.Length < 1)
                {
                    Debug.LogError("AnimationAssistant.ParseSoundEvent(): Parse Error: " + name + " / " + rawData);
                    soundEvent.SoundName = "ParseError: " + rawData;
                }
                else
                {
                    soundEvent.SoundName = splitted[0];
                    for (int i = 1; i < splitted.Length; i++)
                    {
                        var filter = splitted[i];
                        soundEvent.Filters.Add(filter);
                    }
                }
                soundEvents.Add(soundEvent.RawData, soundEvent);
            }

            return soundEvent;
        }

        private void HandleSound(AnimationEvent e, SoundEvent soundEvent)
        {
            // In the query path the filters are not checked; the query decides which name is
            // played.
            if (QuerySoundEvent)
            {
                soundQuery.Input = soundEvent.SoundName;
                soundQuery.Conditions = Conditions;
                if (soundQuery.Query())
                {
                    // A successful query with empty Output plays nothing, while a failed query
                    // plays the parsed name unchanged.
                    if (!soundQuery.Output.IsNullOrEmpty())
                        MasterAudio.PlaySound3DAtVector3(soundQuery.Output, tr.position);
                }
                else
                {
                    MasterAudio.PlaySound3DAtVector3(soundQuery.Input, tr.position);
                }
            }
            else
            {
                // Without a query the sound plays only if every filter is a key in Conditions,
                // e.g. filters Run and Wet need both keys present.
                if (!ContainAllFilters(Conditions, soundEvent.Filters)) return;
                MasterAudio.PlaySound3DAtVector3(soundEvent.SoundName, tr.position);
            }
        }

        private void HandleSoundStop(AnimationEvent e)
        {
            // stringParameter is used as the sound group name here, and as the playlist name in
            // HandleBGM.
            MasterAudio.StopAllOfSound(e.stringParameter);
        }

        private void HandleBGM(AnimationEvent e)
        {
            MasterAudio.StartPlaylist(e.stringParameter);
        }

        private void HandleBGMStop(AnimationEvent e)
        {
            MasterAudio.StopPlaylist();
        }

        private void HandleBGMNext(AnimationEvent e)
        {
            MasterAudio.TriggerNextPlaylistClip();
        }

        #endregion

        #region FXEvent

        private void HandleFX(AnimationEvent e, FXEvent fxEvent)
        {
            // has query
            if (QueryFXEvent)
            {
                fxQuery.Input = fxEvent.FxName;
                fxQuery.Conditions = Conditions;

                // Same rule as sounds: a successful query with empty Output plays nothing, and a
                // failed query falls back to FxName.
                if (fxQuery.Query())
                {
                    if (!string.IsNullOrEmpty(fxQuery.Output))
                        PlayFX(fxQuery.Output, fxEvent);
                }
                else
                {
                    PlayFX(fxQuery.Input, fxEvent);
                }
            }
            // no query
            else
            {
                if(ContainAllFilters(Conditions, fxEvent.Filters)) 
                    PlayFX(fxEvent.FxName, fxEvent);
            }
        }

        private void PlayFX(string fxName, FXEvent fxEvent)
        {
        }
        #endregion
        
        #region AnimationEvent Parser
        private FXEvent ParseFXEvent(AnimationEvent e)
        {
            var rawData = e.stringParameter;
            var fxEvent = fxEvents.GetOrDefault(rawData);
            if (fxEvent == null)
            {
                fxEvent = new FXEvent();
                fxEvent.RawData = rawData;
                string[] splitted = rawData.Split(Separator.DOT_SEPARATORS, System.StringSplitOptions.RemoveEmptyEntries);
                if (splitted.Length < 1)
                {
                    Debug.LogError("AnimationAssistant.ParseFXEvent(): Parse Error: " + name + " / " + rawData);
                    fxEvent.FxName = "ParseError: " + rawData;
                }
                else
                {
                    fxEvent.FxName = splitted[0];
                    // A single part leaves Child null and Filters empty; four parts a, b, c and d
                    // give FxName a, Child b and Filters c and d.
                    if (2 <= splitted.Length) 
                        fxEvent.Child = splitted[1];

                    for (int i = 2; i < splitted.Length; i++)
                    {
                        var filter = splitted[i];
                        fxEvent.Filters.Add(filter);
                    }
                }
                // Cached even when parsing failed, as with sounds.
                fxEvents.Add(fxEvent.RawData, fxEvent);
            }

            return fxEvent;
        }

        private bool ContainAllFilters(Dictionary<string, string> conditions, List<string> list)
        {
            // An empty filter list passes; otherwise it fails as soon as any one filter is
            // missing, and the values in conditions are ignored.
            foreach (var filter in list)
                if (!conditions.ContainsKey(filter))
                    return false;
            return true;
        }
        #endregion
    }
}
