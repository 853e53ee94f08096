/*
 * Draws the coffee overlay as corner pieces on a grid one larger than the stage in each axis. Each
 * corner picks a prefab from the coffee in the up to four cells that touch it. Setup fills every
 * corner instantly and starts a tween coroutine, and after that each CoffeeCountUpdate rechecks
 * every corner. A corner whose coverage shrinks is swapped at once. A corner that grows or changes
 * fades in a new piece while the old one sits on a lower sorting order until it is despawned after
 * the delay. Cleanup despawns every live and pending piece and clears the bookkeeping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MT
{
    public class CoffeeDrawer : ResettableEntity
    {
        /// <summary>
        /// Records which of the four cells touching a corner hold coffee: A is the cell at p minus
        /// One, B at p minus Bottom, C at p minus Right, and D at p itself.
        /// </summary>
        class Shape
        {
            public bool A;
            public bool B;
            public bool C;
            public bool D;

            public Shape(bool a, bool b, bool c, bool d)
            {
                A = a;
                B = b;
                C = c;
                D = d;
            }

            /// <summary>
            /// Appends the digit of each set flag in order. For example, A and D set gives
            /// Coffee_14.
            /// </summary>
            public string GetPrefabName()
            {
                string prefabName = "Coffee_";

                if(A) prefabName += "1";
                if(B) prefabName += "2";
                if(C) prefabName += "3";
                if(D) prefabName += "4";

                return prefabName;
            }

            public bool IsEqual(bool a, bool b, bool c, bool d)
            {
                if(A == a && B == b && C == c && D == d)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Compares only how many flags are set, not which ones.
            /// </summary>
            public bool IsLarger(bool a, bool b, bool c, bool d)
            {
                return GetPlaceCount() > GetPlaceCount(a, b, c, d);
            }

            private int GetPlaceCount()
            {
                return (A ? 1 : 0) + (B ? 1 : 0) + (C ? 1 : 0) + (D ? 1 : 0);
            }

            private int GetPlaceCount(bool a, bool b, bool c, bool d)
            {
                return (a ? 1 : 0) + (b ? 1 : 0) + (c ? 1 : 0) + (d ? 1 : 0);
            }
        }

        [Injection] StageData stageData;
        [Injection] CoffeeChecker coffeeChecker;

        /// <summary>
        /// A new piece stays transparent for TWEEN_DELAY seconds and then fades in over TWEEN_TIME
        /// seconds. An old piece is despawned after the same 0.4 second total.
        /// </summary>
        const float TWEEN_TIME = 0.1f;
        const float TWEEN_DELAY = 0.3f;

        [Managed]
        Chore tweenChore;

        /// <summary>
        /// Indexed by corner, with the same index in prefabs and prefabShapes for the piece and its
        /// shape.
        /// </summary>
        List2D<GameObject> prefabs;
        List2D<Shape> prefabShapes;
        /// <summary>
        /// Old pieces waiting to be despawned, with their remaining seconds in removesTime.
        /// </summary>
        List<GameObject> removes = new List<GameObject>();
        /// <summary>
        /// New pieces still fading in, with their remaining seconds in addsTime. These pieces also
        /// stay in prefabs.
        /// </summary>
        List<GameObject> adds = new List<GameObject>();

        Dictionary<GameObject, float> removesTime = new Dictionary<GameObject, float>();
        Dictionary<GameObject, float> addsTime = new Dictionary<GameObject, float>();


        protected override bool OnSetup()
        {
            // One extra row and column give the corners on the far edges of the stage a slot.
            prefabs = new List2D<GameObject>(stageData.Size + PointI.One);
            prefabShapes = new List2D<Shape>(stageData.Size + PointI.One);

            UpdateImages(true);

            tweenChore = Chore.Execute(TweenChore);

            return true;
        }

        protected override void OnCleanup()
        {
            foreach(var prefab in removes)
            {
                PrefabPool.Despawn(prefab, true);
            }
            removes.Clear();

            foreach(var prefab in prefabs.RawList)
            {
                if(prefab != null)
                {
                    PrefabPool.Despawn(prefab, true);
                }
            }

            prefabs.Clear();
            prefabShapes.Clear();
            adds.Clear();

            removesTime.Clear();
            addsTime.Clear();
        }

        [Handler]
        void Handler(CoffeeChecker.CoffeeCountUpdate msg)
        {
            UpdateImages();
        }

        public void UpdateImages(bool instant = false)
        {
            // The inclusive bounds visit that extra corner row and column.
            for(int y = 0; y <= stageData.Size.Y; y++)
            {
                for(int x = 0; x <= stageData.Size.X; x++)
                {
                    CheckPosition(new PointI(x, y), instant);
                }
            }
        }

        private void CheckPosition(PointI p, bool instant)
        {
            if(prefabShapes.IsInside(p) == false)
            {
                return;
            }

            // IsInsideCell keeps lookups off cells outside the stage, so corners on the edge can
            // set at most two flags and the four outer corners at most one.
            bool a = IsInsideCell(p - PointI.One) && coffeeChecker.IsCoffee(p - PointI.One);
            bool b = IsInsideCell(p - PointI.Bottom) && coffeeChecker.IsCoffee(p - PointI.Bottom);
            bool c = IsInsideCell(p - PointI.Right) && coffeeChecker.IsCoffee(p - PointI.Right);
            bool d = IsInsideCell(p) && coffeeChecker.IsCoffee(p);

            var nextShape = prefabShapes[p];
            if(nextShape != null)
            {
                if(nextShape.IsEqual(a, b, c, d) == false)
                {
                    // Fewer covered cells means the old piece is dropped at once and replaced
                    // without a fade. The corner is left empty when no cell is covered.
                    if(nextShape.IsLarger(a, b, c, d))
                    {
                        RemovePrefab(p);

                        if(a || b || c || d)
                        {
                            AddPrefab(new Shape(a, b, c, d), p);
                        }
                    }
                    else
                    {
                        // The same number or more cells, in a different set, means the old piece
                        // fades out behind while the new one fades in.
                        RemovePrefabWithTween(p);
                        AddPrefabWithTween(new Shape(a, b, c, d), p);
                    }
                }
            }
            else if(a || b || c || d)
            {
                // Instant placement is requested only from OnSetup.
                if(instant)
                {
                    AddPrefab(new Shape(a, b, c, d), p);
                }
                else
                {
                    AddPrefabWithTween(new Shape(a, b, c, d), p);
                }
            }
        }

        private bool IsInsideCell(PointI p)
        {
            return 0 <= p.x && p.x < stageData.Size.X && 0 <= p.y && p.y < stageData.Size.Y;
        }

        private void RemovePrefab(PointI p)
        {
            prefabShapes[p] = null;
            // Also drops the piece from the fade-in lists, so a corner that shrinks mid-fade
            // leaves no stale entry for TweenChore.
            adds.Remove(prefabs[p]);
            addsTime.Remove(prefabs[p]);
            PrefabPool.Despawn(prefabs[p], true);
            prefabs[p] = null;
        }

        private void RemovePrefabWithTween(PointI p)
        {
            var g = prefabs[p];

            prefabs[p] = null;
            prefabShapes[p] = null;

            // Order 11 sits below the new piece's 12, so the incoming piece draws on top while the
            // old one waits.
            foreach(var sr in g.GetComponentsInChildren<SpriteRenderer>())
            {
                sr.sortingOrder = 11;
            }

            removes.Add(g);
            removesTime.Add(g, TWEEN_TIME + TWEEN_DELAY);
        }

        private void AddPrefab(Shape shape, PointI p)
        {
            string prefabName = shape.GetPrefabName();

            var g = PrefabPool.Spawn("Stage/" + prefabName, "2DRoot", prefabName, GetShapePosition(p));
            g.SetActive(true);

            foreach(var sr in g.GetComponentsInChildren<SpriteRenderer>())
            {
                sr.sortingOrder = 12;
                // Pieces start opaque white here, and AddPrefabWithTween then overrides the alpha
                // to 0.
                sr.color = Color.white;

            }

            prefabs[p] = g;
            prefabShapes[p] = shape;
        }

        private void AddPrefabWithTween(Shape shape, PointI p)
        {
            AddPrefab(shape, p);

            var g = prefabs[p];

            foreach(var sr in g.GetComponentsInChildren<SpriteRenderer>())
            {
                sr.sortingOrder = 12;
                sr.color = Color.white.OverrideAlpha(0f);

            }

            adds.Add(g);
            addsTime.Add(g, TWEEN_TIME + TWEEN_DELAY);
        }

        private Vector3 GetShapePosition(PointI p)
        {
            // Offsets by half a cell so the piece sits where the four surrounding cells meet.
            return Coordinates.CellToWorld(new Vector3(p.x - 0.5f, p.y - 0.5f), baseZ: 0f);
        }

        /// <summary>
        /// Runs every frame for the drawer's lifetime and counts each pending piece down by
        /// Time.deltaTime. Both lists are walked backwards so that RemoveAt keeps the remaining
        /// indices valid.
        /// </summary>
        private IEnumerator TweenChore()
        {
            while(true)
            {
                for(int i = removes.Count - 1; 0 <= i; i--)
                {
                    var g = removes[i];
                    var time = removesTime[g];
                    time = time - Time.deltaTime;

                    if(time < 0f)
                    {
                        foreach(var sr in g.GetComponentsInChildren<SpriteRenderer>())
                        {
                            // Restores order 12 before the piece goes back to the pool.
                            sr.sortingOrder = 12;
                        }

                        PrefabPool.Despawn(g, true);
                        removesTime.Remove(g);
                        removes.RemoveAt(i);
                    }
                    else
                    {
                        removesTime[g] = time;
                    }
                }

                for(int i = adds.Count - 1; 0 <= i; i--)
                {
                    var g = adds[i];
                    var time = addsTime[g];
                    time = time - Time.deltaTime;

                    if(time < 0f)
                    {
                        foreach(var sr in g.GetComponentsInChildren<SpriteRenderer>())
                        {
                            // Fully opaque once the countdown ends.
                            sr.color = Color.white;
                        }

                        addsTime.Remove(g);
                        adds.RemoveAt(i);
                    }
                    else
                    {
                        // Alpha stays at 0 during the delay and eases in over the last TWEEN_TIME.
                        // For example, 0.05 seconds left gives (0.1 - 0.05) / 0.1 = 0.5 before
                        // CubicOut.
                        if(time < TWEEN_TIME)
                        {
                            foreach(var sr in g.GetComponentsInChildren<SpriteRenderer>())
                            {
                                sr.color = Color.white.OverrideAlpha(Easing.CubicOut((TWEEN_TIME - time) / TWEEN_TIME));
                            }
                        }

                        addsTime[g] = time;
                    }
                }

                yield return WaitFor.Update();
            }
        }
    }
}
