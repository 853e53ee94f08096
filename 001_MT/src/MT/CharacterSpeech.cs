/*
 * Puts a character's town and cutscene speech components behind one entry point. Initialize
 * creates and initializes both, PlaySpeech routes text to one of them as a single chore, and
 * Update refreshes both bubbles while that chore runs. Starting a new speech cancels the running
 * one, and StopSpeech cancels it and hides both bubbles.
 */
using Melvezo;
using System.Collections;
using System.Collections.Generic;

namespace MT
{
    public class CharacterSpeech : EntityBase
    {
        public enum BubbleType
        {
            Talk,
            Think,
            Shout,
            Whisper,
        }

        public enum ContentType
        {
            Text,   
            Id,     
        }

        public enum SpeechType
        { 
            Town,
            Cutscene,
        }

        CharacterTownSpeech townSpeech;
        CharacterCutsceneSpeech cutsceneSpeech;

        /// <summary>
        /// The one speech chore in flight; IsOnSpeech is true only while it is executing.
        /// </summary>
        Chore chore = null;

        public void Initialize(Character character)
        {
            BeginInitialize();
            townSpeech = new CharacterTownSpeech();
            cutsceneSpeech = new CharacterCutsceneSpeech();

            townSpeech.Initialize(character);
            cutsceneSpeech.Initialize(character);
            EndInitialize();
        }

        /// <summary>
        /// Both components are refreshed; the cutscene side returns early when it has no active
        /// bubble.
        /// </summary>
        public override void Update()
        {
            if (IsOnSpeech())
                UpdateBubble();
        }

        protected override void OnCleanup()
        {
            if (chore != null)
            {
                chore.Cancel();
                chore = null;
            }
            townSpeech.Cleanup();
            cutsceneSpeech.Cleanup();
        }

        public IEnumerator PlaySpeech(SpeechType speechType, BubbleType bubbleType, string content)
        {
            // Cancels without hiding; the cutscene PlaySpeech reselects and reshows its bubble for
            // the new text.
            if (IsOnSpeech())
                chore.Cancel();

            switch (speechType)
            {
                case SpeechType.Town:
                    chore = Chore.Execute(townSpeech.PlaySpeech(content));
                    break;

                case SpeechType.Cutscene:
                    chore = Chore.Execute(cutsceneSpeech.PlaySpeech(bubbleType, content));
                    break;

                default:
                    // An unknown speech type ends here without starting anything.
                    yield break;
            }

            yield return WaitFor.Chore(chore);
        }

        /// <summary>
        /// Plays each string in order, waiting for its chore to finish before starting the next;
        /// the whole list shares one bubble type.
        /// </summary>
        public IEnumerator PlaySpeech(SpeechType speechType, BubbleType bubbleType, List<string> content)
        {
            if (IsOnSpeech())
                chore.Cancel();

            foreach (var text in content)
            {
                switch (speechType)
                {
                    case SpeechType.Town:
                        chore = Chore.Execute(townSpeech.PlaySpeech(text));
                        break;

                    case SpeechType.Cutscene:
                        chore = Chore.Execute(cutsceneSpeech.PlaySpeech(bubbleType, text));
                        break;
                    default:
                        yield break;
                }
                yield return WaitFor.Chore(chore);
            }
        }

        public void StopSpeech()
        {
            if (!IsOnSpeech())
                return;

            chore.Cancel();
            // Cancelling stops the speech coroutine before its own hide step, so both bubbles are
            // hidden explicitly.
            townSpeech.SetBubbleActive(false);
            cutsceneSpeech.SetBubbleActive(false);
        }

        public bool IsOnSpeech()
        {
            return chore != null && chore.IsExecuting;
        }

        void UpdateBubble()
        {
            townSpeech.UpdateBubble();
            cutsceneSpeech.UpdateBubble();
        }
    }
}
