using MT.Common;

namespace MT.Common
{
/// <summary>
/// 판매 아이템
/// </summary>
public class PayItemRow
{
    /// <summary>
    /// 서버 DB 내부용 ID
    /// </summary>
    public string Id;
    /// <summary>
    /// 외부 인앱 결제 상품 ID
    /// </summary>
    public string ProductId;
    /// <summary>
    /// 미국기준 가격(달러)
    /// </summary>
    public float Price;
    /// <summary>
    /// 상점에서 구입한 코인
    /// </summary>
    public int CashCoin;
    /// <summary>
    /// 무료 코인
    /// </summary>
    public int FreeCoin;

    public int RocketAndButterfly;
    public int Bomb;
    public int Cube;
    public int Eraser;
    public int Scissors;
    public int Hammer;

    public int InfiniteHeart;

    /// <summary>
    /// Buying restriction lower bound
    /// </summary>
    public int ArgMin;
    /// <summary>
    /// Buying restriction upper bound
    /// </summary>
    public int ArgMax;
    /// <summary>
    /// 이 상품에서 제공하는 코스튬들의 목록
    /// </summary>
    public string Costumes;
    /// <summary>
    /// 클라이언트단에서 사용되는 추가 인수
    /// </summary>
    public string ArgsForClient;
    /// <summary>
    /// 이 상품이 페이지에 동적으로 표시될지의 여부
    /// </summary>
    public bool Active;

    /// <summary>
    /// Cash + Free 코인
    /// </summary>
    public int TotalCoin { get { return this.CashCoin + this.FreeCoin; } }
}

public class PropChangeData
{
    public TownViewType ViewType;
    public string PropName;
    public bool IsActive;
    public float Delay;

    /// <summary>
    /// Copies every field; PropName is a string, so sharing it between the copies is harmless.
    /// </summary>
    public PropChangeData Clone()
    {
        return new PropChangeData()
        {
            ViewType = this.ViewType,
            PropName = this.PropName,
            IsActive = this.IsActive,
            Delay = this.Delay
        };
    }

    /// <summary>
    /// Compares all four fields, with Delay compared by exact float equality; a null argument gives
    /// false. This overload does not override object.Equals, so collections using default equality
    /// still compare by reference.
    /// </summary>
    public bool Equals(PropChangeData rhs)
    {
        if (rhs == null)
        {
            return false;
        }

        return (this.ViewType == rhs.ViewType &&
                this.PropName == rhs.PropName &&
                this.IsActive == rhs.IsActive &&
                this.Delay == rhs.Delay);
    }
};
}
