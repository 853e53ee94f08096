/*
 * Generator that follows a configured sequence. Setup places a view rotated to gravity, loads its
 * sprite and groups SpawnInfo.Elements by step into pool. Each spawn picks one kind at random from
 * the current step, wrapping when Loop is set, and deploys a color tile for a step with no
 * entries. Each spawn also pulses the view's sprite. SpawnInfo holds the sequence data, with a
 * copy and JSON read and write in matching property order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;

namespace MT
{
    public class SequentialGenerator : Generator, Melvezo.IResettableEntity<Melvezo.PointI, SpawnInfo>
    {
        public SpawnInfo SpawnInfo { get; protected set; }

        private int index;

        [PrefabPool("Stage/GeneratorView", "2DRoot/Stage")] Transform view;
		[PrefabPool("Stage/GeneratorView", ChildPath = "Sprite")] SpriteRenderer spriteRenderer;

        /// <summary>
        /// Maps a zero-based step index to every SpawnTile allowed at that step.
        /// </summary>
        Dictionary<int, List<SpawnTile>> pool = new Dictionary<int, List<SpawnTile>>();

        [Managed] Chore generateAnimationChore;

        public void Setup(PointI cell, SpawnInfo spawnInfo)
        {
            BeginSetup();
            Cell = cell;
            SpawnInfo = spawnInfo;

            view.SetActive(true);
            Coordinates.SetCell(view, cell);

            view.localRotation = GetGeneratorAngle();

            spriteRenderer.sprite = Resources.Load<Sprite>(spawnInfo.SpriteName);
            spriteRenderer.transform.localScale = Vector3.one;

			generateAnimationChore = Chore.Create(GenerateAnimationChore);

			foreach (var spawnElement in SpawnInfo.Elements)
            {
                // Values are 1-based, so Value 1 becomes key 0, the first spawn. Elements sharing
                // a Value share a list, and one entry is chosen at random from it.
                var key = spawnElement.Value - 1;
                if (pool.ContainsKey(key) == false)
                {
                    pool.Add(key, new List<SpawnTile>());
                }
                pool[key].Add(spawnElement.SpawnTile);
            }

            Fsm.Setup(this, State.Ready);
            EndSetup();

            new Setuped() { Generator = this }.Dispatch();
        }

		protected override void OnCleanup()
		{
            // Clearing pool and index lets a reused instance start its sequence from step zero on
            // the next Setup.
            base.OnCleanup();
            pool.Clear();
            index = 0;
        }

		protected override void OnSpawn()
        {
            // With Loop set and Length 3, index 4 gives key 1. Without Loop, or with Length 0, the
            // key is the raw index, so steps past the last configured one fall back to color
            // tiles.
            var key = SpawnInfo.Loop && SpawnInfo.Length > 0 ? index % SpawnInfo.Length : index;
            if (pool.ContainsKey(key)) //index 없는 경우 일반 타일로 처리
            {
                var spawnTile = pool[key][UnityEngine.Random.Range(0, pool[key].Count)];
                Deploy(spawnTile);

                if(!SpawnInfo.SpriteName.IsNullOrEmpty() && (int)spawnTile > 12)
				{
                    SoundModule.PlaySound("BonusGeneratorWork");
                }
            }
            else
            {
                Deploy(SpawnTile.Color);
            }
            // A pulse already running is not restarted.
            if (!generateAnimationChore.IsExecuting)
            {
                generateAnimationChore.Execute();
            }
            // The index advances after every spawn, including fallback color spawns.
            ++index;
        }

        public override bool IsSpawn(SpawnTile spawnTile)
        {
            // True if the kind appears at any step of the sequence.
            foreach (var pair in pool)
            {
                if (pair.Value.Contains(spawnTile))
                {
                    return true;
                }
            }
            return false;
        }

        private IEnumerator GenerateAnimationChore()
        {
	        // PingPong keeps rate01 within 0 to 0.5, rising until halfway through the 0.2 s and
	        // then falling. At most the scale lerps halfway from 1 to 0.8, giving 0.9 at the
	        // midpoint.
	        var tracker = TimeTracker.Create(0.2f, Melvezo.ClockType.UnityFrameTime);
	        var scaleFrom = new Vector3(0.8f, 0.8f, 1f);
            while (!tracker.IsIntervalOver)
            {
	            var rate01 = Mathf.PingPong(tracker.IntervalRate01, 0.5f);
                spriteRenderer.transform.localScale = Vector3.Lerp(Vector3.one, scaleFrom, rate01);
                yield return WaitFor.Update();
            }
        }
    }

    /// <summary>
    /// Describes one sequence. Length and Loop control wrapping, and SpriteName selects the
    /// generator's sprite resource.
    /// </summary>
    public class SpawnInfo
    {
        public string Id;
        public bool UseProbability;
        public List<SpawnElement> Elements = new List<SpawnElement>();
        public int Length;
        public bool Loop;
        public string SpriteName;

        public SpawnInfo()
        { }

        public SpawnInfo(SpawnInfo other)
        {
            CopyFrom(other);
        }

        /// <summary>
        /// Copies each element through its own copy constructor, so this instance's list does not
        /// share SpawnElement objects with other's.
        /// </summary>
        public void CopyFrom(SpawnInfo other)
        {
            Id = other.Id;
            UseProbability = other.UseProbability;
            Elements.Clear();
            foreach (var element in other.Elements)
            {
                Elements.Add(new SpawnElement(element));
            }
            Length = other.Length;
            Loop = other.Loop;
            SpriteName = other.SpriteName;
        }

        public void Serialize(JsonWriter w)
        {
            w.StartObject();
            OnSerialize(w);
            w.End();
        }

        protected virtual void OnSerialize(JsonWriter w)
        {
            w.Property("Id", Id);
            w.Property("UseProbability", UseProbability);
            w.StartArrayProperty("Elements");
            foreach (var element in Elements)
            {
                element.Serialize(w);
            }
            w.End();
            w.Property("Length", Length);
            w.Property("Loop", Loop);
            w.Property("SpriteName", SpriteName);
        }

        public void Deserialize(JsonReader r)
        {
            r.StartObject();
            OnDeserialize(r);
            r.EndObject();
        }

        /// <summary>
        /// Reads the properties in the same order OnSerialize writes them, and replaces any
        /// existing Elements.
        /// </summary>
        protected virtual void OnDeserialize(JsonReader r)
        {
            r.Property("Id", out Id);
            r.Property("UseProbability", out UseProbability);
            Elements.Clear();
            r.PropertyName("Elements");
            r.StartArray();
            // Reads one element per pass until the array's end is reached; an empty array leaves
            // Elements empty.
            while (r.TryEndArray() == false)
            {
                var spawnInfo = new SpawnElement();
                spawnInfo.Deserialize(r);
                Elements.Add(spawnInfo);
            }
            r.Property("Length", out Length);
            r.Property("Loop", out Loop);
            r.Property("SpriteName", out SpriteName);
        }
    }
}
