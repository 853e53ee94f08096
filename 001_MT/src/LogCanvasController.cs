/*
 * Shows logger output in an on-screen scrolling panel that reuses a fixed pool of Text objects.
 * Log only queues entries under a lock, and Update drains that queue while the canvas is active.
 * AddLog measures each line, appends a LogItem and grows the content height. UpdateText maps the
 * current scroll offset to the items near the viewport and loads them into the pooled Texts.
 * Auto-scroll keeps the scrollbar pinned at value 0 until a drag starts, and the AutoScrollButton
 * turns it back on.
 */
using System.Collections.Generic;
using Melvezo;
using UnityEngine;
using UnityEngine.UI;

public class LogCanvasController : Melvezo.Module, Melvezo.Logger.IOutput
{
    [Melvezo.SceneObject("UIRoot/LogCanvas")]
    RectTransform canvasTr;
    [Melvezo.SceneObject("UIRoot/LogCanvas/Viewport")]
    RectTransform viewportTr;
    [Melvezo.SceneObject("UIRoot/LogCanvas/Content")]
    RectTransform contentTr;
    [Melvezo.SceneObject("UIRoot/LogCanvas/ScrollbarVertical")]
    Scrollbar scrollbar;
    [Melvezo.SceneObject("UIRoot/LogCanvas/AutoScrollButton")]
    Button autoScrollButton;

    bool autoScroll;
    /// <summary>
    /// Measures line heights with the first pooled Text's settings at the viewport width, which
    /// OnRegistered sets up.
    /// </summary>
    TextGenerator textGenerator;
    TextGenerationSettings textGenerationSettings;
    /// <summary>
    /// Running total of measured heights; it equals both the content height and the Position of the
    /// newest item.
    /// </summary>
    float lastPosition;
    int testLogCount;
    
    public struct LogData
    {
        public string Text;
        public LogLevel Level;
    }

    readonly object lockObj = new object();
    /// <summary>
    /// Log fills this list and Update drains it, and both touch it only while holding lockObj.
    /// </summary>
    readonly List<LogData> logs = new List<LogData>();
    
    readonly List<Text> texts = new List<Text>();
    readonly List<LogItem> logItems = new List<LogItem>();


    public override void OnRegistered()
    {
        canvasTr.SetActive(GameSystem.IsConfigOn("ShowLogPanel"));
        // Every child of Content must carry a Text, and at least one child is needed because
        // texts[0] supplies the measuring settings.
        for (var i = 0; i < contentTr.childCount; ++i)
        {
            var child = contentTr.GetChild(i);
            child.SetActive(false);

            var text = child.GetComponent<Text>();
            texts.Add(text);
        }

        autoScroll = true;
        autoScrollButton.SetActive(false);
        textGenerator = new TextGenerator();
        textGenerationSettings = texts[0].GetGenerationSettings(new Vector2(viewportTr.rect.width, 0f));
        lastPosition = 0f;

        // Replays the entries kept by StorageLogOutput before subscribing, so lines logged earlier
        // also appear.
        CollectPassedByLog();
        GameSystem.Logger.AddOutput(this);
    }
    
    public override void Update()
    {
        // While the canvas is hidden, entries stay queued in logs and are added once it is shown
        // again.
        if (!canvasTr.GetActiveSelf())
            return;

        lock (lockObj)
        {
            foreach (var p in logs)
            {
                AddLog(p.Text, p.Level);
            }

            logs.Clear();
        }
    }

    public override void OnUnregistering()
    {
        GameSystem.Logger.RemoveOutput(this);
        texts.Clear();
        logItems.Clear();
    }

    public LogLevel OutputLevel { get; set; }
    public ILogFormatter Formatter { get; set; }
    
    public void Log(LogEntry entry)
    {
        lock (lockObj)
        {
            logs.Add(new LogData()
            {
                Text = entry.Message,
                Level = entry.Level,
            });

            // An exception produces two items: the message, then the stack trace at the same
            // level.
            if (entry.Kind == LogKind.Exception)
            {
                logs.Add(new LogData()
                {
                    Text = entry.Stacktrace,
                    Level = entry.Level,
                });
            }
        }
    }

    public void Cleanup()
    {
    }

    [Melvezo.DevCommand("MT", "Log 보기")]
    void ToggleLog()
    {
        canvasTr.ToggleActive();
        // This only has an effect when the toggle turned the canvas on, because UpdateText returns
        // early for an inactive canvas.
        UpdateText();
    }

    [Melvezo.DevCommand("MT", "테스트 로그")]
    void TestLog()
    {
        Debug.Log($"TEST LOG~!! {testLogCount}");
        testLogCount++;
    }

    [Melvezo.Handler("LogCanvas/ScrollbarVertical")]
    void Handler(InputAssistant.FloatValueChanged msg)
    {
        if (autoScroll)
        {
            // With auto-scroll on, any scrollbar move away from 0 is snapped back; the text window
            // is refreshed either way.
            if (!Mathf.Approximately(msg.Value, 0))
                scrollbar.value = 0;
        }
        
        UpdateText();
    }

    [Melvezo.Handler("LogCanvas/ScrollbarVertical")]
    void Handler(DragAssistant.BeginDragged msg)
    {
        autoScrollButton.SetActive(true);
        autoScroll = false;
    }

    [Melvezo.Handler("LogCanvas/AutoScrollButton")]
    void Handler(InputAssistant.Clicked msg)
    {
        autoScrollButton.SetActive(false);
        scrollbar.value = 0;
        autoScroll = true;
    }

    public struct LogItem
    {
        public float Position;
        public float Size;
        public string Text;
        public LogLevel Level;
    }
        
    void CollectPassedByLog()
    {
        var storage = GameSystem.Logger.FindOutput<StorageLogOutput>();
        if (storage == null)
            return;
            
        for (var i = 0; i < storage.Entries.Count; ++i)
        {
            var log = storage.Entries.GetLine(i);
            AddLog(log.Message, log.Level);
        }
    }

    void AddLog(string log, LogLevel logLevel)
    {
        // Auto-scroll is re-derived from the scrollbar here, so adding a line while the scrollbar
        // sits at 0 turns it back on, even after a drag.
        autoScroll = Mathf.Approximately(scrollbar.value, 0);
        var preferredHeight = textGenerator.GetPreferredHeight(log, textGenerationSettings);
        // Each item's Position is the sum of all heights up to and including it. For example,
        // heights 20 and 30 give Positions 20 and 50 and a content height of 50.
        lastPosition += preferredHeight;

        var item = new LogItem()
        {
            Position = lastPosition,
            Size = preferredHeight,
            Text = log,
            Level = logLevel,
        };

        contentTr.sizeDelta = contentTr.sizeDelta.OverrideY(lastPosition);
        logItems.Add(item);

        if (autoScroll)
        {
            scrollbar.value = 0;
            UpdateText();
        }
    }

    void UpdateText()
    {
        if (!canvasTr.GetActiveSelf())
            return;

        if (logItems.Count == 0)
            return;

        // top adds the content's scroll offset to the viewport height and is compared with item
        // Positions, which are measured from the content top.
        var top = viewportTr.rect.height + contentTr.anchoredPosition.y;
        var itemIndex = 0;
        // Finds the last item whose Position is below top and takes the one after it. Example:
        // Positions 20, 50, 80, 110 with top 60 stop at index 1 and give itemIndex 2; if no item
        // qualifies, itemIndex stays 0.
        for (var i = logItems.Count - 1; i >= 0; --i)
        {
            if (logItems[i].Position < top)
            {
                itemIndex = Mathf.Clamp(i + 1, 0, logItems.Count - 1);
                break;
            }
        }

        for (var i = 0; i < texts.Count; ++i)
        {
            var text = texts[i];
            // Pool slot i shows item itemIndex - i, so the slots fill upward from the lowest
            // visible item, and slots that would go past item 0 are hidden.
            if (itemIndex - i < 0)
            {
                text.SetActive(false);
                continue;
            }

            var item = logItems[itemIndex - i];
            text.SetText(item.Text);
            // Content height minus Position gives the item's distance from the content bottom,
            // e.g. 110 - 80 = 30.
            text.rectTransform.anchoredPosition = new Vector2(0, contentTr.rect.height - item.Position);
            text.rectTransform.sizeDelta = text.rectTransform.sizeDelta.OverrideY(item.Size);
            switch (item.Level)
            {
                case LogLevel.Info:
                    text.color = Color.white;
                    break;
                case LogLevel.Warning:
                    text.color = Color.yellow;
                    break;
                case LogLevel.Error:
                // Error and any level not listed above are shown in red.
                default:
                    text.color = Color.red;
                    break;
            }
            
            text.SetActive(true);
        }
    }
}
