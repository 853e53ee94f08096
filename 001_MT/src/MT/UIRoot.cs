/*
 * Compares the screen size with the last size seen on every frame and dispatches Changed when the
 * width or the height differs. Start records the first size, so nothing is sent for the opening
 * frame.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// UI 루트(UIRoot 오브젝트)에 붙는다. 화면 크기가 바뀌면 Changed를 알린다.
    /// </summary>
    public class UIRoot : MonoBehaviour
    {
        public class Changed : MessageBase { }

        /// <summary>
        /// One instance is reused for every dispatch.
        /// </summary>
        private Changed changedMsg = new Changed();
        private int screenWidth;
        private int screenHeight;

        private void Start()
        {
            screenWidth = Screen.width;
            screenHeight = Screen.height;
        }

        private void Update()
        {
            if (Screen.width == screenWidth && Screen.height == screenHeight)
                return;

            screenWidth = Screen.width;
            screenHeight = Screen.height;
            changedMsg.Dispatch();
        }
    }
}
