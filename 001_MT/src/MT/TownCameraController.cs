/*
 * Drives the town's orthographic camera through a state machine whose per-frame handlers are named
 * after the State values and run from Update through fsm.Update. Input code calls StartPanCamera,
 * EndPanCamera and StartPinchZoom. Static helpers and message handlers start zooms, focus moves
 * and object tracing by filling parameter structs, and the state handlers advance those structs
 * each frame against Time.time. A struct counts as running while its StartTime or TouchEndTime is
 * above the tolerance, and Initialize marks it idle again. Camera moves go through
 * ChangeCameraPosition or ChangeCameraSize, and both finish by pulling the view back inside
 * screenRect. Initialize, run first in OnRegistered, sets up that rect and the size limits.
 */
using Melvezo;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
	public class TownCameraController : Module
	{
		#region Enums
		/// <summary>
		/// Each value has handler methods of the same name in the FSM region, taking BeginState,
		/// Updating or EndState.
		/// </summary>
		public enum State
		{
			Idle,
			UserControl,
			SmoothZoom,
			Trace,
			Cutscene,
			Focus,
		}
		#endregion

		#region Structs
		/// <summary>
		/// Animates orthographicSize from StartCameraSize to EndCameraSize over Duration. A
		/// StartTime of zero means no zoom is running, which both UpdateSmoothZoom and the
		/// SmoothZoom state test.
		/// </summary>
		public struct SmoothZoomParameter
		{
			public bool IsZoomIn;
			public Func<float, float> EasingFunc;
			public float StartCameraSize;
			public float EndCameraSize;
			public float StartTime;
			public float Duration;

			public void Initialize()
			{
				IsZoomIn = false;
				EasingFunc = null;
				StartCameraSize = 0;
				EndCameraSize = 0;
				StartTime = 0;
				Duration = 0;
			}
		}

		/// <summary>
		/// When IsFocusTarget is true, the end point is recomputed every frame from the trace
		/// targets. When it is false, EndCameraPosition is a fixed destination.
		/// </summary>
		public struct FocusCameraParameter
		{
			public bool IsFocusTarget;
			public Vector3 StartCameraPosition;
			public Vector3 EndCameraPosition;
			public float StartTime;
			public float Duration;

			public void Initialize()
			{
				IsFocusTarget = false;
				StartCameraPosition = Vector3.zero;
				EndCameraPosition = Vector3.zero;
				StartTime = 0;
				Duration = 0;
			}
		}

		/// <summary>
		/// PreviousPosition is the world point under the finger or mouse on the last frame, and
		/// PanVelocity is a smoothed world-space velocity. A nonzero TouchEndTime means an inertia
		/// glide is running after release.
		/// </summary>
		public struct PanCameraParameter
		{
			public Vector3 PanVelocity;
			public Vector3 PreviousPosition;
			public float TotalPanDistance;
			public float TouchEndTime;
			public int TouchCount;

			public void Initialize()
			{
				PanVelocity = Vector3.zero;
				PreviousPosition = Vector3.zero;
				TotalPanDistance = 0;
				TouchEndTime = 0;
				TouchCount = 0;
			}
		}

		/// <summary>
		/// Initialize creates the list only on its first call and clears it afterwards. The trace
		/// methods read Targets.Count directly, so the list must already exist; OnRegistered's
		/// Initialize ensures this through InitializeParameters.
		/// </summary>
		public struct TraceCameraParameter
		{
			public List<GameObject> Targets;
			public Vector3 Offset;
			public bool SkipCameraPosCorrection;

			public void Initialize()
			{
				if(Targets == null)
				{
					Targets = new List<GameObject>();
				}

				Targets.Clear();
				Offset = Vector3.zero;
				SkipCameraPosCorrection = false;
			}
		}
		#endregion
		
		#region Member Variables
		/// <summary>
		/// MinCameraSize stays at this value. MaxCameraSize starts from the default below, but
		/// Initialize may lower it to fit screenRect.
		/// </summary>
		private const float DEFAULT_MIN_CAMERA_SIZE = 1.2f;
		private const float DEFAULT_MAX_CAMERA_SIZE = 2.5f;
		private const float PAN_SPEED = 1.0f;
		/// <summary>
		/// Each touch frame sets the velocity to 0.15 times the old value plus 0.35 times the frame
		/// velocity. A steady frame velocity v therefore settles near 0.35v / 0.85, about 0.41v.
		/// </summary>
		private const float PAN_VELOCITY_COEFFICIENT = 0.15f;
		private const float TOUCH_VELOCITY_COEFFICIENT = 0.35f;
		/// <summary>
		/// A glide starts only if the smoothed speed exceeds 0.5 world units per second at release.
		/// </summary>
		private const float MIN_PAN_MAGNITUDE_FOR_INERTIA_MOVE = 0.5f;
		/// <summary>
		/// During a glide the speed falls linearly to zero over this many seconds.
		/// </summary>
		private const float INERTIA_TIME = 0.8f;
		private const float SMOOTH_ZOOM_DEFAULT_TIME = 0.5f;
		private const float FOCUS_CAMERA_DEFAULT_TIME = 0.7f;
		/// <summary>
		/// The size changes by -0.003 per pixel of change in finger distance. Spreading the fingers
		/// 100 px further apart shrinks the size by 0.3, which zooms in.
		/// </summary>
		private const float PINCH_ZOOM_AMOUNT = 0.003f;
		/// <summary>
		/// Pinch may push the size this far beyond Min and Max, and Idle's begin state eases it
		/// back. Initialize also subtracts it from MaxCameraSize so the overshot view still fits.
		/// </summary>
		private const float PINCH_ZOOM_EXCESSIVE_SIZE = 0.25f;
		/// <summary>
		/// Trace follow speed, in world units per second.
		/// </summary>
		private const float TRACE_DEFAULT_SPEED = 2.0f;
		private const float TRACE_CAMERA_ORTHOGRAPHIC_SIZE = 1.5f;
		private const float TRACE_CAMERA_MARGIN_Y = 0.45f;
		private const float OPENING_CAMERA_EFFECT_SIZE_DELTA = 0.5f;
		private const float OPENING_CAMERA_EFFECT_DURATION = 1.0f;

		/// <summary>
		/// Also serves as the "not started" test for the StartTime and TouchEndTime fields.
		/// </summary>
		private const float FLOAT_TOLELANCE = 0.00001f;
		private const int MAX_PAN_TOUCH_COUNT = 2;

		/// <summary>
		/// The bounds the camera view is kept inside: the ScreenBorder rect shifted by that
		/// object's localPosition.
		/// </summary>
		private Rect screenRect;
		/// <summary>
		/// The state SmoothZoom switches back to when its zoom ends.
		/// </summary>
		private State originalState = State.Idle;
		private FSM<State> fsm = new FSM<State>();
		private Vector3 initialCameraPosition;
		private float initialCameraSize;
		/// <summary>
		/// The size to return to after a trace or cutscene ends. Its default of 0 means nothing has
		/// been recorded yet.
		/// </summary>
		private float originalCameraSize;
		/// <summary>
		/// Set by pinch zoom when the size is left outside Min to Max, and acted on at the next
		/// entry to Idle.
		/// </summary>
		private bool needCameraSizeCorrection = false;
		
		private SmoothZoomParameter smoothZoomParameter = new SmoothZoomParameter();
		private FocusCameraParameter focusCameraParameter = new FocusCameraParameter();
		private PanCameraParameter panCameraParameter = new PanCameraParameter();
		private TraceCameraParameter traceCameraParameter = new TraceCameraParameter();
		
		private bool isTutorial = false;
		#endregion

		#region Scene Objects
		[SceneObject("2DRoot/Camera")]
		private Camera camera;

		[SceneObject("2DRoot/ScreenBorder")]
		private RectTransform screenBorderRectTr;
		#endregion

		#region Injections
		[Injection]
		private TownModule townModule;
		#endregion

		#region Member Properties
		public State CurrentState => fsm.CurrentState;
		public float MinCameraSize { get; private set; }
		public float MaxCameraSize { get; private set; }
		#endregion

		#region Module Overrides
		/// <summary>
		/// Initialize has to run first because it sets up the FSM and screenRect, which the
		/// default-character jump uses to correct the camera position.
		/// </summary>
		public override void OnRegistered()
		{
			Initialize();

			if(!townModule.IsFixedCameraRegion())
			{
				FocusDefaultCharacterInstantly();
			}
			
			Chore.Execute(OpeningCameraEffect);
		}

		public override void Update()
		{
			fsm.Update();
		}

		public override void OnUnregistering()
		{
			fsm.Cleanup();
		}
		#endregion

		#region FSM
		[FSM]
		private void Idle(BeginState e)
		{
			if(needCameraSizeCorrection == true)
			{
				CorrectCameraSizeWithSmoothZoom();
			}
		}

		[FSM]
		private void Idle(Updating e)
		{
			UpdateInertiaMove();
		}

		[FSM]
		private void UserControl(Updating e)
		{
			if(Application.isEditor == true)
			{
				UpdatePanCameraForMouse();
			}
			else
			{
				UpdatePanCameraForTouch();
			}

			if(MAX_PAN_TOUCH_COUNT <= Input.touchCount)
			{
				UpdatePinchZoom();
			}
		}

		[FSM]
		private void SmoothZoom(Updating e)
		{
			if(townModule.IsFixedCameraRegion() == true)
			{
				fsm.SwitchTo(State.Idle);
				return;
			}

			UpdateSmoothZoom();
			UpdateInertiaMove();

			if(smoothZoomParameter.StartTime < FLOAT_TOLELANCE)
			{
				fsm.SwitchTo(originalState);
			}
		}

		[FSM]
		private void SmoothZoom(EndState e)
		{
			smoothZoomParameter.Initialize();
		}

		[FSM]
		private void Trace(Updating e)
		{
			if(townModule.IsFixedCameraRegion() == true)
			{
				fsm.SwitchTo(State.Idle);
				return;
			}

			UpdateSmoothZoom();
			var processed = UpdateFocusCamera();
			if(processed == false)
			{
				UpdateTraceCamera();
			}
		}

		[FSM]
		private void Trace(EndState e)
		{
			smoothZoomParameter.Initialize();
			focusCameraParameter.Initialize();
			traceCameraParameter.Initialize();
		}

		[FSM]
		private void Cutscene(Updating e)
		{
			UpdateSmoothZoom();
			var processed = UpdateFocusCamera();
			if(processed == false)
			{
				UpdateTraceCamera();
			}
		}

		[FSM]
		private void Cutscene(EndState e)
		{
			smoothZoomParameter.Initialize();
			focusCameraParameter.Initialize();
			traceCameraParameter.Initialize();
		}

		[FSM]
		private void Focus(Updating e)
		{
			if(townModule.IsFixedCameraRegion() == true)
			{
				fsm.SwitchTo(State.Idle);
				return;
			}

			UpdateSmoothZoom();
			UpdateFocusCamera();
		}

		[FSM]
		private void Focus(EndState e)
		{
			smoothZoomParameter.Initialize();
			focusCameraParameter.Initialize();
		}
		#endregion

		#region Message Handlers
		[Handler]
		private void Handler(TownCutscene.CutsceneStarted msg)
		{
			InitializeParameters();
			originalCameraSize = camera.orthographicSize;
		}

		[Handler]
		private void Handler(TownCutscene.CutsceneEnded msg)
		{
			InitializeParameters();
			ZoomInOutCamera(originalCameraSize, 0.5f);
		}

		[Handler]
		private void Handler(WorldMapModule.WorldMapOpened msg)
		{
			InitializeParameters();
		}
		
		[Handler]
		private void Handler(ReinitializeCall call)
		{
			Initialize(true);
		}

		[Handler]
		private void Handler(TownTutorial.Begin msg)
		{
			if(msg.Kind != TownTutorial.Kind.None)
			{
				isTutorial = true;
			}
		}

		[Handler]
		private void Handler(TownTutorial.End msg)
		{
			isTutorial = false;
		}
		
		[Handler]
		private void Handler(TownCanvasController.CharacterSelectionStarted msg)
		{
			if(msg.TargetCharacter == null)
			{
				return;
			}
			TraceTargetObject(msg.TargetCharacter.GetGameObject(), new Vector3(0, TRACE_CAMERA_MARGIN_Y));
		}
		
		[Handler]
		private void Handler(WardrobeCanvasController.TargetCharacterChanged msg)
		{
			if(msg.TargetCharacter == null)
			{
				return;
			}
			TraceTargetObject(msg.TargetCharacter.GetGameObject(), new Vector3(0, TRACE_CAMERA_MARGIN_Y));
		}
		
		[Handler]
		private void Handler(TownCanvasController.CharacterSelectionEnded msg)
		{
			StopTraceTargetObject();
		}
		#endregion

		#region Messages
		public class ReinitializeCall : MessageBase
		{
		}
		
		public class OpenningCompleted : MessageBase
		{
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns the previous state so the caller can restore it later.
		/// </summary>
		public static State SetCameraMode(State mode)
		{
			var controller = GameSystem.FindModule<TownCameraController>();
			var previousState = controller.fsm.CurrentState;
			controller.fsm.SwitchTo(mode);
			return previousState;
		}

		public static State GetCameraMode()
		{
			var controller = GameSystem.FindModule<TownCameraController>();
			return controller.fsm.CurrentState;
		}

		public static float GetInitialCameraSize()
		{
			var controller = GameSystem.FindModule<TownCameraController>();
			return controller.initialCameraSize;
		}

		public static Vector3 GetInitialCameraPosition()
		{
			var controller = GameSystem.FindModule<TownCameraController>();
			return controller.initialCameraPosition;
		}

		/// <summary>
		/// Does nothing if the id is not found. Note that the overload below takes the duration
		/// before the offset.
		/// </summary>
		public static void TraceCharacter(string characterId, float cameraSize, Vector3 offset, float duration = FOCUS_CAMERA_DEFAULT_TIME)
		{
			var characterViewModule = GameSystem.FindModule<CharacterViewModule>();
			var character = characterViewModule.FindCharacter(characterId);
			if(character == null)
			{
				return;
			}

			TraceCharacter(character, cameraSize, duration, offset);
		}

		/// <summary>
		/// The zoom uses keepState so the state is not changed to SmoothZoom. skipZoomInOutCamera
		/// stops the trace from overriding cameraSize with the trace size. When already tracing,
		/// the size recorded before the trace is kept so StopTrace still restores it.
		/// </summary>
		public static void TraceCharacter(Character character, float cameraSize, float zoomDuration, Vector3 offset, bool skipCameraPosCorrection = false)
		{
			var cameraController = GameSystem.FindModule<TownCameraController>();
			var state = cameraController.fsm.CurrentState;

			cameraController.ZoomInOutCamera(cameraSize, zoomDuration, null, true);
			cameraController.TraceTargetObject(character.GetGameObject(), offset, zoomDuration, state == State.Trace, true, skipCameraPosCorrection);
		}
		
		public static void StopTrace(bool skipCameraSizeChange = false)
		{
			var controller = GameSystem.FindModule<TownCameraController>();
			controller.StopTraceTargetObject(skipCameraSizeChange);
		}

		/// <summary>
		/// Names that are not found are skipped, and the call returns if none remain. Apart from
		/// what ZoomInOutCamera does, the state is not changed; the targets are followed only by
		/// the Trace and Cutscene handlers.
		/// </summary>
		public static void TraceConversationPosition(List<string> characterNames, float cameraSize, Vector3 offset, float duration = FOCUS_CAMERA_DEFAULT_TIME)
		{
			var characterViewModule = GameSystem.FindModule<CharacterViewModule>();
			var characters = new List<GameObject>();

			foreach(var character in characterNames)
			{
				var found = characterViewModule.FindCharacter(character);
				if(found == null)
				{
					continue;
				}
				characters.Add(found.GetGameObject());
			}

			if(characters.Count == 0)
			{
				return;
			}

			var cameraController = GameSystem.FindModule<TownCameraController>();
			cameraController.ZoomInOutCamera(cameraSize, duration);
			cameraController.TraceTargetObjects(characters, offset, duration);
		}

		/// <summary>
		/// Clearing the trace targets stops Trace or Cutscene from resuming following after this
		/// focus move.
		/// </summary>
		public static void FocusPosition(Vector3 position, float cameraSize, float duration = FOCUS_CAMERA_DEFAULT_TIME)
		{
			var cameraController = GameSystem.FindModule<TownCameraController>();
			cameraController.traceCameraParameter.Initialize();
			cameraController.ZoomInOutCamera(cameraSize, duration);
			cameraController.FocusTargetPosition(position, duration);
		}

		/// <summary>
		/// Aims at a snapshot of the character's position plus offset; the character is not
		/// followed afterwards.
		/// </summary>
		public static void FocusCharacter(string characterId, float cameraSize, Vector3 offset, float duration = FOCUS_CAMERA_DEFAULT_TIME)
		{
			var characterViewModule = GameSystem.FindModule<CharacterViewModule>();
			var character = characterViewModule.FindCharacter(characterId);
			if(character == null)
			{
				return;
			}

			var cameraController = GameSystem.FindModule<TownCameraController>();
			cameraController.traceCameraParameter.Initialize();
			cameraController.ZoomInOutCamera(cameraSize, duration);
			cameraController.FocusTargetPosition(character.GetGameObject().transform.position + offset, duration);
		}

		/// <summary>
		/// Jumps the camera with no animation to a randomized spot near that character, and does
		/// nothing if the character is absent.
		/// </summary>
		public static void FocusDefaultCharacterInstantly()
		{
			var characterViewModule = GameSystem.FindModule<CharacterViewModule>();
			var character = characterViewModule.FindCharacter("jamie");
			if(character == null)
			{
				return;
			}

			var cameraController = GameSystem.FindModule<TownCameraController>();

			var camSize = cameraController.camera.orthographicSize;
			var cameraPos = CalcRandomCameraPosBasedOnCharacter(character, camSize);
			cameraController.ChangeCameraPosition(cameraPos - cameraController.camera.transform.position);
		}

		/// <summary>
		/// The spread scales with size: curHeight = 1 + (size - 1.5). For size 2.0 it is 1.5, so x
		/// lands within ±1.5 and y within ±0.375 of the bounds centre, with z = 0. The result is
		/// then shifted into screenRect for that size.
		/// </summary>
		public static Vector3 CalcRandomCameraPosBasedOnCharacter(Character character, float orthographicSize)
		{
			var charCenter = character.GetBounds().center;
			var curHeight = 1.0f + (orthographicSize - TRACE_CAMERA_ORTHOGRAPHIC_SIZE);

			var cameraPos = new Vector3(
				charCenter.x + UnityEngine.Random.Range(-1.0f, 1.0f) * curHeight,
				charCenter.y + UnityEngine.Random.Range(-0.25f, 0.25f) * curHeight,
				0.0f
				);

			var cameraController = GameSystem.FindModule<TownCameraController>();
			var correctionVector = cameraController.CalcCameraCorrectionVector(cameraPos, orthographicSize);
			return cameraPos + correctionVector;
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// True in every automated state or during a tutorial. Otherwise only Idle and UserControl
		/// report unblocked.
		/// </summary>
		public bool IsControlBlocked()
		{
			return fsm.CurrentState == State.SmoothZoom
				|| fsm.CurrentState == State.Cutscene
				|| fsm.CurrentState == State.Trace
				|| fsm.CurrentState == State.Focus
				|| isTutorial == true;
		}

		/// <summary>
		/// Averages at most two touches. Because PreviousPosition starts at their current world
		/// centre, the first update moves nothing until the fingers move.
		/// </summary>
		public void StartPanCamera()
		{
			panCameraParameter.Initialize();
			panCameraParameter.TouchCount = Math.Min(Input.touches.Length, 2);
			panCameraParameter.PreviousPosition = CalcCenterOfPanTouches();

			fsm.SwitchTo(State.UserControl);
		}
		
		/// <summary>
		/// Single-point variant: the caller supplies the world-space start point.
		/// </summary>
		public void StartPanCamera(Vector3 starPosition)
		{
			panCameraParameter.Initialize();
			panCameraParameter.TouchCount = 1;
			panCameraParameter.PreviousPosition = starPosition;

			fsm.SwitchTo(State.UserControl);
		}

		/// <summary>
		/// Keeps the velocity and stamps the release time only when the speed is high enough. The
		/// Idle handler then glides from that stamp; otherwise the pan data is cleared.
		/// </summary>
		public void EndPanCamera(bool useInertia)
		{
			if(useInertia == true
				&& MIN_PAN_MAGNITUDE_FOR_INERTIA_MOVE < panCameraParameter.PanVelocity.magnitude)
			{
				panCameraParameter.TouchEndTime = Time.time;
			}
			else
			{
				panCameraParameter.Initialize();
			}

			fsm.SwitchTo(State.Idle);
		}

		public void StartPinchZoom()
		{
			fsm.SwitchTo(State.UserControl);
		}

		public void RestoreInitialZoom()
		{
			ZoomInOutCamera(initialCameraSize);
		}

		public void ZoomInOutCamera(float size, float duration = SMOOTH_ZOOM_DEFAULT_TIME, Func<float, float> easingFunc = null, bool keepState = false)
		{
			// A near-zero duration sets the size immediately, with no clamping, position
			// correction or state change.
			if(duration < FLOAT_TOLELANCE)
			{
				camera.orthographicSize = size;
				return;
			}

			smoothZoomParameter.Initialize();
			smoothZoomParameter.StartCameraSize = camera.orthographicSize;
			smoothZoomParameter.EndCameraSize = size;
			smoothZoomParameter.IsZoomIn = smoothZoomParameter.EndCameraSize < smoothZoomParameter.StartCameraSize;
			smoothZoomParameter.EasingFunc = easingFunc ?? Easing.CircInOut;
			smoothZoomParameter.StartTime = Time.time;
			smoothZoomParameter.Duration = duration;

			// Cutscene and Focus run UpdateSmoothZoom themselves, so they keep their state. In any
			// other state the current state is saved and SmoothZoom takes over until the zoom
			// ends.
			if(keepState == false
				&& fsm.CurrentState != State.Cutscene
				&& fsm.CurrentState != State.Focus)
			{
				originalState = fsm.CurrentState;
				fsm.SwitchTo(State.SmoothZoom);
			}
		}

		/// <summary>
		/// Re-tracing the same single target only updates the offset. From any state other than
		/// Trace or Cutscene, the call records the size, zooms to 1.5 unless told to skip, and
		/// enters Trace. Retargeting while in Trace keeps the earlier size and zoom. The target
		/// list is then replaced and a focus animation toward it is started.
		/// </summary>
		public void TraceTargetObject(GameObject target, Vector3 offset, float duration = FOCUS_CAMERA_DEFAULT_TIME,
			bool keepOriginalCameraSize = false, bool skipZoomInOutCamera = false, bool skipCameraPosCorrection = false)
		{
			if(fsm.CurrentState == State.Trace)
			{
				if(traceCameraParameter.Targets.Count == 1 && target == traceCameraParameter.Targets[0])
				{
					traceCameraParameter.Offset = offset;
					return;
				}
			}
			else if(fsm.CurrentState != State.Cutscene)
			{
				if(keepOriginalCameraSize == false)
				{
					originalCameraSize = camera.orthographicSize;
				}

				if(skipZoomInOutCamera == false)
				{
					ZoomInOutCamera(TRACE_CAMERA_ORTHOGRAPHIC_SIZE, duration, null, true);
				}

				fsm.SwitchTo(State.Trace);
			}

			traceCameraParameter.Targets.Clear();
			traceCameraParameter.Targets.Add(target);
			traceCameraParameter.Offset = offset;
			traceCameraParameter.SkipCameraPosCorrection = skipCameraPosCorrection;

			FocusTraceTarget(duration);
		}

		/// <summary>
		/// Leaves the state and SkipCameraPosCorrection unchanged; only the targets, offset and
		/// focus animation are reset.
		/// </summary>
		public void TraceTargetObjects(List<GameObject> targets, Vector3 offset, float duration = FOCUS_CAMERA_DEFAULT_TIME)
		{
			traceCameraParameter.Targets.Clear();
			traceCameraParameter.Targets.AddRange(targets);
			traceCameraParameter.Offset = offset;

			FocusTraceTarget(duration);
		}

		/// <summary>
		/// Switching to Idle first means the following zoom saves Idle as originalState and returns
		/// there. A size of 0 means no trace or cutscene recorded one, so no zoom is made.
		/// </summary>
		public void StopTraceTargetObject(bool skipCameraSizeChange = false)
		{
			traceCameraParameter.Initialize();
			fsm.SwitchTo(State.Idle);

			if(skipCameraSizeChange == false
				&& originalCameraSize > 0)
			{
				ZoomInOutCamera(originalCameraSize);
			}
		}

		/// <summary>
		/// No end point is stored: IsFocusTarget makes UpdateFocusCamera recompute the target
		/// centre every frame, so moving targets are tracked during the animation.
		/// </summary>
		public void FocusTraceTarget(float duration = FOCUS_CAMERA_DEFAULT_TIME)
		{
			if(duration < FLOAT_TOLELANCE)
			{
				focusCameraParameter.Initialize();
				ChangeCameraPosition(CalcTargetCenterPosition() - camera.transform.position);
				return;
			}

			focusCameraParameter.Initialize();
			focusCameraParameter.IsFocusTarget = true;
			focusCameraParameter.StartCameraPosition = camera.transform.position;
			focusCameraParameter.StartTime = Time.time;
			focusCameraParameter.Duration = duration;
		}

		public void FocusTargetPosition(Vector3 target, float duration = FOCUS_CAMERA_DEFAULT_TIME)
		{
			if(duration < FLOAT_TOLELANCE)
			{
				focusCameraParameter.Initialize();
				ChangeCameraPosition(target - camera.transform.position);
				return;
			}

			focusCameraParameter.Initialize();
			focusCameraParameter.IsFocusTarget = false;
			focusCameraParameter.StartCameraPosition = camera.transform.position;
			focusCameraParameter.EndCameraPosition = target;
			focusCameraParameter.StartTime = Time.time;
			focusCameraParameter.Duration = duration;
		}

		public void ChangeCameraPosition(Vector3 delta)
		{
			// Moves in world space, then pulls the view back inside screenRect.
			camera.transform.Translate(delta, Space.World);
			CorrectCameraPosition();
		}

		/// <summary>
		/// Clamps the size to [Min - zoomIn, Max + zoomOut] and returns whether it lies outside the
		/// strict range. For example, with Max 2.5 and an allowance of 0.25, a size of 2.6 is kept
		/// and the method returns true.
		/// </summary>
		public bool ChangeCameraSize(float delta, float zoomInExcessiveSize = 0, float zoomOutExcessiveSize = 0)
		{
			camera.orthographicSize += delta;

			if(camera.orthographicSize < MinCameraSize - zoomInExcessiveSize)
			{
				camera.orthographicSize = MinCameraSize - zoomInExcessiveSize;
			}
			else if(MaxCameraSize + zoomOutExcessiveSize < camera.orthographicSize)
			{
				camera.orthographicSize = MaxCameraSize + zoomOutExcessiveSize;
			}

			CorrectCameraPosition();
			var needCorrection = camera.orthographicSize < MinCameraSize || MaxCameraSize < camera.orthographicSize;

			return needCorrection;
		}

		/// <summary>
		/// Starts 0.5 larger and eases back to the initial size over one second. After waiting that
		/// long in real time, it announces completion and shows the default player status unless a
		/// cutscene is running.
		/// </summary>
		public IEnumerator OpeningCameraEffect()
		{
			ChangeCameraSize(OPENING_CAMERA_EFFECT_SIZE_DELTA);
			ZoomInOutCamera(initialCameraSize, OPENING_CAMERA_EFFECT_DURATION, Easing.QuartInOut);
			
			yield return WaitFor.RealSeconds(OPENING_CAMERA_EFFECT_DURATION);
			new OpenningCompleted().Dispatch();
			if(fsm.CurrentState != State.Cutscene)
			{
				new PlayerStatus.SetVisibleCall(){
					VisibleStatus = StatusType.Default
				}.Dispatch();
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// fsm.Setup runs only on the first call.
		/// </summary>
		private void Initialize(bool isReinitialize = false)
		{
			if(isReinitialize == false)
			{
				fsm.Setup(this, State.Idle);
			}

			needCameraSizeCorrection = false;
			originalState = State.Idle;
			InitializeParameters();

			// Rect centre plus localPosition gives the bounds in the camera's coordinates.
			screenRect = screenBorderRectTr.rect;
			screenRect.center = new Vector2(screenRect.center.x + screenBorderRectTr.localPosition.x, screenRect.center.y + screenBorderRectTr.localPosition.y);

			// On reinitialization the current size and position become the new initial values.
			initialCameraSize = camera.orthographicSize;
			initialCameraPosition = camera.transform.localPosition;

			MinCameraSize = DEFAULT_MIN_CAMERA_SIZE;
			MaxCameraSize = DEFAULT_MAX_CAMERA_SIZE;
			// View height is twice the size. Example: Max 2.5 gives height 5. A 4x10 screenRect
			// with aspect 1.5 gives height 4 and width 6, which fits 10, so Max becomes 2 - 0.25 =
			// 1.75.
			float newSize = MaxCameraSize * 2;
			float newWidth = newSize * camera.aspect;

			if(screenRect.height < newSize)
			{
				newSize = screenRect.height;
				newWidth = newSize * camera.aspect;
			}

			if(screenRect.width < newWidth)
			{
				newSize = screenRect.width / camera.aspect;
			}

			// Max plus the pinch overshoot equals half the fitted height, so even an overshot view
			// stays inside the bounds.
			MaxCameraSize = (newSize / 2) - PINCH_ZOOM_EXCESSIVE_SIZE;
		}

		private void InitializeParameters()
		{
			smoothZoomParameter.Initialize();
			focusCameraParameter.Initialize();
			panCameraParameter.Initialize();
			traceCameraParameter.Initialize();
		}

		/// <summary>
		/// A size of 0 means the current size. The max sides are checked after the min sides, so
		/// when the view is larger than the bounds the max side wins. Example: bounds x from -5 to
		/// 5, a view 4 wide at x 4.5 ends at 6.5, giving a correction of -1.5.
		/// </summary>
		private Vector3 CalcCameraCorrectionVector(Vector3 position, float orthographicSize = 0)
		{
			Vector3 correctionVector = Vector3.zero;
			float height = orthographicSize.Approximately(0) ? camera.orthographicSize * 2 : orthographicSize * 2;
			float width = camera.aspect * height;

			var cameraMin = new Vector2(position.x - (width / 2), position.y - (height / 2));
			var cameraMax = new Vector2(position.x + (width / 2), position.y + (height / 2));
			if(NeedCameraCorrection(cameraMin, cameraMax) == true)
			{
				if(cameraMin.x < screenRect.xMin)
				{
					correctionVector.x = screenRect.xMin - cameraMin.x;
				}

				if(cameraMin.y < screenRect.yMin)
				{
					correctionVector.y = screenRect.yMin - cameraMin.y;
				}

				if(screenRect.xMax < cameraMax.x)
				{
					correctionVector.x = screenRect.xMax - cameraMax.x;
				}

				if(screenRect.yMax < cameraMax.y)
				{
					correctionVector.y = screenRect.yMax - cameraMax.y;
				}
			}

			return correctionVector;
		}

		private void CorrectCameraPosition()
		{
			camera.transform.position += CalcCameraCorrectionVector(camera.transform.position);
		}

		/// <summary>
		/// Clears the flag first; at most one zoom, to the nearer limit, is started.
		/// </summary>
		private void CorrectCameraSizeWithSmoothZoom()
		{
			needCameraSizeCorrection = false;

			if(MaxCameraSize < camera.orthographicSize)
			{
				ZoomInOutCamera(MaxCameraSize);
			}
			else if(camera.orthographicSize < MinCameraSize)
			{
				ZoomInOutCamera(MinCameraSize);
			}
		}

		/// <summary>
		/// Only the two opposite corners are tested with Rect.Contains, which is enough for an
		/// axis-aligned view.
		/// </summary>
		private bool NeedCameraCorrection(Vector2 cameraMin, Vector2 cameraMax)
		{
			if(traceCameraParameter.SkipCameraPosCorrection == true)
			{
				return false;
			}

			return screenRect.Contains(cameraMin) == false
				|| screenRect.Contains(cameraMax) == false;
		}

		/// <summary>
		/// Averages the targets and adds the offset. Example: targets at (0,0) and (2,1) with
		/// offset (0,0.3) give (1,0.8). A single target gets another 0.45 upward.
		/// </summary>
		private Vector3 CalcTargetCenterPosition()
		{
			var center = Vector3.zero;
			foreach(var target in traceCameraParameter.Targets)
			{
				center += target.transform.position;
			}

			center /= traceCameraParameter.Targets.Count;
			center += traceCameraParameter.Offset;

			center.y += traceCameraParameter.Targets.Count == 1 ? TRACE_CAMERA_MARGIN_Y : 0;

			return center;
		}

		/// <summary>
		/// Accepts coordinates from 0 up to the screen width and height, inclusive.
		/// </summary>
		private bool IsValidMousePosition(Vector2 position)
		{
			if(position.x < 0
				|| position.y < 0)
			{
				return false;
			}

			if(Screen.width < position.x
				|| Screen.height < position.y)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses no more than the touch count stored at pan start. With no touches it logs a warning
		/// and returns the zero vector.
		/// </summary>
		private Vector3 CalcCenterOfPanTouches()
		{
			int touchCount = Math.Min(Input.touches.Length, panCameraParameter.TouchCount);
			if(touchCount == 0)
			{
				Debug.LogWarning("TownCameraController.CalcCenterOfPanTouches, touchCount가 0입니다.");
				return Vector3.zero;
			}
			Vector3 center = Vector3.zero;
			for(int i = 0; i < touchCount; i++)
			{
				Touch touch = Input.touches[i];
				center += camera.ScreenToWorldPoint(touch.position);
			}
			center /= touchCount;

			return center;
		}

		/// <summary>
		/// A zero Duration falls back to 0.5 s. The huge allowances keep the eased size from being
		/// clamped to Min and Max, while ChangeCameraSize still corrects the position.
		/// </summary>
		private void UpdateSmoothZoom()
		{
			if(smoothZoomParameter.StartTime < FLOAT_TOLELANCE)
			{
				return;
			}

			float elapsedTime = Time.time - smoothZoomParameter.StartTime;
			float duration = (0 < smoothZoomParameter.Duration) ? smoothZoomParameter.Duration : SMOOTH_ZOOM_DEFAULT_TIME;
			float easingValue = smoothZoomParameter.EasingFunc(Mathf.Clamp01(elapsedTime / duration));

			float currentSize = Mathf.LerpUnclamped(smoothZoomParameter.StartCameraSize, smoothZoomParameter.EndCameraSize, easingValue);
			ChangeCameraSize(currentSize - camera.orthographicSize, 10000, 10000);

			if(Math.Abs(camera.orthographicSize - smoothZoomParameter.EndCameraSize) < FLOAT_TOLELANCE)
			{
				smoothZoomParameter.Initialize();
			}
		}

		/// <summary>
		/// The returned flag records an overshoot for Idle to ease back later.
		/// </summary>
		private void UpdatePinchZoom()
		{
			Touch touch1 = Input.GetTouch(0);
			Touch touch2 = Input.GetTouch(1);

			if(touch1.tapCount == 0 || touch2.tapCount == 0)
			{
				return;
			}

			// Find the position in the previous frame of each touch.
			Vector2 touchZeroPrevPos = touch1.position - touch1.deltaPosition;
			Vector2 touchOnePrevPos = touch2.position - touch2.deltaPosition;

			// Find the magnitude of the vector (the distance) between the touches in each frame.
			float prevTouchDeltaMag = (touchOnePrevPos - touchZeroPrevPos).magnitude;
			float touchDeltaMag = (touch2.position - touch1.position).magnitude;

			// Find the difference in the distances between each frame.
			float deltaMagnitudeDiff = touchDeltaMag - prevTouchDeltaMag;
			float amount = -(deltaMagnitudeDiff * PINCH_ZOOM_AMOUNT);

			needCameraSizeCorrection = ChangeCameraSize(amount, PINCH_ZOOM_EXCESSIVE_SIZE, PINCH_ZOOM_EXCESSIVE_SIZE);
		}

		/// <summary>
		/// Returns true only while it moved the camera this frame. It clears the parameter and
		/// returns false once the target is reached or the duration has passed, which lets Trace
		/// fall back to following.
		/// </summary>
		private bool UpdateFocusCamera()
		{
			if(focusCameraParameter.StartTime < FLOAT_TOLELANCE)
			{
				return false;
			}

			Vector3 targetPos;
			if(focusCameraParameter.IsFocusTarget == true)
			{
				targetPos = CalcTargetCenterPosition();
			}
			else
			{
				targetPos = focusCameraParameter.EndCameraPosition;
			}

			float elapsedTime = Time.time - focusCameraParameter.StartTime;
			float duration = (0 < focusCameraParameter.Duration) ? focusCameraParameter.Duration : FOCUS_CAMERA_DEFAULT_TIME;

			float diff = Math.Abs((targetPos - camera.transform.position).magnitude);
			if(diff < FLOAT_TOLELANCE || duration <= elapsedTime)
			{
				focusCameraParameter.Initialize();
				return false;
			}

			float easingValue = Easing.CubicInOut(Mathf.Clamp01(elapsedTime / duration));

			Vector3 currentPos = Vector3.LerpUnclamped(focusCameraParameter.StartCameraPosition, targetPos, easingValue);
			ChangeCameraPosition(currentPos - camera.transform.position);
			return true;
		}
		
		/// <summary>
		/// Moves at most 2 * deltaTime toward the target centre each frame, about 0.033 units at 60
		/// fps; a smaller remaining distance is covered in one step.
		/// </summary>
		private void UpdateTraceCamera()
		{
			if(traceCameraParameter.Targets.Count == 0)
			{
				return;
			}

			var cameraPos = camera.transform.position;
			var targetPos = CalcTargetCenterPosition();
			var distance = targetPos - cameraPos;

			var diff = Math.Abs(distance.magnitude);
			if(diff < FLOAT_TOLELANCE)
				return;

			float moveLength = TRACE_DEFAULT_SPEED * Time.deltaTime;
			if(moveLength <= Math.Abs(distance.magnitude))
			{
				ChangeCameraPosition(distance.normalized * moveLength);
			}
			else
			{
				ChangeCameraPosition(distance);
			}
		}

		private void UpdatePanCameraForMouse()
		{
			if(IsValidMousePosition(Input.mousePosition) == false)
			{
				return;
			}

			// Moving the camera by the gap between the grabbed point and the cursor keeps the
			// grabbed world point under the cursor. After the move, the same screen point maps to
			// curPos + moveDirection, so that becomes the new PreviousPosition.
			var curPos = camera.ScreenToWorldPoint(Input.mousePosition);
			var moveDirection = (panCameraParameter.PreviousPosition - curPos) * PAN_SPEED;

			ChangeCameraPosition(moveDirection);
			panCameraParameter.PreviousPosition = curPos + moveDirection;
			panCameraParameter.TotalPanDistance += moveDirection.magnitude;
		}

		private void UpdatePanCameraForTouch()
		{
			if(Input.touchCount < 1)
			{
				return;
			}

			Vector3 curPos = CalcCenterOfPanTouches();
			Vector3 moveVec = (panCameraParameter.PreviousPosition - curPos) * PAN_SPEED;

			ChangeCameraPosition(moveVec);
			panCameraParameter.PreviousPosition = curPos + moveVec;
			panCameraParameter.TotalPanDistance += moveVec.magnitude;
			// The frame velocity is the world move divided by the first touch's deltaTime, and it
			// feeds the smoothing that EndPanCamera tests.
			Vector3 newVelocity = moveVec / Input.touches[0].deltaTime;

			panCameraParameter.PanVelocity = PAN_VELOCITY_COEFFICIENT * panCameraParameter.PanVelocity + TOUCH_VELOCITY_COEFFICIENT * newVelocity;
		}

		/// <summary>
		/// Speed falls from the release speed to zero over 0.8 s in a fixed direction. For example,
		/// a release speed of 4 gives 2 units per second at 0.4 s. The data is cleared once 0.8 s
		/// has passed or the velocity is negligible.
		/// </summary>
		private void UpdateInertiaMove()
		{
			if(panCameraParameter.TouchEndTime < FLOAT_TOLELANCE)
			{
				return;
			}
			
			float elapsedTime;
			if(FLOAT_TOLELANCE < panCameraParameter.PanVelocity.magnitude)
			{
				elapsedTime = Time.time - panCameraParameter.TouchEndTime;
				var velocity = Mathf.Lerp(panCameraParameter.PanVelocity.magnitude, 0, elapsedTime / INERTIA_TIME);
				var moveVec = panCameraParameter.PanVelocity.normalized * velocity * Time.deltaTime;

				ChangeCameraPosition(moveVec);
			}
			else
			{
				elapsedTime = INERTIA_TIME;
			}

			if(INERTIA_TIME - elapsedTime <= FLOAT_TOLELANCE)
			{
				panCameraParameter.Initialize();
			}
		}
		#endregion
	}
}
