namespace MT
{
    /// <summary>
    /// 폭탄을 생성시킬 수 있는 객체 (<see cref="Bomb.Spawner"/>)
    /// </summary>
    public interface IBombSpawnable
    {
    }
}
