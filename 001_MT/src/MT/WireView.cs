/*
 * Displays one wire piece, spawned from a pooled prefab chosen by its set of directions. Setup
 * picks the straight, corner, three-way or four-way prefab and its rotation, caches the On, Off
 * and Bright children, and starts switched off. TurnOn cross-fades from the Off sprite to the On
 * sprite after a short delay. SparkOn and SparkOff fade the Bright overlay in and out, each
 * replacing any spark fade still running.
 */
using UnityEngine;

using Melvezo;

namespace MT
{
	public class WireView : ResettableEntity<WireDir>
	{
		private Transform tr;
		private Transform spriteTr;
		private Transform onTr;
		private Transform offTr;
		private Transform brightTr;
		private SpriteRenderer onRenderer;
		private SpriteRenderer offRenderer;
		private SpriteRenderer brightRenderer;

		public Vector2 Position
		{
			get { return Coordinates.WorldToCellPos(PositionRaw); }
			set
			{
				PositionRaw = Coordinates.CellToWorld(value, PositionRaw.z);
			}
		}

		public Vector3 PositionRaw
		{
			get { return spriteTr.localPosition; }
			set { spriteTr.localPosition = value; }
		}

		private bool turnedOn = false;

		[Managed]
		private Chore turnOnChore;
		
		[Managed]
		private Chore sparkingChore;
		
		
		protected override bool OnSetup(WireDir directions)
		{
			SetWirePrefab(directions);
			
			tr.SetActive(true);
			onRenderer.SetSortingOrder(StageSortingOrder.Wire);
			offRenderer.SetSortingOrder(StageSortingOrder.Wire);
			brightRenderer.SetSortingOrder(StageSortingOrder.WireBright);
			TurnOff();
			
			return true;
		}

		protected override void OnCleanup()
		{
			// Hides the overlay and restores full white on both sprites, undoing any fade left
			// partway.
			brightTr.SetActive(false);
			onRenderer.color = Color.white;
			offRenderer.color = Color.white;
		}

		public void TurnOn()
		{
			// Turning on twice does nothing; only TurnOff resets the flag.
			if (turnedOn)
			{
				return;
			}
			turnedOn = true;
			turnOnChore = Chore.Execute(TurnOnChore);
		}
		
		public void TurnOff()
		{
			turnedOn = false;
			onTr.SetActive(false);
			offTr.SetActive(true);
		}

		public void SetParent(GameObject go)
		{
			go.AttachChild(tr.gameObject, false);
		}

		public void SparkOn()
		{
			if (!turnedOn)
			{
				return;
			}
			// Cancels a running spark fade first so two fades never write the bright colour at
			// once.
			Smart.Cleanup(ref sparkingChore);
			sparkingChore = Chore.Execute(SparkOnChore);
		}
			
		public void SparkOff()
		{
			Smart.Cleanup(ref sparkingChore);
			sparkingChore = Chore.Execute(SparkOffChore);
		}
			
		private void SetWirePrefab(WireDir directions)
		{
			float rot = 0.0f;
			string resourcePath = string.Empty;
			
			bool left  = (0 < (directions & WireDir.Left));
			bool right = (0 < (directions & WireDir.Right));
			bool up    = (0 < (directions & WireDir.Up));
			bool down  = (0 < (directions & WireDir.Down));
			int dirCount = 0;
			if (left)  dirCount++;
			if (right) dirCount++;
			if (up)    dirCount++;
			if (down)  dirCount++;
			// A single-direction wire logs an error and gets no prefab path, while a wire with no
			// directions falls through to the four-way prefab.
			if (dirCount == 1)
			{
				Debug.LogErrorFormat("길이 한쪽밖에 없는 전선은 금지입니다.");
			}
			else if (dirCount == 2)
			{
				if (left && right)
				{
					resourcePath = "Stage/wire_2way_s";
				}
				else if (up && down)
				{
					resourcePath = "Stage/wire_2way_s";
					rot = 90.0f;
				}
				else
				{
					// Corner rotation about z: left+down keeps 0°, left+up 90°, right+up 180°,
					// right+down 270°.
					resourcePath = "Stage/wire_2way_c";
					if (left)
					{
						if (up)
						{
							rot = 90.0f;
						}
					}
					else if (right)
					{
						if (up)
						{
							rot = 180.0f;
						}
						else
						{
							rot = 270.0f;
						}
					}
				}
			}
			else if (dirCount == 3)
			{
				resourcePath = "Stage/wire_3way";
				// Exactly one side is missing here, so only one branch assigns: missing right
				// keeps 0°, missing left gives 180°, missing up 270°, missing down 90°.
				if (!left)
				{
					rot = 180.0f;
				}
				if (!up)
				{
					rot = 270.0f;
				}
				if (!down)
				{
					rot = 90.0f;
				}
			}
			else
			{
				resourcePath = "Stage/wire_4way";
			}
			
			GameObject spriteGo = PrefabPool.Spawn(resourcePath);
			this.tr = spriteGo.transform;
			spriteTr = tr.Find("Sprite");
			spriteTr.localPosition = Vector3.zero;
			spriteTr.localScale = Vector3.one;
			spriteTr.localRotation = Quaternion.AngleAxis(rot, Vector3.forward);
			onTr = spriteTr.Find("On");
			offTr = spriteTr.Find("Off");
			brightTr = spriteTr.Find("Bright");
			
			onRenderer = onTr.GetComponent<SpriteRenderer>();
			offRenderer = offTr.GetComponent<SpriteRenderer>();
			brightRenderer = brightTr.GetComponent<SpriteRenderer>();
		}

		System.Collections.IEnumerator TurnOnChore()
		{
			// 와이어 깜빡임
			yield return WaitFor.GameSeconds(0.2f);
			onTr.SetActive(true);
			offTr.SetActive(true);
			// After the 0.2 game-second wait, both sprites are shown and cross-faded over 0.2
			// seconds of frame time, with progress eased by CubicIn. At the end On is opaque and
			// Off is hidden.
			TimeTracker tracker = TimeTracker.Create(0.2f, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				float t = tracker.IntervalRate01.CubicIn();
				onRenderer.color = Color.white.OverrideAlpha(t);
				offRenderer.color = Color.white.OverrideAlpha(1.0f - t);
				yield return WaitFor.Update();
			}
			onRenderer.color = Color.white;
			offTr.SetActive(false);
		}
		
		private System.Collections.IEnumerator SparkOnChore()
		{
			// 전기 효과
			brightTr.SetActive(true);
			brightRenderer.color = brightRenderer.color.OverrideAlpha(0.0f);
			// Alpha rises linearly from 0 to 1 with the tracker's progress over 0.15 seconds.
			TimeTracker tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				brightRenderer.color = Color.white.OverrideAlpha(tracker.IntervalRate01);
				yield return WaitFor.Update();
			}
			brightRenderer.color = Color.white;
		}
		
		private System.Collections.IEnumerator SparkOffChore()
		{
			// 전기 효과
			brightRenderer.color = Color.white;
			// Mirrors SparkOnChore: alpha falls from 1 to 0 over 0.15 seconds, then the overlay is
			// deactivated.
			TimeTracker tracker = TimeTracker.Create(0.15f, ClockType.UnityFrameTime);
			while (!tracker.IsIntervalOver)
			{
				brightRenderer.color = Color.white.OverrideAlpha(1.0f - tracker.IntervalRate01);
				yield return WaitFor.Update();
			}
			brightRenderer.color = brightRenderer.color.OverrideAlpha(0.0f);
			brightTr.SetActive(false);
		}
	}
}
