/*
 * Draws an IMGUI window showing log lines from a StorageLogOutput found on GameSystem.Logger.
 * Update toggles DisplayWindow when DisplayKey is pressed. OnGUI opens the window only when both
 * its width and height are positive. LogWindow_Function then lays out as many lines as fit inside
 * the margins.
 */
using UnityEngine;


namespace Melvezo
{
    [AddComponentMenu("SUF/UI/OnGUILogView")]
    public class OnGUILogView : MonoBehaviour
    {
        // LogViewer
        public int LogWindowWidth = 200;
        public int LogWindowHeight = 100;
        public int LogWindowPosX;
        public int LogWindowPosY;

        public int TextHeight = 20;
        public int WindowMargin = 6;
        public bool DisplayWindow = true;
        public KeyCode DisplayKey = KeyCode.Slash;

        const int LOG_WINDOW_ID = 1;

        //////////////////////////////////////////////////////////////////////////
        //

        void Awake()
        {
        }

        void Start()
        {
        }

        void Update()
        {
            if (Input.GetKeyDown(DisplayKey))
                DisplayWindow = !DisplayWindow;
        }

        void LateUpdate()
        {
        }

        void FixedUpdate()
        {
        }

        void OnGUI()
        {
            if (!DisplayWindow)
                return;

            if(LogWindowWidth > 0 && LogWindowHeight > 0){
                // Calculate the size of the window
                var window = new Rect(LogWindowPosX, LogWindowPosY, LogWindowWidth, LogWindowHeight);
                GUI.Window(LOG_WINDOW_ID, window, LogWindow_Function, string.Empty);
            }
        }

        void OnDestroy()
        {
        }

        void LogWindow_Function(int id)
        {
            // Kept after the first successful lookup; until then, each draw searches again and
            // draws nothing.
            if (storage == null){
                storage = GameSystem.Logger.FindOutput<StorageLogOutput>();
                if (storage == null)
                    return;
            }

            int allocedHeight = LogWindowHeight - WindowMargin * 2;
            // Number of lines that fit. With the defaults (height 100, margin 6, text 20), this is
            // (100-12)/20 = 4 lines.
            int count = allocedHeight / TextHeight;

            if (count <= 0)
                return;

            for(int ii=0, ie=count; ii < ie && ii < storage.Entries.Count; ++ii){
                var entry = storage.Entries.GetLatestLine(ii);

                // Lines stack upward from the bottom. With the defaults, index 0 sits at y=74 and
                // index 1 at y=54, so the entry from GetLatestLine(0) is drawn lowest.
                int height = LogWindowHeight - WindowMargin - TextHeight * (ii+1);
                var rect = new Rect(WindowMargin, height, LogWindowWidth - WindowMargin*2, TextHeight);
                GUI.Label(rect, entry.Message);
            }
        }

        // private members
        StorageLogOutput storage;
    }
}
