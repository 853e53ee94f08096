/*
 * Keeps named debug gizmos in a static dictionary and draws every stored entry whenever Unity runs
 * its gizmo pass. OnRegistered creates a scene object, attaches Hi_galvelinDevComponent,
 * subscribes this module's OnDrawGizmos to it and only then creates the dictionary. Before that,
 * GetGizmo returns null and the static Draw calls do nothing. Callers pass the same name each
 * frame to update one gizmo in place rather than adding a new one. The public entry points carry a
 * Conditional attribute, so calls to them are compiled out unless BUILDHOST_HI_GALVELIN is
 * defined.
 */
using Melvezo;
using UnityEngine;

public class Hi_galvelinDevModule : Module
{
    public abstract class GizmoBase
    {
        public Color Color;

        /// <summary>
        /// Sets the shared Gizmos.color, so subclasses call base.Draw() before issuing their own
        /// draw calls.
        /// </summary>
        public virtual void Draw()
        {
            UnityEngine.Gizmos.color = Color;
        }
    }

    public class GuideLine : GizmoBase
    {
        public bool Horizontal;
        public float Pos;

        public override void Draw()
        {
            base.Draw();
        }
    }

    public class Rect : GizmoBase
    {
        public float Left;
        public float Right;
        public float Top;
        public float Bottom;

        public override void Draw()
        {
            base.Draw();
        }
    }

    public class Sphere : GizmoBase
    {
        public Vector3 Center;
        public float Radius;
        public bool Wire;

        public override void Draw()
        {
            base.Draw();

            // Wire selects an outline sphere, otherwise a solid one, both using the stored center
            // and radius.
            if (Wire)
                UnityEngine.Gizmos.DrawWireSphere(Center, Radius);
            else
                UnityEngine.Gizmos.DrawSphere(Center, Radius);
        }
    }

    /// <summary>
    /// Static and shared by all callers; it stays null until OnRegistered runs.
    /// </summary>
    public static System.Collections.Generic.Dictionary<string, GizmoBase> Gizmos;

    public override void OnRegistered()
    {
        Debug.Log("Hi_galvelinDevModule Registered.");

        var go = TransformEx.Create("Hi_galvelinDev");
        var component = go.GetOrAddComponent<Hi_galvelinDevComponent>();
        // The handler is subscribed before the dictionary exists, but OnDrawGizmos returns early
        // on null, so a gizmo pass in between draws nothing.
        component.OnDrawGizmosAction += OnDrawGizmos;
        Gizmos = new System.Collections.Generic.Dictionary<string, GizmoBase>();
    }

    private void OnDrawGizmos()
    {
        if (Gizmos == null) return;

        foreach (var iter in Gizmos.Values)
            iter.Draw();
    }

    private static T GetGizmo<T>(string name) where T : GizmoBase, new()
    {
        if (Gizmos == null) return null;

        T result = null;
        // An entry stored under the name with a different gizmo type is replaced; for example, a
        // Sphere under "a" is swapped for a new Rect when GetGizmo<Rect>("a") is called.
        if (Gizmos.ContainsKey(name) && Gizmos[name] is T)
        {
            result = (T) Gizmos[name];
        }
        else
        {
            result = new T();
            Gizmos[name] = result;
        }

        return result;
    }

    //----------------------------------------------------------------
    [System.Diagnostics.Conditional("BUILDHOST_HI_GALVELIN")]
    public static void DrawGuideLine(string name, bool horizontal, float pos, Color color)
    {
        // The gizmo is fetched or created by name, then overwritten with the latest values, so
        // repeated calls update a single entry.
        var gizmo = GetGizmo<GuideLine>(name);
        if (gizmo == null) return;
        gizmo.Horizontal = horizontal;
        gizmo.Pos = pos;
        gizmo.Color = color;
    }

    [System.Diagnostics.Conditional("BUILDHOST_HI_GALVELIN")]
    public static void DrawRect(string name, float left, float right, float top, float bottom, Color color)
    {
        var gizmo = GetGizmo<Rect>(name);
        if (gizmo == null) return;
        gizmo.Left = left;
        gizmo.Right = right;
        gizmo.Top = top;
        gizmo.Bottom = bottom;
        gizmo.Color = color;
    }

    [System.Diagnostics.Conditional("BUILDHOST_HI_GALVELIN")]
    public static void DrawRect(string name, Vector2 center, Vector2 size, Color color)
    {
    }

    [System.Diagnostics.Conditional("BUILDHOST_HI_GALVELIN")]
    public static void DrawRect(string name, RectF rect, Color color)
    {
    }

    [System.Diagnostics.Conditional("BUILDHOST_HI_GALVELIN")]
    public static void DrawSphere(string name, Vector2 center, float radius, Color color, bool wire = false)
    {
    }

    [System.Diagnostics.Conditional("BUILDHOST_HI_GALVELIN")]
    public static void RemoveGizmo(string name)
    {
        Gizmos.Remove(name);
    }
}
