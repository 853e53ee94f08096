using System.Threading;

namespace Melvezo
{
    /// <summary>
    /// runtime baseline library에 ExecutationContext.RestoreFlow()도 있음.
    /// 이건 asynclocal 용도만
    /// </summary>
    public class ExecutionContextEx
    {
        public ExecutionContextEx()
        {
        }
        
        /// <summary>
        /// ExecutionContext.SuppressFlow throws if flow is already suppressed, hence the check.
        /// </summary>
        public static void SuppressFlow()
        {
            if (ExecutionContext.IsFlowSuppressed()) 
                return;
            
            // 해주지 않으면 new Thread().Start()에서 현재 execution context를 물고
            // os가 해당 스레드에게 스케줄링을 한다.
            // 원하는건 Thread().Start()를 한 쪽에서 다 끝날때까지 계속 코드를 실행시키길 원하는건데
            // 이거를 하지 않으면 os 스케줄러에 의해 runslice가 끝나면 s.AwaitAll() 호출부터 실행 순서를 다시 진행해 버리는 버그식 결과가
            // 발생한다.
            // ref: http://stackoverflow.com/questions/22579397/awaitable-task-does-not-wait
			// async_readwrite_deadlock 테스트케이스 3 (IOThread 묶기 됨) 에서 테스트
            ExecutionContext.SuppressFlow();
        }
    }
}
