/*
 * Owns the board background layer. It sets up the Board entity, and it drives per-frame updates
 * and cleanup of the pooled Highlight and Recommend entities. It flashes a highlight on each
 * unblocked cell that a bomb destroys. It also shows or stops recommendation markers for a list of
 * cells. Recommend entities are kept in a list so StopRecommend can stop every one that
 * StartRecommend spawned and then forget them.
 */
using Melvezo;
using System.Collections.Generic;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 게임판 배경 Entity
    /// </summary>
    public class Background : ResettableEntity
    {
        [Injection] StageData stageData = null;
        [GameObject("2DRoot", "Background")] Transform backgroundTr = null;

        // 타일(Entity) 하이라이트 관련
        Dictionary<EntityBase, Highlight> keepHighlights = new Dictionary<EntityBase, Highlight>();
        List<Recommend> recommends = new List<Recommend>();
        [Managed] Board board = new Board();

        protected override bool OnSetup()
        {
            board.Setup();

            return true;
        }

        public override void Update()
        {
            EntitySystem.Update<Highlight>();
            EntitySystem.Update<Recommend>();
        }

        protected override void OnCleanup()
        {
            // Pooled entities are cleaned up through EntitySystem before the local lists are
            // cleared.
            EntitySystem.Cleanup<Highlight>();
            EntitySystem.Cleanup<Recommend>();
            keepHighlights.Clear();
            recommends.Clear();
        }

        [Handler]
        void Handler(Bomb.DestroyCell msg)
        {
            // Blocked cells get no highlight, so only playable cells flash when a bomb's
            // DestroyCell message arrives.
            if (stageData.IsBlocked(msg.Cell) == false)
            {
                // The spawned highlight is not stored here; EntitySystem.Update<Highlight> and
                // Cleanup<Highlight> drive it.
                var highlight = EntityPool<Highlight>.Spawn();
                highlight.Show(msg.Cell, 0.2f, 0.1f, 0.5f);
            }
        }

        public void StartRecommend(List<PointI> cells)
        {
            // Each call appends to recommends, so two calls without StopRecommend in between keep
            // both sets until the next stop.
            for (int i = 0; i < cells.Count; ++i)
            {
                var recommend = EntityPool<Recommend>.Spawn();
                recommend.Show(cells[i]);
                recommends.Add(recommend);
            }
        }

        public void StopRecommend()
        {
            for (int i = 0; i < recommends.Count; ++i)
            {
                recommends[i].Stop();
            }
            recommends.Clear();
        }
    }


}
