/*
 * Shows a screen-space indicator for each town portal, keeps it pinned over its portal object, and
 * turns a click on an indicator into a map change. Messages add, remove or clear portals. Each
 * indicator's RectTransform is kept both in indicatorList and as a key in indicatorInfos, mapped
 * to its portal data. Update repositions every indicator each frame and applies
 * indicatorVisibleStatus, which the world-map open and close handlers toggle around their fades.
 * PortalTo runs the scene load inside a focus transition and brackets it with ChangeMapStarted and
 * ChangeMapEnded.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using System.Collections;
using System.Collections.Generic;

namespace MT
{
    public class TownPortalModule : Module
    {
        public class AddPortalCall : MessageBase
        {
            public PortalData Data;
        }
        public class RemovePortalCall : MessageBase
        {
            public GameObject GameObject;
        }
        public class RemoveAllPortalCall : MessageBase
        {
        }
        public class PortalIndicatorClicked : MessageBase
        {
            public RectTransform Tr;
        }
        public class ChangeMapStarted : MessageBase
        {
        }
        public class ChangeMapEnded : MessageBase
        {
        }
        public enum IndicatorType
        {
            Top,
            Bottom,
            Left,
            Right
        }
        public struct PortalData
        {
            public GameObject GameObject;
            public string ConnectedMap;
            public IndicatorType IndicatorType;
        }

        [Injection] TownModule townModule;

        [SceneObject("2DRoot/Camera")] Camera camera2D;
        [SceneObject("UIRoot/TownCanvas")] Canvas townCanvas;
        [SceneObject("UIRoot/TownCanvas/TownPanel/PortalGroup")] CanvasGroup portalGroupCanvasGroup;

        /// <summary>
        /// Applied to every indicator on each Update, so a flip here takes effect on the next frame
        /// rather than immediately.
        /// </summary>
        bool indicatorVisibleStatus = true;
        /// <summary>
        /// Indicators are later found by GameObject name in this list, so portal objects should
        /// have distinct names.
        /// </summary>
        List<RectTransform> indicatorList = new List<RectTransform>();
        Dictionary<RectTransform, PortalData> indicatorInfos = new Dictionary<RectTransform, PortalData>();

        public override void Update()
        {
            // Positions are recomputed every frame because the camera or portal may move.
            foreach (var indicatorData in indicatorInfos)
            {
                indicatorData.Key.SetActive(indicatorVisibleStatus);
                UpdateIndicatorPosition(indicatorData.Key, indicatorData.Value.GameObject);
            }
        }

        public override void OnUnregistering()
        {
            Smart.Cleanup(ref indicatorList);
        }

        [Handler] void Handler(AddPortalCall call)
        {
            var indicator = AddIndicator(call.Data);
            // Dictionary.Add throws if the same indicator transform is added twice.
            indicatorInfos.Add(indicator, call.Data);
            // Positions the new indicator at once, so it appears in place before the next Update.
            UpdateIndicatorPosition(indicator, call.Data.GameObject);
        }

        [Handler] void Handler(RemovePortalCall call)
        {
            // Matching relies on AddIndicator spawning the indicator under the portal object's
            // name; the dictionary entry goes first, then the list entry and pooled object.
            indicatorInfos.Remove(indicatorList.Find(x => x.gameObject.name == call.GameObject.name));
            RemoveIndicator(call.GameObject.name);
        }

        [Handler] void Handler(RemoveAllPortalCall call)
        {
            // Both collections are emptied together, so the two stay in step.
            indicatorInfos.Clear();
            Smart.Cleanup(ref indicatorList);
        }

        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(WorldMapModule.WorldMapOpened msg)
        {
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.ExpoIn,
                CanvasGroup = portalGroupCanvasGroup,
                AlphaFrom = 1f,
                AlphaTo = 0f,
                Duration = 0.1f
            });
            // Visibility is turned off only after the 0.1 s fade-out finishes, so the fade stays
            // visible.
            indicatorVisibleStatus = false;
        }

        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(WorldMapModule.WorldMapClosed msg)
        {
            // Visibility is restored before the 0.4 s fade-in so the indicators are active while
            // alpha rises from 0 to 1.
            indicatorVisibleStatus = true;
            yield return TweenAnimation.Play(new TweenAnimation.Data
            {
                AnimType = TweenAnimation.AnimationType.Alpha,
                EasingFunc = Easing.QuadOut,
                CanvasGroup = portalGroupCanvasGroup,
                AlphaFrom = 0f,
                AlphaTo = 1f,
                Duration = 0.4f
            });
        }

        [Handler(ChoreScheme.SingleManaged)]
        IEnumerator Handler(PortalIndicatorClicked msg)
        {
            // Clicks on an indicator that is null or no longer registered are ignored.
            if (msg.Tr == null || !indicatorInfos.ContainsKey(msg.Tr))
            {
                yield break;
            }
            // A click always runs the full transition, with silentUpdate and exceptCharacter both
            // false.
            yield return PortalTo(indicatorInfos[msg.Tr].ConnectedMap, false, false);
        }

        public IEnumerator PortalTo(string map, bool silentUpdate, bool exceptCharacter)
        {
            // The scene load runs inside the transition callback, and ChangeMapStarted is
            // dispatched before LoadScene and ChangeMapEnded after it; silentUpdate is passed to
            // LoadScene inverted.
            yield return TransitionManager.PlayTransition(TransitionType.Focus, () => 
            {
                new ChangeMapStarted().Dispatch();
                townModule.LoadScene(townModule.GetCurrentRegionId(), map, false, !silentUpdate, exceptCharacter, true);
                new ChangeMapEnded().Dispatch();
            });
        }

        public List<RectTransform> GetIndicatorList()
        {
            // Returns the live list, not a copy, so changes by callers affect this module.
            return indicatorList;
        }

        RectTransform AddIndicator(PortalData portalData)
        {
            // Starts from the Top prefab, which is kept if the switch matches no case.
            string prefabPath = "UI/IndicatorTop";
            switch(portalData.IndicatorType)
            {
                case IndicatorType.Top:
                    prefabPath = "UI/IndicatorTop";
                    break;
                case IndicatorType.Bottom:
                    prefabPath = "UI/IndicatorBottom";
                    break;
                case IndicatorType.Left:
                    prefabPath = "UI/IndicatorLeft";
                    break;
                case IndicatorType.Right:
                    prefabPath = "UI/IndicatorRight";
                    break;
            }

            // The indicator is named after the portal GameObject, which is what the removal
            // lookups match on.
            var go = PrefabPool.Spawn(prefabPath, "UIRoot/TownCanvas/PortalGroup", portalData.GameObject.name);
            go.SetActive(true);

            var tr = go.GetComponent<RectTransform>();
            indicatorList.Add(tr);
            return tr;
        }

        void RemoveIndicator(string name)
        {
            // Removing inside the foreach is fine only because the method returns right after the
            // first match.
            foreach (var indi in indicatorList)
            {
                if (indi.name == name)
                {
                    var indicator = indi;
                    indicatorList.Remove(indicator);
                    PrefabPool.Despawn(indicator);
                    return;
                }
            }
        }

        void UpdateIndicatorPosition(RectTransform indicator, GameObject prop)
        {
            var pos = camera2D.WorldToScreenPoint(prop.transform.position);
            // Dividing by the canvas scale factor turns pixels into canvas units, e.g. a screen x
            // of 1280 with scaleFactor 2 becomes 640.
            indicator.anchoredPosition = pos / townCanvas.scaleFactor;
        }
    }
}
