/*
 * Lists the objective kinds as integer codes, with None at 0; each later member is one above the
 * one before it, so Color is 1, FlowerPot is 8 and Balloon is 18.
 */
namespace MT
{
	/// <summary>
	/// 목적 종류
	/// </summary>
	public enum ObjectiveType
	{
		/// <summary>
		/// None
		/// </summary>
		None = 0,

		Color					= 1,
		/// <summary>
		/// Each value is derived from the member above, so inserting a member shifts every later
		/// code.
		/// </summary>
		Group					= Color + 1,
		Cherry					= Group + 1,
		Box						= Cherry + 1,
		Dye						= Box + 1,
		Icecream				= Dye + 1,
		Pudding					= Icecream + 1,
		FlowerPot				= Pudding + 1,
		
		Gemstone				= FlowerPot + 1,
		Button					= Gemstone + 1,
		Coffee					= Button + 1,
		BombBalloon				= Coffee + 1, 
		Bulb					= BombBalloon + 1,

		Ice						= Bulb + 1,
		Pin						= Ice + 1,
		Bomb					= Pin + 1,
		Muffler					= Bomb + 1,
		Balloon					= Muffler + 1,
	}
}
