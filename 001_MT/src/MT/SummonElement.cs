namespace MT
{
    /// <summary>
    /// 소환할 타일 종류 하나 (<see cref="SummonGroup"/>)
    /// </summary>
    public class SummonElement
    {
        public SummonType Type;
    }
}
