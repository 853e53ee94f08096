using MT.Common;

namespace MT
{
	/// <summary>코인 상점의 상품 한 칸</summary>
	public class ShopItemSlot
	{
		/// <summary>
		/// Plain public fields; nothing here checks them, so the code that builds the slot must
		/// fill them.
		/// </summary>
		public PayItemRow Row;
		public BillingModule.PayItemArgs PayItemArgs;
		public ToyProductInfo Product;
		public ShopItemType ShopItemType;
		public bool SpecialBg;
	}
}
