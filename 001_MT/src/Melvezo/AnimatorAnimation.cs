/*
 * Plays AnimationClips on the attached Animator through a private PlayableGraph, where each clip
 * gets its own input on one AnimationMixerPlayable whose output drives the Animator. Clips are
 * wrapped in pooled ClipInfo objects that keep a per-clip state and a fixed mixer input index, and
 * the component's own State is derived from those clip states. Each graph frame a script playable
 * calls PrepareFrame, which counts down delays and reads clip times, then despawns finished clips,
 * re-derives State, recomputes mixer weights and finally sends completion notices, in that order.
 * Callers start clips with the Play, Queue and cross-fade methods and reach single clips through
 * IClipInfo handles from ClipInfoes, FindClipInfo or completion notices.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

namespace Melvezo {
    /// <summary>
    /// Needs an Animator on the same GameObject because Awake binds the animation output to it and
    /// stops the Animator's own graph.
    /// </summary>
    [RequireComponent( typeof( Animator ) )]
    [AddComponentMenu( "SUF/AnimatorAnimation" )]
    public class AnimatorAnimation : MonoBehaviour {
#region Interface
        /// <summary>
        /// Shared by the component and each clip. For a clip, Stopped also marks a waiting clip
        /// parked during a pause, which Resume turns back into Delaying with its remaining delay;
        /// for the component, Delaying means only waiting clips exist while the graph keeps running
        /// to count their delays.
        /// </summary>
        public enum PlayState {
            Stopped,
            Playing,
            Paused,
            Delaying
        }

        /// <summary>
        /// For a non-looping clip the carried handle has already been despawned when receivers see
        /// it, so its IsValid is false.
        /// </summary>
        public class PlayCompleted : MessageBase {
            public IClipInfo ClipInfo;
        }

        /// <summary>
        /// Handle for one clip. Setters log an error and do nothing once the clip is despawned.
        /// Because ClipInfo objects are pooled per clip, a handle kept after completion turns valid
        /// again when the same clip is spawned later and then controls that new playback.
        /// </summary>
        public interface IClipInfo {
            AnimatorAnimation Holder { get; }
            bool IsValid { get; }
            AnimationClip Clip { get; }
            float Length { get; }
            bool IsLoop { get; set; }
            float Speed { get; set; }
            float Weight { get; set; }
            float DelayTime { get; set; }
            float FadeInRange { get; set; }
            float FadeOutRange { get; set; }
            float CrossFadeRange { get; set; }
            PlayState State { get; }
            float CurrentTime { get; set; }
            float EffectiveWeight { get; }

            bool Pause();
            bool Resume();
            bool Remove();
        }
#endregion

        /// <summary>
        /// Derived from the clips by DecideAnimatorState whenever CheckState runs, and also set
        /// directly by the Transit methods.
        /// </summary>
        public          PlayState              State { get; private set; }
        public          bool                   IsStopped   => State == PlayState.Stopped;
        public          bool                   IsPlaying   => State == PlayState.Playing;
        public          bool                   IsPaused    => State == PlayState.Paused;
        public          bool                   IsDelaying  => State == PlayState.Delaying;
        /// <summary>
        /// When true and no clip is cross-fading, rolling clips are rescaled each frame to sum to
        /// 1; when false, mixer weights stay as last written by SetEffectiveWeight.
        /// </summary>
        public          bool                   UseNormalizedWeight = true;
        /// <summary>
        /// Multiplies each clip's playable speed and divides queued delays and remaining times;
        /// Awake sets it to 1.
        /// </summary>
        public          float                  PlaySpeed { get; private set; }
        /// <summary>
        /// When true, the PlayCompleted message is dispatched only if MessageReceiver is set;
        /// OnPlayCompleted is invoked either way.
        /// </summary>
        public          bool                   FilteredOnlyDispatching = true;
        /// <summary>
        /// Looping clips are never despawned on completion; this flag decides whether each wrap
        /// still produces a notice.
        /// </summary>
        public          bool                   DispatchCompletedWhenLoop;
        public          ReadOnlyListCasted<IClipInfo> ClipInfoes { get; private set; }
        /// <summary>
        /// Static, so one message object serves every instance; NotifyPlayCompleted clears its clip
        /// after each dispatch.
        /// </summary>
        private static   PlayCompleted          playCompletedMsg = new PlayCompleted();
        [HideInInspector] public object MessageReceiver;
        public System.Action<IClipInfo> OnPlayCompleted;

        #region Private Member Variables
        private Animator animator;
        /// <summary>
        /// Created in Awake and destroyed in Cleanup; starting or stopping it also starts or stops
        /// the Animator's own graph.
        /// </summary>
        private PlayableGraph graph;
        private AnimationPlayableOutput output;
        /// <summary>
        /// Every clip playable ever spawned keeps a fixed input slot here; disconnected slots
        /// contribute nothing.
        /// </summary>
        private AnimationMixerPlayable mixer;

        /// <summary>
        /// Active clips in spawn order; FindClipInfo and FindCrossFadingClip return the first match
        /// in this order.
        /// </summary>
        private List<ClipInfo> clipInfoes = new List<ClipInfo>();
        /// <summary>
        /// Despawned clips kept with their playable and mixer slot, reused when the same
        /// AnimationClip is spawned again.
        /// </summary>
        private List<ClipInfo> clipInfoPool = new List<ClipInfo>();
        /// <summary>
        /// Filled by SignalPlayCompleted while PrepareFrame enumerates clipInfoes and drained
        /// afterwards, because removing from clipInfoes inside that foreach would throw.
        /// </summary>
        private List<ClipInfo> notifyQueue = new List<ClipInfo>();
        private List<ClipInfo> despawnQueue = new List<ClipInfo>();
        #endregion

        #region Play & Stop API
        /// <summary>
        /// Replaces everything currently playing or queued with one clip.
        /// </summary>
        public bool PlaySingle( AnimationClip clip, bool isLoop = false, float speed = 1f, float weight = 1f ) {
            Stop();
            return Play( clip, isLoop, speed, weight );
        }

        /// <summary>
        /// Adds the clip on top of any already rolling ones, at time 0 with no delay or fades;
        /// ProcessWeighting then shares the weight with the others. Returns false only for a
        /// non-positive speed.
        /// </summary>
        public bool Play( AnimationClip clip, bool isLoop = false, float speed = 1f, float weight = 1f ) {
            if( !CheckSpeedArg( speed ) ) return false;

            ClipInfo info = SpawnClip( clip );
            info.SetParam( isLoop, speed, weight, 0f );
            info.SwitchToPlaying();
            TransitToPlaying();
            return true;
        }

        /// <summary>
        /// Fade ranges are in clip time and must fit inside the clip together: a 1 s clip accepts
        /// 0.3 in and 0.5 out, but not 0.6 and 0.5.
        /// </summary>
        public bool PlayAdditive( AnimationClip clip, float fadeInRange, float fadeOutRange, float speed = 1f, float weight = 1f ) {
            if( !CheckSpeedArg( speed ) ) return false;
            if( !CheckFadeInOutRangeArg( fadeInRange, fadeOutRange, clip.length ) ) return false;

            DoPlayAdditive( clip, fadeInRange, fadeOutRange, false, speed, weight );
            return true;
        }

        /// <summary>
        /// The loop fades in once from time 0; with no fade out it keeps full weight until stopped
        /// or removed.
        /// </summary>
        public bool PlayAdditiveLoop( AnimationClip clip, float fadeInRange, float speed = 1f, float weight = 1f ) {
            if( !CheckSpeedArg( speed ) ) return false;
            if( !CheckFadeInOutRangeArg( fadeInRange, 0f, clip.length ) ) return false;

            DoPlayAdditive( clip, fadeInRange, 0f, true, speed, weight );
            return true;
        }

        /// <summary>
        /// Does nothing when State is already Stopped; otherwise despawns the front clip until the
        /// list is empty and stops both graphs.
        /// </summary>
        public void Stop() {
            if( IsStopped ) return;

            while( 0 < clipInfoes.Count )
                DespawnClip( clipInfoes[0] );

            TransitToStopped();
        }
        #endregion

        #region Pause & Resume API
        /// <summary>
        /// Playing clips keep their time and stay connected; waiting clips are parked as Stopped so
        /// their delay stops counting. Returns false when nothing runs or it is already paused.
        /// </summary>
        public bool Pause() {
            if( IsStopped || IsPaused ) return false;

            foreach( ClipInfo c in clipInfoes ) {
                if( c.IsPlaying ) {
                    c.SwitchToPaused();
                } else if( c.IsDelaying ) {
                    c.SwitchToStopped();
                }
            }

            TransitToPaused();
            return true;
        }

        /// <summary>
        /// Paused clips play on from their time and parked clips resume counting their remaining
        /// DelayTime. Also proceeds while State is Delaying, where it only re-derives State.
        /// </summary>
        public bool Resume() {
            if( IsPlaying || IsStopped ) return false;

            foreach( ClipInfo c in clipInfoes ) {
                if( c.IsPaused ) {
                    c.SwitchToPlaying();
                } else if( c.IsStopped ) {
                    c.SwitchToDelaying();
                }
            }

            CheckState();
            return true;
        }
        #endregion

        #region Queueing API
        /// <summary>
        /// The delay is divided by PlaySpeed in DoQueueAdditive before counting starts; the clip
        /// then plays from time 0.
        /// </summary>
        public bool Queue( AnimationClip clip, float delay, bool isLoop = false, float speed = 1f, float weight = 1f ) {
            if( !CheckSpeedArg( speed ) ) return false;
            if( !CheckDelayArg( delay ) ) return false;

            DoQueueAdditive( clip, delay, 0f, 0f, isLoop, speed, weight );
            return true;
        }

        public bool QueueAdditive( AnimationClip clip, float delay, float fadeInRange, float fadeOutRange, float speed = 1f, float weight = 1f ) {
            if( !CheckSpeedArg( speed ) ) return false;
            if( !CheckDelayArg( delay ) ) return false;
            if( !CheckFadeInOutRangeArg( fadeInRange, fadeOutRange, clip.length ) ) return false;

            DoQueueAdditive( clip, delay, fadeInRange, fadeOutRange, false, speed, weight );
            return true;
        }

        public bool QueueAdditiveLoop( AnimationClip clip, float delay, float fadeInRange, float speed = 1f, float weight = 1f ) {
            if( !CheckSpeedArg( speed ) ) return false;
            if( !CheckDelayArg( delay ) ) return false;
            if( !CheckFadeInOutRangeArg( fadeInRange, 0f, clip.length ) ) return false;

            DoQueueAdditive( clip, delay, fadeInRange, 0f, true, speed, weight );
            return true;
        }
        #endregion

        #region Addvanced Queueing API
        /// <summary>
        /// Schedules the clip to start when the longest remaining clip ends. Refused while any clip
        /// loops, since no end exists; plays at once when stopped. CalculateRemainingTime already
        /// gives real seconds, so the delay goes to QueueClip without the PlaySpeed division
        /// DoQueueAdditive applies.
        /// </summary>
        public bool QueueAtTail( AnimationClip clip, bool isLoop = false, float speed = 1f, float weight = 1f ) {
            if( !CheckSpeedArg( speed ) ) return false;
            if( !CheckIsWillNotLooping() ) return false;

            if( IsStopped )
                return Play( clip, isLoop, speed, weight );

            float delay = CalculateRemainingTime();
            QueueClip( clip, delay, isLoop, speed, weight );
            return true;
        }

        /// <summary>
        /// Starts the clip crossFadeRange seconds before the tail and fades it in over that range.
        /// Example: 1.5 s remaining and a 0.5 range give delay 1.0; with only 0.3 s remaining the
        /// range shrinks to 0.3 and the delay to 0.
        /// </summary>
        public bool QueueCrossFaded( AnimationClip clip, float crossFadeRange, float speed = 1f ) {
            if( !CheckSpeedArg( speed ) ) return false;
            if( !CheckIsWillNotLooping() ) return false;

            if( IsStopped )
                return Play( clip, false, speed );

            float delay = CalculateRemainingTime();
            if( delay < crossFadeRange )
                crossFadeRange = delay;

            delay -= crossFadeRange;
            ClipInfo info = QueueClip( clip, delay, false, speed, 1f );
            info.SetFadeParam( 0f, 0f, crossFadeRange );
            return true;
        }
        #endregion

        /// <summary>
        /// Searches active clips only; pooled ones are not found, and if one clip is active more
        /// than once the earliest spawned wins.
        /// </summary>
        public IClipInfo FindClipInfo( AnimationClip clip ) {
            foreach( var c in clipInfoes ) {
                if( c.Clip == clip )
                    return c;
            }
            return null;
        }

        public bool IsWillLooping() {
            return clipInfoes.Any( c => c.IsLoop );
        }

        /// <summary>
        /// Largest remaining time over all active clips, in real seconds including their delays;
        /// with no active clips it returns float.MinValue.
        /// </summary>
        public float CalculateRemainingTime() {
            float delay = float.MinValue;

            foreach( ClipInfo c in clipInfoes ) {
                float d = c.GetRemainingTime();
                if( delay < d )
                    delay = d;
            }
            return delay;
        }
        /// <summary>
        /// Each clip then plays to its end and completes and despawns like a one-shot, after which
        /// QueueAtTail and QueueCrossFaded are accepted.
        /// </summary>
        public void StopLooping() {
            foreach( ClipInfo c in clipInfoes ) {
                c.IsLoop = false;
            }
        }

        #region Static Member Methods
        /// <summary>
        /// Returns false when the GameObject has no AnimatorAnimation; the receiver is the target
        /// NotifyPlayCompleted dispatches to.
        /// </summary>
        public static bool SetReceiver( GameObject obj, object receiver )
        {
            AnimatorAnimation animation = obj.GetComponent<AnimatorAnimation>();

            if( animation == null )
                return false;

            animation.MessageReceiver = receiver;
            return true;
        }

        public static bool SetReceiver( Animator animator, object receiver )
        {
            AnimatorAnimation animation = animator.GetComponent<AnimatorAnimation>();

            if( animation == null )
                return false;

            animation.MessageReceiver = receiver;
            return true;
        }
        #endregion

        #region Private Member Methods
        private bool CheckSpeedArg( float speed ) {
            if( speed <= 0f ) {
                UnityEngine.Debug.LogError( "AnimatorAnimation.CheckSpeedArg(): speed should be > 0: " + speed );
                return false;
            }
            return true;
        }

        private bool CheckDelayArg( float delay ) {
            if( delay < 0 ) {
                UnityEngine.Debug.LogError( "AnimatorAnimation.CheckDelayArg(): delay should be >= 0: " + delay );
                return false;
            }
            return true;
        }

        private bool CheckRangeArg( float range ) {
            if( range < 0f ) {
                UnityEngine.Debug.LogError( "AnimatorAnimation.CheckRangeArg(): FadeRange should be >= 0: " + range );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fails when the two ranges together exceed the clip length; an exact fit such as 0.5 +
        /// 0.5 on a 1 s clip passes.
        /// </summary>
        private bool CheckFadeInOutRangeArg( float fadeInRange, float fadeOutRange, float length ) {
            if( length < fadeInRange + fadeOutRange ) {
                UnityEngine.Debug.LogError( "AnimatorAnimation.CheckFadeInOutRangeArg(): Animation Length < FadeInRange + FadeOutRange: "
                                            + length + " < " + fadeInRange + " + " + fadeOutRange );
                return false;
            }
            return true;
        }

        private bool CheckIsWillNotLooping() {
            if( IsWillLooping() ) {
                UnityEngine.Debug.LogError( "AnimatorAnimation.CheckIsWillNotLooping(): Current animation is looping. Can't found tail point." );
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reuses a pooled ClipInfo for the same clip when one exists, else creates a playable with
        /// the next slot. Every ClipInfo sits in exactly one of the two lists until Cleanup, so
        /// their total count is the next unused slot: 2 active and 1 pooled give index 3.
        /// </summary>
        private ClipInfo SpawnClip( AnimationClip clip ) {
            ClipInfo ret = RetrieveFromPool( clip );

            if( ret == null ) {
                var playable = AnimationClipPlayable.Create( graph, clip );
                int index = clipInfoes.Count + clipInfoPool.Count;
                ret = new ClipInfo( this, playable, index );
            }

            ret.Validate( true );
            clipInfoes.Add( ret );
            return ret;
        }

        /// <summary>
        /// Matches by clip reference and takes the first pooled match out of the pool.
        /// </summary>
        private ClipInfo RetrieveFromPool( AnimationClip clip ) {
            for( int i=0; i<clipInfoPool.Count; ++i ) {
                ClipInfo c = clipInfoPool[i];
                if( c.Clip == clip ) {
                    clipInfoPool.SwitchingRemoveAt( i );
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Validate(false) disconnects the clip from the mixer before pooling; the playable stays
        /// alive in the graph for reuse.
        /// </summary>
        private void DespawnClip( ClipInfo c ) {
            c.Validate( false );
            clipInfoes.Remove( c );
            clipInfoPool.Add( c );
        }

        /// <summary>
        /// While paused the clip is parked as Stopped so its delay waits for Resume; otherwise it
        /// starts counting at once. The delay is used as given.
        /// </summary>
        private ClipInfo QueueClip( AnimationClip clip, float delay, bool isLoop, float speed, float weight ) {
            ClipInfo info = SpawnClip( clip );
            info.SetParam( isLoop, speed, weight, delay );
            if( IsPaused )
                info.SwitchToStopped();
            else
                info.SwitchToDelaying();
            return info;
        }

        private void DoPlayAdditive( AnimationClip clip, float fadeInRange, float fadeOutRange, bool isLoop, float speed, float weight ) {
            ClipInfo info = SpawnClip( clip );
            info.SetParam( isLoop, speed, weight, 0f );
            info.SetFadeParam( fadeInRange, fadeOutRange, 0f );
            info.SwitchToPlaying();
            TransitToPlaying();
        }

        /// <summary>
        /// From Stopped the component moves to Delaying so the graph runs and PrepareFrame counts
        /// the delay; in other states the current state already covers the new clip, and while
        /// Paused it waits for Resume.
        /// </summary>
        private void DoQueueAdditive( AnimationClip clip, float delay, float fadeInRange, float fadeOutRange, bool isLoop, float speed, float weight ) {
            delay /= PlaySpeed;
            ClipInfo info = QueueClip( clip, delay, isLoop, speed, weight );
            info.SetFadeParam( fadeInRange, fadeOutRange, 0f );

            if( IsStopped ) {
                TransitToDelaying();
                return;
            }
        }

        /// <summary>
        /// Stop runs first so clips are despawned and the graphs stopped before the lists are
        /// cleared and the graph, with every clip playable, is destroyed.
        /// </summary>
        private void Cleanup() {
            Stop();
            clipInfoes.Clear();
            clipInfoPool.Clear();
            graph.Destroy();
            MessageReceiver = null;
        }
        #endregion

        #region Transition
        /// <summary>
        /// Weighting runs here so a newly connected clip gets its share before the next evaluation.
        /// </summary>
        private void TransitToPlaying() {
            StartGraph();
            ProcessWeighting();
            State = PlayState.Playing;
        }

        /// <summary>
        /// The graph keeps running while paused; PrepareFrame returns early and the paused
        /// playables hold their time.
        /// </summary>
        private void TransitToPaused() {
            StartGraph();
            State = PlayState.Paused;
        }

        private void TransitToStopped() {
            StopGraph();
            State = PlayState.Stopped;
        }

        private void TransitToDelaying() {
            StartGraph();
            State = PlayState.Delaying;
        }
        #endregion

        #region State Check
        /// <summary>
        /// isDelaying is true for a delaying or a playing clip. A rolling clip plus a playing or
        /// waiting one gives Playing; only paused clips give Paused; no rolling but a waiting clip
        /// gives Delaying; else Stopped. Example: one paused and one waiting clip give Playing, so
        /// the wait keeps counting.
        /// </summary>
        private PlayState DecideAnimatorState() {
            bool isRolling  = clipInfoes.Any( c => c.IsRolling );
            bool isDelaying = clipInfoes.Any( c => c.IsDelaying || c.IsPlaying );

            return isRolling ? isDelaying ? PlayState.Playing : PlayState.Paused
                            : isDelaying ? PlayState.Delaying : PlayState.Stopped;
        }

        /// <summary>
        /// Transit methods run only when the derived state differs from the old one; they start or
        /// stop the graphs and refresh weights as that state needs.
        /// </summary>
        private void CheckState() {
            PlayState old = State;
            State = DecideAnimatorState();

            if( old != State ) {
                switch( State ) {
                    case PlayState.Stopped : TransitToStopped();  break;
                    case PlayState.Delaying: TransitToDelaying(); break;
                    case PlayState.Playing : TransitToPlaying();  break;
                    case PlayState.Paused  : TransitToPaused();   break;
                }
            }
        }
        #endregion

        private void StartGraph() {
            if( !graph.IsPlaying() ) {
                graph.Play();
                animator.playableGraph.Play();
            }
        }

        private void StopGraph() {
            if( graph.IsPlaying() ) {
                graph.Stop();
                animator.playableGraph.Stop();
            }
        }

        /// <summary>
        /// Runs every graph frame through the script playable. Finished one-shots leave clipInfoes
        /// and their weight share is redistributed before any notice goes out, so listeners see the
        /// state after completion.
        /// </summary>
        private void PrepareFrame( FrameData frameData ) {
            if( IsStopped || IsPaused )
                return;

            bool isChanged = false;
            foreach( ClipInfo c in clipInfoes ) {
                if( c.IsDelaying ) {
                    // A clip whose delay ends here switches to Playing but is not advanced in this
                    // pass, as the else branch is skipped.
                    isChanged |= c.UpdateDelaying( frameData.deltaTime );
                } else if( c.IsPlaying ) {
                    isChanged |= c.UpdatePlaying( frameData.deltaTime );
                }
            }

            ProcessDespawning();

            if( isChanged )
                CheckState();

            ProcessWeighting();
            ProcessNotifying();
        }

        /// <summary>
        /// A cross-fading clip takes precedence over normalization; only the first one found is
        /// weighted per call.
        /// </summary>
        private void ProcessWeighting() {
            ClipInfo crossFading = FindCrossFadingClip();

            if( crossFading != null ) {
                AssignCrossFadeWeight( crossFading );
            } else if( UseNormalizedWeight ) {
                AssignNormalizedWeight();
            }
        }

        /// <summary>
        /// Looping clips stay active and only optionally notify; one-shots are queued for both
        /// notice and despawn.
        /// </summary>
        private void SignalPlayCompleted( ClipInfo c ) {
            if( c.IsLoop ) {
                if( DispatchCompletedWhenLoop )
                    notifyQueue.Add( c );
            } else {
                notifyQueue.Add( c );
                despawnQueue.Add( c );
            }
        }

        private void ProcessDespawning() {
            foreach( var item in despawnQueue )
                DespawnClip( item );
            despawnQueue.Clear();
        }

        private void ProcessNotifying() {
            foreach( var item in notifyQueue )
                NotifyPlayCompleted( item );
            notifyQueue.Clear();
        }

        /// <summary>
        /// The shared message is cleared after dispatch so it holds no clip between notices;
        /// OnPlayCompleted runs after the message for every notice.
        /// </summary>
        private void NotifyPlayCompleted( ClipInfo c ) {
            if( !FilteredOnlyDispatching || MessageReceiver != null ) {
                playCompletedMsg.ClipInfo = c;
                playCompletedMsg.Dispatch( MessageReceiver );
                playCompletedMsg.Filter = null;
                playCompletedMsg.ClipInfo = null;
            }

            if( OnPlayCompleted != null ) {
                OnPlayCompleted( c );
            }
        }

        // Weighting
        //---------------------------------------

        private float GetActiveWeightSum() {
            // Sums AdjustedWeight, weight times fade factor, over rolling clips. A sum within
            // 0.001 of zero becomes 1 so callers can divide by it, leaving every share near zero.
            var weightSum = clipInfoes.Where( c => c.IsRolling ).Sum( c => c.AdjustedWeight );
            if( -0.001f < weightSum && weightSum < 0.001f ) //Approximately
                return 1f;
            return weightSum;
        }

        /// <summary>
        /// Scales rolling clips so shares sum to 1: adjusted weights 1 and 0.5 give sum 1.5 and
        /// effective weights 0.667 and 0.333. Waiting and stopped clips are left untouched.
        /// </summary>
        private void AssignNormalizedWeight() {
            float weightSum = GetActiveWeightSum();
            var normalized = 1f / weightSum;

            foreach( var clip in clipInfoes ) {
                if( clip.IsRolling )
                    clip.SetEffectiveWeight( clip.AdjustedWeight * normalized );
            }
        }

        /// <summary>
        /// The cross-fading clip gets its factor directly and the other rolling clips split the
        /// remainder by their adjusted weights. Example: a quarter through the range the new clip
        /// gets 0.25, and one outgoing clip with adjusted weight 1 gets 0.75.
        /// </summary>
        private void AssignCrossFadeWeight( ClipInfo crossFadingClip ) {
            float crossFactor = crossFadingClip.GetCrossFadeFactor();

            //Direction.Out Weights Sum
            float weightSum = GetActiveWeightSum();
            weightSum -= crossFadingClip.AdjustedWeight;

            float normalized = ( 1f - crossFactor ) / weightSum;

            foreach( var clip in clipInfoes ) {
                if( clip == crossFadingClip ) {
                    clip.SetEffectiveWeight( crossFactor );
                } else if( clip.IsRolling ) {
                    clip.SetEffectiveWeight( clip.AdjustedWeight * normalized );
                }
            }
        }

        /// <summary>
        /// A clip is cross-fading while rolling with a positive CrossFadeRange and clip time not
        /// past it; besides the IClipInfo setter, only QueueCrossFaded sets a non-zero range.
        /// </summary>
        private ClipInfo FindCrossFadingClip() {
            foreach( var c in clipInfoes ) {
                if( c.IsRolling && 0f < c.CrossFadeRange && c.CurrentTime <= c.CrossFadeRange )
                    return c;
            }
            return null;
        }

        #region Class ClipInfo
        /// <summary>
        /// Public setters are private, so callers change parameters only through IClipInfo, whose
        /// explicit setters validate and push changes to the playable and weights.
        /// </summary>
        private class ClipInfo : IClipInfo {
            private AnimationClipPlayable playable;
            /// <summary>
            /// Mixer slot fixed at creation and kept through pooling.
            /// </summary>
            private int inputIndex;
            /// <summary>
            /// Keeps Connect and Disconnect idempotent, as state switches call them repeatedly.
            /// </summary>
            private bool isConnected;
            /// <summary>
            /// Clip time at the previous frame, used by UpdatePlaying to detect loop wraps.
            /// </summary>
            private float lastTime;

            public AnimatorAnimation Holder { get; private set; }

            public ClipInfo( AnimatorAnimation holder_, AnimationClipPlayable playable_, int inputIndex ) {
                Holder = holder_;
                playable = playable_;
                this.inputIndex = inputIndex;
                Clip = playable.GetAnimationClip();
                Length = Clip.length;
            }

            /// <summary>
            /// When not rolling the speed is only stored; SwitchToPlaying or SwitchToPaused applies
            /// it later, scaled by PlaySpeed.
            /// </summary>
            float       IClipInfo.Speed {
                get => Speed;
                set {
                    if( !CheckValid() ) return;
                    if( !Holder.CheckSpeedArg( value ) ) return;

                    Speed = value;
                    if( IsRolling )
                        playable.SetSpeed( Speed * Holder.PlaySpeed );
                }
            }
            /// <summary>
            /// Recomputes the faded weight and writes it, then lets the holder renormalize or redo
            /// the cross-fade when those apply.
            /// </summary>
            float       IClipInfo.Weight {
                get => Weight;
                set {
                    if( !CheckValid() ) return;

                    Weight = value;
                    AdjustedWeight = Weight * GetFadeFactor();
                    SetEffectiveWeight( AdjustedWeight );
                    Holder.ProcessWeighting();
                }
            }
            /// <summary>
            /// On a rolling clip this disconnects it and sends it back to waiting, keeping
            /// CurrentTime so it continues from there once the delay ends; the holder's State is
            /// not re-derived here.
            /// </summary>
            float       IClipInfo.DelayTime {
                get => DelayTime;
                set {
                    if( !CheckValid() ) return;
                    if( !Holder.CheckDelayArg( value ) ) return;

                    if( IsRolling ) {
                        DelayTime = value;
                        SwitchToDelaying();
                        Holder.ProcessWeighting();
                    } else {
                        DelayTime = value;
                    }
                }
            }
            /// <summary>
            /// These range setters only reject negatives; they do not check the ranges against the
            /// clip length as the play methods do.
            /// </summary>
            float       IClipInfo.FadeInRange {
                get => FadeInRange;
                set {
                    if( !CheckValid() ) return;
                    if( !Holder.CheckRangeArg( value ) ) return;

                    FadeInRange = value;
                }
            }
            float IClipInfo.FadeOutRange {
                get => FadeOutRange;
                set {
                    if( !CheckValid() ) return;
                    if( !Holder.CheckRangeArg( value ) ) return;

                    FadeOutRange = value;
                }
            }
            float       IClipInfo.CrossFadeRange {
                get => CrossFadeRange;
                set {
                    if( !CheckValid() ) return;
                    if( !Holder.CheckRangeArg( value ) ) return;

                    CrossFadeRange = value;
                }
            }
            /// <summary>
            /// Seeks the playable only while rolling; otherwise the time is stored and applied at
            /// the next switch to playing or paused.
            /// </summary>
            float       IClipInfo.CurrentTime {
                get => CurrentTime;
                set {
                    if( !CheckValid() ) return;

                    CurrentTime = value;
                    lastTime = value;
                    if( IsRolling )
                        playable.SetTime( value );
                }
            }

            public bool IsValid { get; private set; }
            public AnimationClip Clip { get; private set; }
            public float Length { get; private set; }
            public bool IsLoop  { get; set; }
            public float Speed { get; private set; }
            public float Weight { get; private set; }
            public float DelayTime { get; private set; }
            public float FadeInRange { get; private set; }
            public float FadeOutRange { get; private set; }
            public float CrossFadeRange { get; private set; }

            public PlayState State { get; private set; }
            public bool IsStopped   => State == PlayState.Stopped;
            public bool IsPlaying   => State == PlayState.Playing;
            public bool IsPaused    => State == PlayState.Paused;
            public bool IsDelaying  => State == PlayState.Delaying;
            /// <summary>
            /// Rolling clips are connected to the mixer and take part in weighting; Delaying and
            /// Stopped clips are disconnected.
            /// </summary>
            public bool IsRolling   => IsPlaying || IsPaused;
            public float CurrentTime { get; private set; }
            public float AdjustedWeight { get; private set; }
            public float EffectiveWeight { get; private set; }

            /// <summary>
            /// Invalidating also stops and disconnects the clip; every IClipInfo setter and method
            /// checks IsValid first.
            /// </summary>
            public void Validate( bool value ) {
                IsValid = value;
                if( !IsValid )
                    SwitchToStopped();
            }

            /// <summary>
            /// Resets every per-play value because pooled objects are reused, and leaves the clip
            /// Stopped until a Switch call; despawning already disconnected it.
            /// </summary>
            public void SetParam( bool isLoop, float speed, float weight, float delayTime ) {
                IsLoop = isLoop;
                Speed = speed;
                Weight = weight;
                DelayTime = delayTime;
                FadeInRange = 0f;
                FadeOutRange = 0f;
                CrossFadeRange = 0f;
                CurrentTime = 0f;
                lastTime = 0f;
                AdjustedWeight = Weight;
                EffectiveWeight = AdjustedWeight;
                State = PlayState.Stopped;
            }

            public void SetFadeParam( float fadeInRange, float fadeOutRange, float crossFadeRange ) {
                FadeInRange = fadeInRange;
                FadeOutRange = fadeOutRange;
                CrossFadeRange = crossFadeRange;
            }

            /// <summary>
            /// DelayTime is zeroed so GetRemainingTime adds no elapsed delay; the playable is
            /// sought to CurrentTime, 0 for a fresh clip.
            /// </summary>
            public void SwitchToPlaying() {
                DelayTime = 0f;
                Connect();
                playable.SetTime( CurrentTime );
                playable.SetSpeed( Speed * Holder.PlaySpeed );
                playable.PlayablePlay();
                State = PlayState.Playing;
            }

            public void SwitchToStopped() {
                Disconnect();
                State = PlayState.Stopped;
            }

            /// <summary>
            /// Same setup as playing, so a clip paused from spawn or delay is connected and shows
            /// its pose at CurrentTime without advancing.
            /// </summary>
            public void SwitchToPaused() {
                DelayTime = 0f;
                Connect();
                playable.SetTime( CurrentTime );
                playable.SetSpeed( Speed * Holder.PlaySpeed );
                playable.PlayablePause();
                State = PlayState.Paused;
            }

            /// <summary>
            /// DelayTime is kept, so a parked clip switched back resumes with the delay it had
            /// left.
            /// </summary>
            public void SwitchToDelaying() {
                Disconnect();
                State = PlayState.Delaying;
            }
            ///////////////////////////////////////

            bool IClipInfo.Pause() {
                // A waiting clip is parked as Stopped rather than Paused; the holder then
                // re-derives State, which stops the graphs if nothing else runs.
                if( !CheckValid() ) return false;
                if( IsPaused || IsStopped ) return false;

                if( IsPlaying ) {
                    SwitchToPaused();
                } else {
                    SwitchToStopped();
                }

                Holder.CheckState();
                return true;
            }

            bool IClipInfo.Resume() {
                if( !CheckValid() ) return false;
                if( IsPlaying || IsDelaying ) return false;

                if( IsPaused ) {
                    SwitchToPlaying();
                } else {
                    SwitchToDelaying();
                }

                Holder.CheckState();
                return true;
            }

            /// <summary>
            /// Returns the clip to the pool and re-derives the holder's State; the handle is
            /// invalid afterwards.
            /// </summary>
            bool IClipInfo.Remove() {
                if( !CheckValid() ) return false;

                Holder.DespawnClip( this );

                Holder.CheckState();
                return true;
            }
            ///////////////////////////////////////

            public float GetRemainingTime() {
                // Speeds multiply: a 2 s clip at speed 2 lasts 1 s. Example: Length 2, CurrentTime
                // 0.5, factor 1, no delay gives 1.5; a waiting clip adds its DelayTime.
                float speedFactor = Holder.PlaySpeed * Speed;

                if( CurrentTime <= Length )
                    return ( Length - CurrentTime ) / speedFactor + DelayTime;

                // Whole lengths are removed first: time 5 of a 2 s clip becomes 1, leaving 1
                // before the next end.
                float timeWithoutLoop = CurrentTime;
                while( Length < timeWithoutLoop )
                    timeWithoutLoop -= Length;

                return ( Length - timeWithoutLoop ) / speedFactor + DelayTime;
            }

            /// <summary>
            /// Linear 0 to 1 over the first CrossFadeRange of clip time; only called for clips
            /// FindCrossFadingClip picked, whose range is positive.
            /// </summary>
            public float GetCrossFadeFactor() {
                return Mathf.Clamp01( CurrentTime / CrossFadeRange );
            }

            /// <summary>
            /// Returns true when the clip starts, so PrepareFrame re-derives State. Overshoot is
            /// dropped: with 0.01 left and a 0.016 delta, the clip starts at its stored time and
            /// DelayTime becomes 0.
            /// </summary>
            public bool UpdateDelaying( float delta ) {
                DelayTime -= delta;
                if( 0f < DelayTime )
                    return false;

                SwitchToPlaying();
                return true;
            }

            /// <summary>
            /// Time comes from the playable, which the graph advances. A one-shot reaching Length
            /// is signaled and returns true so State is re-derived after despawn; a loop returns
            /// false as it stays active.
            /// </summary>
            public bool UpdatePlaying( float delta ) {
                lastTime = CurrentTime;
                CurrentTime = (float)playable.GetTime();
                AdjustedWeight = Weight * GetFadeFactor();

                if( !IsLoop ) {
                    if( CurrentTime < Length )
                        return false;

                    Holder.SignalPlayCompleted( this );
                    return true;
                }

                // A change in whole-length count between frames means a wrap: Length 1, lastTime
                // 0.98, time 1.01 give 0 and 1. Clips marked isLooping keep the overshoot, 0.01;
                // others restart at 0.
                float before = lastTime / Length;
                float now    = CurrentTime / Length;

                if( Mathf.FloorToInt( before ) != Mathf.FloorToInt( now ) ) {
                    if( Clip.isLooping ) {
                        lastTime -= Length;
                        CurrentTime -= Length;
                        playable.SetTime( CurrentTime );
                    } else {
                        lastTime = 0f;
                        CurrentTime = 0f;
                        playable.SetTime( 0d );
                    }
                    Holder.SignalPlayCompleted( this );
                }
                return false;
            }

            //For Weighting
            public void SetEffectiveWeight( float w ) {
                // Writes to this clip's slot even while disconnected; Connect reapplies the stored
                // value.
                EffectiveWeight = w;
                Holder.mixer.SetInputWeight( inputIndex, EffectiveWeight );
            }
            ///////////////////////////////////////

            private bool CheckValid() {
                if( !IsValid ) {
                    Debug.LogError( "ClipInfo.CheckValid(): Accessed invalid object." );
                    return false;
                }
                return true;
            }

            private void Connect() {
                // Grows the mixer's input count on demand so lazily assigned slots fit, and
                // restores the stored effective weight on each connect.
                if( isConnected )
                    return;

                var mixerTemp = Holder.mixer;

                if( mixerTemp.GetInputCount() <= inputIndex )
                    mixerTemp.SetInputCount( inputIndex + 1 );

                mixerTemp.ConnectInput( inputIndex, playable, 0 );
                mixerTemp.SetInputWeight( inputIndex, EffectiveWeight );
                isConnected = true;
            }

            private void Disconnect() {
                // The slot stays allocated so the clip reconnects to the same index.
                if( !isConnected )
                    return;

                var mixerTemp = Holder.mixer;

                playable.GetGraph().Disconnect( mixerTemp, inputIndex );
                isConnected = false;
            }

            private float GetFadeFactor() {
                // Fade in wins: FadeInRange 0.4 at time 0.1 returns 0.25. Otherwise it falls to 0
                // over the last FadeOutRange: Length 2, range 0.5, time 1.75 returns 0.5. Outside
                // both it is 1.
                if( 0f < FadeInRange && CurrentTime <= FadeInRange ) {
                    return Mathf.Clamp01( CurrentTime / FadeInRange );
                } else if( 0f < FadeOutRange ) {
                    float fadeOutStart = Length - FadeOutRange;

                    if( fadeOutStart <= CurrentTime ) {
                        return 1f - Mathf.Clamp01( ( CurrentTime - fadeOutStart ) / FadeOutRange );
                    }
                }
                return 1f;
            }
        }
        #endregion

        #region Class PlayableBehaviour
        /// <summary>
        /// Carried by the script playable built in Awake, so the holder's PrepareFrame runs every
        /// graph frame.
        /// </summary>
        private class PlayableBehaviour : UnityEngine.Playables.PlayableBehaviour {
            public  AnimatorAnimation Holder;
            
            public override void OnPlayableDestroy( Playable playable ) {
                // Called when the graph is destroyed, as Cleanup does.
                Holder = null;
            }

            public override void PrepareFrame( Playable playable, FrameData info ) {
                Holder.PrepareFrame( info );
            }
        }
        #endregion

        /// <summary>
        /// Builds the graph and mixer that every play method relies on.
        /// </summary>
        private void Awake()
        {
            State = PlayState.Stopped;
            PlaySpeed = 1f;
            ClipInfoes = new ReadOnlyListCasted<IClipInfo>( clipInfoes );
            
            // animation 취소
            animator = GetComponent<Animator>();
            animator.playableGraph.Stop();

            // create playable graph
            graph = PlayableGraph.Create();
            graph.SetTimeUpdateMode( DirectorUpdateMode.GameTime );

            // create dummy output ( should have output to intialize graph )
            var dummyOutput = ScriptPlayableOutput.Create(graph, "ScriptOutput");
            // Unity only calls PrepareFrame on playables reachable from an output, so the script
            // playable gets its own output to receive per-frame callbacks.
            var dummy       = ScriptPlayable<PlayableBehaviour>.Create( graph );
            dummy.GetBehaviour().Holder = this;
            dummyOutput.SetSourcePlayable( dummy );

            // create actual output & connect to animator
            output = AnimationPlayableOutput.Create( graph, "Output", animator );

            // create mixer
            mixer = AnimationMixerPlayable.Create( graph );
            // The mixer is the single source of the animation output; clip playables connect to
            // its inputs as they start.
            output.SetSourcePlayable( mixer );
        }

        /// <summary>
        /// Pauses rather than stops so clip times and queues survive; this class has no OnEnable,
        /// so playback stays paused until Resume.
        /// </summary>
        private void OnDisable()
        {
            if( IsPlaying || IsDelaying )
                Pause();
        }

        /// <summary>
        /// Destroys the graph together with the component.
        /// </summary>
        private void OnDestroy()
        {
            Cleanup();
        }

        /// <summary>
        /// Unlike Cleanup, keeps the graph and pooled clips for later reuse.
        /// </summary>
        private void OnDespawn() {
            Stop();
            MessageReceiver = null;
        }
    }
}
