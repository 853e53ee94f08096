/*
 * Wraps one pooled effect prefab instance in a pooled entity. OnSetup spawns the prefab hidden
 * through PrefabPool. The static Spawn and PlayOneShot overloads take an FXPlayer from EntityPool
 * and chain rotation and scale onto it. Coroutines started through Chore show the effect, wait,
 * hide it and hand the FXPlayer back to EntityPool. OnCleanup releases the prefab and fires any
 * registered callback. The chore field holds the running coroutine so Stop can cancel it. While
 * Scouter.IsActive() is true, no prefab is spawned, so the Fx-guarded methods do nothing, and
 * PlayOneShot returns null.
 */
using System.Collections;
using System;

using UnityEngine;
using UnityEngine.Rendering;

using MT.Model;
using Melvezo;

namespace MT
{
	public class FXPlayer : ResettableEntity<string, Vector3, string>
	{
		/// <summary>
		/// Holds the coroutine currently driving this effect. Each chore clears it before
		/// despawning, so a later Stop does not cancel a finished Chore.
		/// </summary>
		[Managed] private Chore chore;
		/// <summary>
		/// Holds at most one callback; SetActionOnCleanup replaces it, and OnCleanup invokes it
		/// once and then clears it.
		/// </summary>
		private Action onCleanup;

		//--- Properties ---//

		public Transform Fx
		{
			get; protected set;
		}


		//--- ResettableEntity ---//

		protected override bool OnSetup(string name, Vector3 pos, string parent)
		{			
            // On this path setup still reports success but leaves Fx unassigned and does not reset
            // onCleanup.
            if (Scouter.IsActive())
            {
                return true;
            }
            // The prefab is spawned inactive so it stays hidden until Run or a chore activates it.
            Fx = PrefabPool.Spawn(name, parent, null, pos).transform;
			Fx.SetActive(false);
			onCleanup = null;
			return true;
		}
		
		protected override void OnCleanup ()
		{
			if (Fx != null)
			{
				Fx.SetActive(false);
				// Strips any SortingGroup added by SetSortingOrder, so the pooled prefab's next
				// user does not inherit that sorting order.
				Fx.RemoveComponent<SortingGroup>();
				PrefabPool.Despawn(Fx);
				Fx = null;
			}
			if (onCleanup != null)
			{
				// The callback runs only after the prefab has been returned to PrefabPool.
				onCleanup();
				onCleanup = null;
			}
		}


		//--- PlayOneShot ---//

		public static FXPlayer Spawn(string name, Vector3 pos, string parent = "2DRoot")
		{
            return EntityPool<FXPlayer>.Spawn(name, pos, parent);
        }
		public static FXPlayer Spawn(string name, Vector3 pos, float angle, string parent = "2DRoot")
		{
			// Each overload builds on the shorter one: spawn first, then apply the angle, then the
			// scale.
			FXPlayer fxPlayer = Spawn(name, pos, parent);
			fxPlayer.Rotate(angle);
			return fxPlayer;
		}
		public static FXPlayer Spawn(string name, Vector3 pos, float angle, float scale, string parent = "2DRoot")
		{
			FXPlayer fxPlayer = Spawn(name, pos, angle, parent);
			fxPlayer.SetScale(scale);
			return fxPlayer;
		}

		/// <summary>
		/// Returns the FXPlayer to the pool at once, whereas the instance Despawn(float) schedules
		/// the return through a chore.
		/// </summary>
		public static void Despawn(FXPlayer fxPlayer)
		{
            EntityPool<FXPlayer>.Despawn(fxPlayer);
        }

		public static FXPlayer PlayOneShot(string name, Vector3 pos, float time, string parent = "2DRoot")
		{
            // Unlike Spawn, this returns null while Scouter is active, so callers must null-check
            // the result.
            if (Scouter.IsActive())
            {
                return null;
            }

            FXPlayer fxPlayer = Spawn(name, pos, parent);
			// For example, a time of 2 keeps the effect visible for 2 game seconds, after which it
			// is hidden and the FXPlayer is despawned.
			fxPlayer.RunAndDespawn(time);
			return fxPlayer;
		}
		public static FXPlayer PlayOneShot(string name, Vector3 pos, float time, float angle, string parent = "2DRoot")
		{
            if (Scouter.IsActive())
            {
                return null;
            }
            FXPlayer fxPlayer = Spawn(name, pos, angle, parent);
			fxPlayer.RunAndDespawn(time);
			return fxPlayer;
		}
		public static FXPlayer PlayOneShot(string name, Vector3 pos, float time, float angle, float scale, string parent = "2DRoot")
		{
            if (Scouter.IsActive())
            {
                return null;
            }
            FXPlayer fxPlayer = Spawn(name, pos, angle, scale, parent);
			fxPlayer.RunAndDespawn(time);
			return fxPlayer;
		}


		//--- Set Options ---//

		public void SetScale(float scale)
		{
			SetScale(Vector3.one * scale);
		}
		public void SetScale(Vector3 scale)
		{
			if (Fx != null) Fx.localScale = scale;
		}
		public void Rotate(float angle)
		{
			Rotate(angle, Vector3.forward);
		}
		public void Rotate(float angle, Vector3 axis)
		{
			if (Fx != null)
			{
				// Rotation is reset first, so the angle is absolute rather than added on. Calling
				// Rotate(30) twice leaves the effect at 30 degrees, not 60.
				Fx.localRotation = Quaternion.identity;
				Fx.Rotate(axis, angle);
			}
		}
		public void SetPosition(Vector3 pos)
		{
			if (Fx != null) Fx.localPosition = pos;
		}


		//--- Control ---//

		public void Run()
		{
			if (Fx != null) Fx.SetActive(true);
		}
		public void Stop()
		{
			if (Fx != null)
			{
				// Cancelling also drops any pending despawn, so after Stop the FXPlayer stays out
				// of the pool until something despawns it.
				if (chore != null)
				{
					chore.Cancel();
					chore = null;
				}
				Fx.SetActive(false);
			}
		}
		public void RunAndDespawn(float time)
		{
			if (Fx != null)
			{
				chore = Chore.Execute<float>(RunChore, time);
			}
		}
		public void RunAndDespawnWithAction(float time, Action action, float actionTime)
		{
			if (Fx != null)
			{
				chore = Chore.Execute<float, Action, float>(RunWithActionChore, time, action, actionTime);
			}
		}
		public void Despawn(float time = 0f)
		{
			if (Fx != null)
			{
				chore = Chore.Execute<float>(DespawnChore, time);
			}
		}

		public void SetActionOnCleanup(Action action)
		{
			onCleanup = action;
		}

		public void SetSortingOrder(int order)
		{
			if (Fx != null)
			{
				SortingGroup sortingGroup = Fx.GetOrAddComponent<SortingGroup>();
				sortingGroup.sortingOrder = order;
			}
		}


		//--- Chore ---//

		private IEnumerator RunChore(float time)
		{
			if (Fx == null) yield break;
				
			Fx.SetActive(true);
			yield return WaitFor.GameSeconds(time);
			Fx.SetActive(false);
			chore = null;
			// This resolves to the static Despawn(FXPlayer), which returns the entity to the pool
			// directly, not to the instance Despawn(float).
			Despawn(this);
		}
		private IEnumerator RunWithActionChore(float time, Action action, float actionTime)
		{
			if (Fx == null) yield break;
				
			Fx.SetActive(true);
			float curTime = 0f;
			bool actionPlayed = false;
			// Elapsed time is summed from Time.deltaTime, which timeScale affects. With time 1 and
			// actionTime 0.5, the action fires on the first frame whose running total passes 0.5.
			while (curTime < time)
			{
				curTime += UnityEngine.Time.deltaTime;
				if (!actionPlayed && actionTime < curTime)
				{
					actionPlayed = true;
					action();
				}
				yield return WaitFor.Update();
			}
			// This guarantees the action runs exactly once. It covers an actionTime at or beyond
			// time, and a time of 0 or less, where the loop never runs and the action fires right
			// away.
			if (!actionPlayed) action();
			Fx.SetActive(false);
			chore = null;
			Despawn(this);
		}
		private IEnumerator DespawnChore(float time)
		{
			if (Fx == null) yield break;

			// A time of 0 or less skips the wait entirely.
			if (0f < time) yield return WaitFor.GameSeconds(time);
			Fx.SetActive(false);
			chore = null;
			Despawn(this);
		}
    }
}
