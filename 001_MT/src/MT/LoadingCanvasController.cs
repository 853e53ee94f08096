/*
 * Module that keeps the loading canvas active while registered and hides it when unregistering. It
 * turns LoadingController's DLCReady into ProgressCompleted, whether or not the preparation
 * reported success.
 */
using Melvezo;
using UnityEngine;

namespace MT
{
    /// <summary>
    /// 로딩 화면. LoadingController 의 DLC 준비가 끝나면 ProgressCompleted 를 알린다.
    /// </summary>
    public class LoadingCanvasController : Module
    {
        public class ProgressCompleted : MessageBase { }

        [SceneObject("UIRoot/LoadingCanvas")]
        RectTransform canvasTr;

        public override void OnRegistered()
        {
            canvasTr.SetActive(true);
        }

        public override void OnUnregistering()
        {
            canvasTr.SetActive(false);
        }

        [Handler]
        void Handler(LoadingController.DLCReady msg)
        {
            new ProgressCompleted().Dispatch();
        }
    }
}
