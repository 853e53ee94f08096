/*
 * Turns spawn request messages into bombs. Each message type carries a spawner, a cell and its own
 * extra data, and each handler passes them to the matching Bomb<T> or Bomb.Spawn call. The
 * Dispatch helpers fill the fields first and then dispatch, so one message object can be reused
 * across requests. The entity itself has nothing to set up or clean.
 */
using Melvezo;

namespace MT
{
    /// <summary>
    /// 폭탄 전용 스포너 객체<br/>
    /// 스포너: 몬스터 또는 기타 컨텐츠에서 폭탄을 생성하도록 요청시 사용됨
    /// </summary>
    public class BombSpawner : ResettableEntity
    {
        public class SpawnMessageBase : MessageBase
        {
            public IBombSpawnable Spawner;
            public PointI Cell;

            /// <summary>
            /// Sets the common fields and dispatches; the subclass helpers set their own extra
            /// field first and then call this.
            /// </summary>
            public void Dispatch(IBombSpawnable spawner, PointI cell)
            {
                Spawner = spawner;
                Cell = cell;
                Dispatch();
            }
        }

        public class Spawn : SpawnMessageBase
        {
            /// <summary>
            /// Resolved through the BombType switch in Bomb.Spawn, so unsupported types spawn
            /// nothing.
            /// </summary>
            public BombType BombType;

            public void Dispatch(IBombSpawnable spawner, BombType bombType, PointI cell)
            {
                BombType = bombType;
                Dispatch(spawner, cell);
            }
        }

        // 그라데이션 번개
        public class SpawnColorCube : SpawnMessageBase
        {
            public TileColor TileColor;

            public void Dispatch(IBombSpawnable spawner, PointI cell, TileColor tileColor)
            {
                TileColor = tileColor;
                Dispatch(spawner, cell);
            }
        }

        // 나비
        public class SpawnButterfly : SpawnMessageBase
        {
            public BombType BombType;

            public void Dispatch(IBombSpawnable spawner, PointI cell, BombType bombType)
            {
                BombType = bombType;
                Dispatch(spawner, cell);
            }
        }

        public class SpawnAngledButterfly : SpawnMessageBase
        {
            public float Angle;

            public void Dispatch(IBombSpawnable spawner, PointI cell, float angle)
            {
                Angle = angle;
                Dispatch(spawner, cell);
            }
        }

        // 직선형 폭탄
        public class SpawnStraight : SpawnMessageBase
        {
            /// <summary>
            /// Dir and DeployOrder are passed to StraightBomb's setup, in that order, after the
            /// cell.
            /// </summary>
            public PointI Dir;
            public int DeployOrder;

            public void Dispatch(IBombSpawnable spawner, PointI cell, PointI dir, int deployOrder)
            {
                Dir = dir;
                DeployOrder = deployOrder;
                Dispatch(spawner, cell);
            }
        }

        protected override bool OnSetup() => true;

        protected override void OnCleanup()
        {
        }

        [Handler]
        void Handler(Spawn msg) => Bomb.Spawn(msg.Spawner, msg.BombType, msg.Cell);

        [Handler]
        void Handler(SpawnColorCube msg) => Bomb<CubeBomb>.Spawn(msg.Spawner, msg.Cell,
            msg.TileColor);

        [Handler]
        void Handler(SpawnButterfly msg) => Bomb<ButterflyBomb>.Spawn(msg.Spawner, msg.Cell, msg.BombType);

        [Handler]
        void Handler(SpawnAngledButterfly msg) => Bomb<ButterflyBomb>.Spawn(msg.Spawner, msg.Cell, msg.Angle);

        [Handler]
        void Handler(SpawnStraight msg) => Bomb<StraightBomb>.Spawn(msg.Spawner, msg.Cell, msg.Dir, msg.DeployOrder);
    }
}
