public enum TransitionState
{
    In,  // 화면이 보이는 상태
    On,  // 전환 중
    Out, // 화면이 가려진 상태
}
