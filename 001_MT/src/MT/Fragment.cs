/*
 * Spawns a pooled fragment prefab under the stage root and animates it as a burst of pieces.
 * Launch checks that the spawned object has a FragmentStatus and hands it to the Play coroutine
 * through Chore. Play optionally plays a one-shot effect. It then gives each child piece a
 * velocity away from a randomized hit point and steps every piece once per frame until each has
 * outlived its life. Finally it restores each piece's saved local transform before returning the
 * object to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 타일이 깨질 때의 파편: 파편 프리팹의 조각들을 <see cref="FragmentStatus"/> 설정대로 튕겨 날린 뒤 사라지게 한다.
    /// </summary>
    public static class Fragment
    {
        const string PARENT = "2DRoot/Stage";

        class Piece
        {
            public Transform Tr;
            public Vector3 Velocity;
            public float RotatoryPower;
            public Vector3 BaseScale;
            public Vector3 BasePosition;
            public Quaternion BaseRotation;
            public float TargetScale;
            public float ScalingTime;
            public float Life;
        }

        public static void Launch(string name, Vector3 pos)
        {
            if (Scouter.IsActive())
                return;

            var go = PrefabPool.Spawn(name, PARENT, null, pos);
            if (go == null)
                return;

            var status = go.GetComponent<FragmentStatus>();
            // Without a FragmentStatus there are no settings to animate, so the object goes
            // straight back to the pool instead of staying in the scene.
            if (status == null)
            {
                PrefabPool.Despawn(go);
                return;
            }
            Chore.Execute(Play(go, status, pos));
        }

        static IEnumerator Play(GameObject go, FragmentStatus status, Vector3 origin)
        {
            if (!string.IsNullOrEmpty(status.FXPrefabName))
            {
                var fxPos = origin + new Vector3(status.FXPositionX, status.FXPositionY, status.FXPositionZ);
                // The effect lasts DisappearStart + MaxLife, the longest any single piece can
                // live.
                FXPlayer.PlayOneShot(status.FXPrefabName, fxPos, status.DisappearStart + status.MaxLife);
            }

            var ease = Easing.Select(status.Easing);
            // The hit point is shifted by up to RandomHitRange on each axis, so pieces scatter
            // differently on every launch.
            var hit = (Vector2)origin + new Vector2(Random.Range(-status.RandomHitRange, status.RandomHitRange), Random.Range(-status.RandomHitRange, status.RandomHitRange));
            var pieces = new List<Piece>();
            var root = go.transform;
            for (int i = 0; i < root.childCount; ++i)
            {
                var tr = root.GetChild(i);
                tr.SetActive(true);
                var diff = (Vector2)tr.position - hit;
                var angle = Random.Range(-status.DirectionRandomize, status.DirectionRandomize);
                var dir = Quaternion.Euler(0f, 0f, angle) * diff.normalized;
                // Power falls off with distance from the hit point. With CrashPower 10,
                // PowerApplyRadius 2 and a piece 2 units away, power is 10 / (1 + 1) = 5. The Max
                // with 0.01 avoids dividing by zero when the radius is 0.
                var power = (status.CrashPower + Random.Range(-status.PowerRandomize, status.PowerRandomize))
                    / (1f + diff.magnitude / Mathf.Max(status.PowerApplyRadius, 0.01f));
                // The base local transform is saved so it can be restored at the end.
                pieces.Add(new Piece
                {
                    Tr = tr,
                    Velocity = dir * power,
                    RotatoryPower = Random.Range(status.MinRotatoryPower, status.MaxRotatoryPower) * (Random.value < 0.5f ? -1f : 1f),
                    BaseScale = tr.localScale,
                    BasePosition = tr.localPosition,
                    BaseRotation = tr.localRotation,
                    TargetScale = Random.Range(status.MinTargetScale, status.MaxTargetScale),
                    ScalingTime = Random.Range(status.MinScalingTime, status.MaxScalingTime),
                    Life = status.DisappearStart + Random.Range(status.MinLife, status.MaxLife),
                });
            }

            float elapsed = 0f;
            int alive = pieces.Count;
            // If the prefab has no children, alive starts at 0, the loop never runs and the object
            // is despawned at once.
            while (alive > 0)
            {
                yield return WaitFor.Update();
                float dt = Time.deltaTime;
                elapsed += dt;
                alive = 0;
                foreach (var p in pieces)
                {
                    // Life is measured from the start of Play, so DisappearStart delays every
                    // piece's disappearance by the same amount.
                    if (elapsed >= p.Life)
                    {
                        p.Tr.SetActive(false);
                        continue;
                    }
                    ++alive;

                    // Drag lowers speed linearly without letting it go negative. For example,
                    // speed 5 with PowerResist 10 and dt 0.1 gives 4. Gravity is then added along
                    // world down.
                    var speed = Mathf.Max(p.Velocity.magnitude - status.PowerResist * dt, 0f);
                    p.Velocity = p.Velocity.normalized * speed + Vector3.down * status.GravityAcceleration * dt;
                    p.Tr.localPosition += p.Velocity * dt;

                    // RotatoryPower is treated as radians per second and converted to degrees for
                    // Rotate.
                    p.Tr.Rotate(Vector3.forward, p.RotatoryPower * Mathf.Rad2Deg * dt);
                    var reduce = status.RotatoryPowerReduce * dt;
                    // Spin decays toward zero from either sign and stops at zero instead of
                    // reversing.
                    p.RotatoryPower = p.RotatoryPower > 0f ? Mathf.Max(p.RotatoryPower - reduce, 0f) : Mathf.Min(p.RotatoryPower + reduce, 0f);

                    // A ScalingTime of 0 jumps straight to the target scale. LerpUnclamped lets an
                    // overshooting easing curve go past TargetScale.
                    var t = p.ScalingTime > 0f ? Mathf.Clamp01(elapsed / p.ScalingTime) : 1f;
                    p.Tr.localScale = p.BaseScale * Mathf.LerpUnclamped(1f, p.TargetScale, ease(t));
                }
            }

            foreach (var p in pieces)
            {
                p.Tr.localScale = p.BaseScale;
                p.Tr.localPosition = p.BasePosition;
                p.Tr.localRotation = p.BaseRotation;
                p.Tr.SetActive(true);
            }
            PrefabPool.Despawn(go);
        }
    }
}
