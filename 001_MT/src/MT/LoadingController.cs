using System.Collections;
using Melvezo;

namespace MT
{
    /// <summary>
    /// 로딩 상태의 작업: 서버 연결을 시작하고, DLC 다운로드가 켜져 있으면 에셋 번들을 준비한 뒤 DLCReady 를 알린다.
    /// </summary>
    public class LoadingController : Module
    {
        public class DLCReady : MessageBase
        {
            public bool Success;
        }

        [Injection]
        ConnectionModule connectionModule = null;

        public override void OnRegistered()
        {
            connectionModule.Open();
            Chore.Execute(PrepareDLCChore);
        }

        IEnumerator PrepareDLCChore()
        {
            // LoadingCanvasController and AppStateModule's Loading chore wait for what comes next: start a frame later.
            yield return WaitFor.Update();
            bool success = true;

            if (GameSystem.IsConfigOn("DLCDownload"))
            {
                BundleModule bundleModule = GameSystem.FindModule<BundleModule>();
                if (bundleModule != null && !bundleModule.IsEmulMode && !bundleModule.IsInitialized)
                {
                    var wait = WaitFor.Message<BundleModule.Initialized>();
                    bundleModule.Initialize();
                    yield return wait;
                    success = wait.Message.Success;
                }
            }

            new DLCReady { Success = success }.Dispatch();
        }
    }
}
