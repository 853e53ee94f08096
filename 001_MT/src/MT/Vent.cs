/*
 * Defines a serializable spawn entry and a vent marker. SpawnElement pairs a SpawnTile with a
 * Value that defaults to 1, and writes and reads both as a JSON object. Vent, set up for one cell,
 * places a half-transparent arrow sprite pointing along that cell's gravity and keeps it bobbing
 * in a loop chore.
 */
using Melvezo;
using System.Collections;
using UnityEngine;

namespace MT
{
    public class SpawnElement
    {
        public SpawnTile SpawnTile;
        public int Value = 1;

        public SpawnElement() { }
        public SpawnElement(SpawnElement other)
        {
            SpawnTile = other.SpawnTile;
            Value = other.Value;
        }

        public void Serialize(Newtonsoft.Json.JsonWriter w)
        {
            w.StartObject();
            w.PropertyEnumInt("SpawnTile", SpawnTile);
            w.Property("Value", Value);
            w.End();
        }

        /// <summary>
        /// Reads the two properties written by Serialize, in the same order.
        /// </summary>
        public void Deserialize(Newtonsoft.Json.JsonReader r)
        {
            r.StartObject();
            r.PropertyEnumInt("SpawnTile", out SpawnTile);
            r.Property("Value", out Value);
            r.EndObject();
        }
    }


    public class Vent : ResettableEntity<PointI>
    {
        [Injection] Gravity gravity;

        [PrefabPool("Stage/BlankSprite", "2DRoot/Stage")]
        protected Transform Transform { get; set; }
        [PrefabPool("Stage/BlankSprite")]
        protected SpriteRenderer SpriteRenderer { get; set; }
        public PointI Cell { get; protected set; }


        protected override bool OnSetup(PointI cell)
        {
            this.Cell = cell;

            this.SpriteRenderer.sprite = Resources.Load<Sprite>("Stage/vent_arrow");
            this.SpriteRenderer.SetSortingOrder(StageSortingOrder.Vent);
            this.SpriteRenderer.color = this.SpriteRenderer.color.OverrideAlpha(0.5f);
            this.SpriteRenderer.SetActive(true);

            var gravity = this.gravity.GetGravityDir(cell);
            // y is negated to turn the grid direction into a world vector; the arrow rests 0.75 of
            // that vector away from CellToWorld(Cell).
            this.tweenDir = new Vector3(gravity.x, -gravity.y);
            this.basePosition = Coordinates.CellToWorld(Cell) + (tweenDir * 0.75f);

            this.Transform.localPosition = basePosition;
            // Z rotation of atan2(x, y) degrees: direction (1,0) turns the arrow 90 degrees, while
            // (0,1) leaves it unrotated.
            this.Transform.Rotate(new Vector3(0, 0, Mathf.Atan2(gravity.x, gravity.y) * Mathf.Rad2Deg), Space.Self);

            this.tweenChore = Chore.Execute(this.TweenChore);

            return true;
        }

        protected override void OnCleanup()
        {
        }

        Vector3 basePosition;
        Vector3 tweenDir;
        [Managed] Chore tweenChore;
        IEnumerator TweenChore()
        {
            while (true)
            {
                var timeTracker = Melvezo.TimeTracker.Create(1.0f);
                while (!timeTracker.IsIntervalOver)
                {
                    // In each 1-second interval, PingPong times 2 rises from 0 to 1 over the first
                    // half and falls back, eased by QuadIn. The arrow slides up to 0.2 units along
                    // tweenDir and returns.
                    var t = Easing.QuadIn(Mathf.PingPong(timeTracker.IntervalRate01, 0.5f) * 2);
                    this.Transform.localPosition = this.basePosition + (t * this.tweenDir * 0.2f);

                    yield return WaitFor.Update();
                }

                yield return WaitFor.Update();
            }
        }
    }
}
