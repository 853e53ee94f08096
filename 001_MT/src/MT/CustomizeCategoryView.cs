/*
 * Shows one customize category entry from a prefab. Setup registers it for input messages, parents
 * it under the given transform, loads the icon sprite from Resources and sets localized text, and
 * Cleanup unregisters it. A click on its collider only writes a log line.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MT.Common;
using MT.Model;

namespace MT
{
    public class CustomizeCategoryView : ResettableEntity<RectTransform, string, string>
    {
        [Prefab("UI/CustomizeCategory", null, "CustomizeCategory")]
        private RectTransform tr = null;
        [Prefab("UI/CustomizeCategory", null, null, ChildPath = "Image")]
        private Image image = null;
        [Prefab("UI/CustomizeCategory", null, null, ChildPath = "Text")]
        private Text text = null;

        public object Receiver = null;

        protected override bool OnSetup(RectTransform parent, string iconPath, string categoryText)
        {
            tr.Register(this);
            tr.SetParent(parent, false);
            tr.SetActive(true);

            // Resources.Load returns null for a missing path, which leaves the image without a
            // sprite.
            image.sprite = Resources.Load<Sprite>(iconPath);

            TextExForLocalize.SetText(text, categoryText);

            return true;
        }

        protected override void OnCleanup()
        {
            tr.Unregister(this);
        }

        [Handler("./Collider")]
        private void Handler(InputAssistant.PointerClicked msg)
        {
            Debug.Log("카테고리 선택됨");
        }
    }
}
