/*
 * A color swatch button that shows up to two colors and a selection mark. A click sends a Selected
 * message carrying this view to Receiver. The controller's ColorSelected message then turns the
 * mark on only for the swatch of the same item type whose preset name matches, or, for a swatch
 * with no preset, when the name is null or empty. SetColor repaints the swatch without touching
 * its preset.
 */
using Melvezo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using MT.Common;
using MT.Model;

namespace MT
{
    public class CustomizeColorItemView : ResettableEntity<RectTransform, CostumeItemType, ColorPresetItem>
    {
        [Prefab("UI/CustomizeColorItem", null, "CustomizeColorItem")]
        private RectTransform tr = null;
        [Prefab("UI/CustomizeColorItem", null, null, ChildPath = "Select")]
        private RectTransform selectTr = null;
        [Prefab("UI/CustomizeColorItem", null, null, ChildPath = "Color1")]
        private Image color1Image = null;
        [Prefab("UI/CustomizeColorItem", null, null, ChildPath = "Color2")]
        private Image color2Image = null;

        /// <summary>
        /// Destination of the Selected message dispatched on click.
        /// </summary>
        public object Receiver = null;

        public CostumeItemType ItemType { get; private set; } = CostumeItemType.Unknown;
        public ColorPresetItem PresetItem { get; private set; } = null;

        /// <summary>
        /// A single message instance is reused for every click; only its View field is rewritten
        /// before dispatch.
        /// </summary>
        private Selected selectedMsg = new Selected();

        protected override bool OnSetup(RectTransform parent, CostumeItemType itemType, ColorPresetItem presetItem)
        {
            tr.Register(this);
            tr.SetParent(parent, false);
            tr.SetActive(true);

            ItemType = itemType;
            PresetItem = presetItem;

            // Color1 shows the preset's first color and Color2 its second; with a null preset or
            // too few colors the matching image is hidden, so a one-color preset shows only
            // Color1.
            if (presetItem != null && presetItem.Length > 0)
            {
                color1Image.color = presetItem.Get(0);
                color1Image.SetActive(true);
            }
            else
            {
                color1Image.SetActive(false);
            }

            if (presetItem != null && presetItem.Length > 1)
            {
                color2Image.color = presetItem.Get(1);
                color2Image.SetActive(true);
            }
            else
            {
                color2Image.SetActive(false);
            }

            // Each swatch starts unselected until a ColorSelected message arrives.
            selectTr.SetActive(false);

            return true;
        }

        protected override void OnCleanup()
        {
            tr.Unregister(this);
        }

        [Handler("./Collider")]
        private void Handler(InputAssistant.PointerClicked msg)
        {
            HapticModule.TriggerHaptic(HapticType.UI);

            selectedMsg.View = this;
            selectedMsg.DispatchTo(Receiver);
        }

        [Handler]
        private void Handler(WardrobeCanvasController.ColorSelected msg)
        {
            // Messages for other item types leave this swatch's mark unchanged.
            if (msg.ItemType == ItemType)
            {
                if (PresetItem == null)
                {
                    // Without a preset, the mark shows only when the message carries no preset
                    // name.
                    selectTr.SetActive(msg.PresetName.IsNullOrEmpty());
                }
                else
                {
                    selectTr.SetActive(PresetItem.Name == msg.PresetName);
                }
            }
        }

        /// <summary>
        /// Same two-slot rule as Setup but from a raw array; ItemType and PresetItem keep their
        /// values.
        /// </summary>
        public void SetColor(Color[] colors)
        {
            if (colors != null && colors.Length > 0)
            {
                color1Image.color = colors[0];
                color1Image.SetActive(true);
            }
            else
            {
                color1Image.SetActive(false);
            }

            if (colors != null && colors.Length > 1)
            {
                color2Image.color = colors[1];
                color2Image.SetActive(true);
            }
            else
            {
                color2Image.SetActive(false);
            }
        }

        public class Selected : MessageBase
        {
            public CustomizeColorItemView View;
        }
    }
}
