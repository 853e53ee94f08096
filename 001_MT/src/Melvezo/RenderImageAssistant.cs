/*
 * Hands each rendered camera image to a receiver. Enable gets or adds the component on an object,
 * sets its receiver and turns it on. Disable clears the receiver and then either disables or
 * destroys the component, returning false when none exists. While the component is enabled, Unity
 * calls OnRenderImage after the camera renders. The Rendered message carries the camera cached in
 * Awake plus the source and destination textures, and the textures are cleared after Deliver.
 */
namespace Melvezo
{
    using System;
    using UnityEngine;

    [AddComponentMenu("SUF/Assistant/RenderImageAssistant")]
    public class RenderImageAssistant : UnityAssistantBase
    {
        /// <summary>
        /// Unlike the other assistants' static messages, this is an instance field, because each
        /// message holds its own Camera.
        /// </summary>
        private Rendered renderedMsg = new Rendered();

        public static RenderImageAssistant Enable(GameObject gameObj, object receiver = null)
        {
            return Enable(gameObj.transform, receiver);
        }

        public static RenderImageAssistant Enable(Component compo, object receiver = null)
        {
            RenderImageAssistant componentFromPool = compo.GetOrAddComponent<RenderImageAssistant>();
            componentFromPool.MessageReceiver = receiver;
            componentFromPool.enabled = true;
            return componentFromPool;
        }

        public static bool Disable(GameObject gameObj, bool destroyComponent = false)
        {
            return Disable(gameObj.transform, destroyComponent);
        }

        public static bool Disable(Component compo, bool destroyComponent = false)
        {
            RenderImageAssistant component = compo.GetComponent<RenderImageAssistant>();
            if (component == null)
            {
                return false;
            }
            component.MessageReceiver = null;
            if (destroyComponent)
            {
                // Destroy with delay 0 removes the component at the end of the current frame, not
                // immediately.
                UnityEngine.Object.Destroy(component, 0f);
            }
            else
            {
                component.enabled = false;
            }
            return true;
        }

        protected override void Awake()
        {
            base.Awake();
            // Resolved once here; it stays null if the object has no Camera component.
            this.renderedMsg.Camera = base.GetComponent<Camera>();
        }

        private void OnRenderImage(RenderTexture source, RenderTexture dest)
        {
            this.renderedMsg.Source = source;
            this.renderedMsg.Dest = dest;
            this.Deliver(this.renderedMsg);
            this.renderedMsg.Source = null;
            this.renderedMsg.Dest = null;
        }

        public class Rendered : MessageBase
        {
            public Camera Camera;
            public RenderTexture Source;
            public RenderTexture Dest;
        }
    }
}
