// Stand-in for the UnityEngine physics types: colliders exist as components; no physics runs, so nothing collides and raycasts hit nothing.
namespace UnityEngine
{
    public class Collider : Component { }

    public class Collider2D : Behaviour { }

    public sealed class PolygonCollider2D : Collider2D { }

    public class Collision { }

    public class Collision2D { }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
    }

    public static class Physics2D
    {
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return new RaycastHit2D[0]; }
    }
}
