/// <summary>
/// Transition directions In, Out and OutIn, valued 0, 1, 2.
/// </summary>
public enum TransitionDirection
{
    In,
    Out,
    OutIn,
}
