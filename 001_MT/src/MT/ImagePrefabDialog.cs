/*
 * Shows any UI prefab by name as a dialog, with an optional auto-close time and a choice of entry
 * animation. Every Show overload ends in the four-parameter version, which stores the settings on
 * a new instance before handing it to DialogModule.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Melvezo;

namespace MT {
    public class ImagePrefabDialog : Dialog 
    {
        [SceneObject("UIRoot/DialogCanvas/Background")]
        private CanvasGroup backgroundCg = null;

        private string prefabName;
        private bool isInAnimation;

        public override string PrefabName {
			get {
                return prefabName;
			}
		}

        /// <summary>
        /// Uses no auto-close time (0) and keeps the zoom entry animation.
        /// </summary>
        public static ImagePrefabDialog Show(string prefabName_, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(prefabName_, 0f, true, options);
        }

        public static ImagePrefabDialog Show(string prefabName_, bool isInAnimation_ = true, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(prefabName_, 0f, isInAnimation_, options);
        }

        public static ImagePrefabDialog Show(string prefabName_, float autoClose, DialogOptions options = DialogOptions.AutoClose)
        {
            return Show(prefabName_, autoClose, true, options);
        }

        public static ImagePrefabDialog Show(string prefabName_, float autoClose, bool isInAnimation_ = true, DialogOptions options = DialogOptions.AutoClose)
        {
            ImagePrefabDialog dialog = new ImagePrefabDialog()
            {
                prefabName = prefabName_,
                isInAnimation = isInAnimation_,
                AutoClose = autoClose,
                Options = options
            };
            DialogModule.Show(dialog);
            return dialog;
        }

        protected override IEnumerator InAnimation()
        {
            Tr.SetActive(true);

            // With the flag set, the dialog zooms in with its background. Otherwise only the
            // shared background animates, and the content appears at once because Tr was activated
            // above.
            if (isInAnimation)
            {
                yield return DialogAnimation.ZoomOut2(Tr, backgroundCg, false);
            }
            else
            {
                yield return DialogAnimation.BackGroundOnly(backgroundCg, true);
            }
        }
    }
}
