using Melvezo;

namespace MT
{
    /// <summary>
    /// 스테이지 동안 등록되는 소환 모듈. 소환은 <see cref="SummonGroup"/>을 쓰는 쪽(<see cref="GiftBox"/>)이 직접 하므로 여기서 하는 일은 없다.
    /// </summary>
    public class SummonModule : Module
    {
    }
}
