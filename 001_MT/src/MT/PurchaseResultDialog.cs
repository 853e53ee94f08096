/*
 * Builds a reward result popup from one of three sources: a pay table row, a list of server reward
 * items, or explicit counts. Each static Show fills the count properties through protected setters
 * inside an object initializer, then passes the dialog to DialogModule.Show. OnSetup later reads
 * those counts to toggle and label each reward slot, pick one of three layouts, and choose the
 * title. Every count must therefore be assigned before setup runs; a count left at its default of
 * zero hides its slot.
 */
using UnityEngine;
using System;
using Melvezo;
using UnityEngine.UI;
using DG.Tweening;
using MT.Model;
using MT.Common;

#pragma warning disable 0168

namespace MT
{
	/// <summary>
	/// 구매에 성공하여 보상을 지급받을 때 노출되는 팝업.
	/// 주의: 보상을 출력하기만 하고 실제로 정보를 조작하지는 않는다.
	/// </summary>
	public class PurchaseResultDialog : Dialog
	{
		public override string PrefabName { get { return "UI/PurchaseResultDialog"; } }
		
		/// <summary>
		/// Backing field that OnSetup tests against null to choose the title, so it stays null for
		/// the count-based and reward-item Show overloads.
		/// </summary>
		MT.Common.PayItemRow payItemRow = null;
		public MT.Common.PayItemRow PayItemRow
		{
			get => payItemRow;
			// Copies the row's item counts into the count properties. Coin and EventTicket are not
			// read from the row, which is why the row-based Show overloads assign Coin themselves.
			// A null row throws NullReferenceException on the first read.
			protected set
			{
				payItemRow = value;
				this.InfinityHeart = value.InfiniteHeart;
				this.RocketAndButterfly = value.RocketAndButterfly;
				this.Bomb = value.Bomb;
				this.Cube = value.Cube;
				this.Eraser = value.Eraser;
				this.Scissors = value.Scissors;
				this.Hammer = value.Hammer;
			}
		}
		
		EventRewardDB.Item rewardItem = null;
		public EventRewardDB.Item RewardItem
		{
			get => rewardItem;
			// Maps each server item to its count property by type. A repeated type overwrites the
			// earlier count instead of adding to it, and types without a case leave their counts
			// at zero.
			protected set
			{
				rewardItem = value;
				// item count
				foreach( var item in value.ServerItems )
				{
					switch( item.Type )
					{
						case ServerItemType.Coin:
							this.Coin = item.Count;
							break;
						case ServerItemType.InfiniteHeart:
							this.InfinityHeart = item.Count;
							break;
						case ServerItemType.EventTicket:
							this.EventTicket = item.Count;
							break;
						case ServerItemType.BoosterRocketAndButterfly:
							this.RocketAndButterfly = item.Count;
							break;
						case ServerItemType.BoosterBomb:
							this.Bomb = item.Count;
							break;
						case ServerItemType.BoosterCube:
							this.Cube = item.Count;
							break;
						case ServerItemType.Eraser:
							this.Eraser = item.Count;
							break;
						case ServerItemType.Scissors:
							this.Scissors = item.Count;
							break;
						case ServerItemType.Hammer:
							this.Hammer = item.Count;
							break;
					}
				}
			}
		}
		
		/// <summary>
		/// Counts read by OnSetup, where zero hides the matching slot; the protected setters keep
		/// outside code from changing them after Show.
		/// </summary>
		public int Coin { get; protected set; }
		public int InfinityHeart { get; protected set; }
		public int EventTicket { get; protected set; }
		public int RocketAndButterfly { get; protected set; }
		public int Bomb { get; protected set; }
		public int Cube { get; protected set; }
		public int Eraser { get; protected set; }
		public int Scissors { get; protected set; }
		public int Hammer { get; protected set; }
		
		Text titleText;
		Transform rewardIcon1;
		Transform rewardIcon2;
		Transform rewardIcon3;
		Transform rewardCoin;
		Transform infinityHeart;
		Transform eventTicket;
		Transform rocketAndButterfly;
		Transform bomb;
		Transform cube;
		Transform eraser;
		Transform scissors;
		Transform hammer;
		Text rewardCoinCount;
		Text infinityHeartTime;
		Text eventTicketCount;
		Text rocketAndButterflyCount;
		Text bombCount;
		Text cubeCount;
		Text eraserCount;
		Text scissorsCount;
		Text hammerCount;
		
		protected override bool OnSetup( RectTransform parentTr)
		{
			base.OnSetup( parentTr );
			// get components
			this.titleText = Tr.FindChildByPath<Text>( "TitleText" );
			this.rewardIcon1 = Tr.FindChildByPath<Transform>( "Reward1" );
			this.rewardIcon2 = Tr.FindChildByPath<Transform>( "Reward2" );
			this.rewardIcon3 = Tr.FindChildByPath<Transform>( "Reward3" );
			this.rewardCoin = Tr.FindChildByPath<Transform>( "RewardCoin" );
			this.infinityHeart = Tr.FindChildByPath<Transform>( "InfinityHeart" );
			this.eventTicket = Tr.FindChildByPath<Transform>( "EventTicket" );
			this.rocketAndButterfly = Tr.FindChildByPath<Transform>( "RocketAndButterfly" );
			this.bomb = Tr.FindChildByPath<Transform>( "Bomb" );
			this.cube = Tr.FindChildByPath<Transform>( "Cube" );
			this.eraser = Tr.FindChildByPath<Transform>( "Eraser" );
			this.scissors = Tr.FindChildByPath<Transform>( "Scissors" );
			this.hammer = Tr.FindChildByPath<Transform>( "Hammer" );
			this.rewardCoinCount = Tr.FindChildByPath<Text>( "RewardCoin/CoinNum/Text" );
			this.infinityHeartTime = Tr.FindChildByPath<Text>( "InfinityHeart/Num/Text" );
			this.eventTicketCount = Tr.FindChildByPath<Text>( "EventTicket/Num/Text" );
			this.rocketAndButterflyCount = Tr.FindChildByPath<Text>( "RocketAndButterfly/Num/Text" );
			this.bombCount = Tr.FindChildByPath<Text>( "Bomb/Num/Text" );
			this.cubeCount = Tr.FindChildByPath<Text>( "Cube/Num/Text" );
			this.eraserCount = Tr.FindChildByPath<Text>( "Eraser/Num/Text" );
			this.scissorsCount = Tr.FindChildByPath<Text>( "Scissors/Num/Text" );
			this.hammerCount = Tr.FindChildByPath<Text>( "Hammer/Num/Text" );
			
			rewardCoin.SetActive( this.Coin != 0 );
			infinityHeart.SetActive( this.InfinityHeart != 0 );
			eventTicket.SetActive( this.EventTicket != 0 );
			rocketAndButterfly.SetActive( this.RocketAndButterfly != 0 );
			this.bomb.SetActive( this.Bomb != 0 );
			cube.SetActive( this.Cube != 0 );
			eraser.SetActive( this.Eraser != 0 );
			scissors.SetActive( this.Scissors != 0 );
			hammer.SetActive( this.Hammer != 0 );
			
			// Coin uses the currency format with no decimals in the current culture, so 1500 reads
			// "$1,500" under en-US. InfinityHeart is shown as minutes with an "m" suffix, so 30
			// becomes "30m". The remaining items show as "x" plus the count.
			this.rewardCoinCount.SetText( this.Coin.ToString("C0") );
			this.infinityHeartTime.SetText( $"{this.InfinityHeart}m" );
			this.eventTicketCount.SetText( $"x{this.EventTicket}" );
			this.rocketAndButterflyCount.SetText( $"x{this.RocketAndButterfly}" );
			this.bombCount.SetText( $"x{this.Bomb}" );
			this.cubeCount.SetText( $"x{this.Cube}" );
			this.eraserCount.SetText( $"x{this.Eraser}" );
			this.scissorsCount.SetText( $"x{this.Scissors}" );
			this.hammerCount.SetText( $"x{this.Hammer}" );
			
			
			// Counts how many of Coin, InfinityHeart, EventTicket, RocketAndButterfly, Bomb, Cube
			// and Eraser are nonzero; Scissors and Hammer do not add to this total.
			int coinCount = ( this.Coin == 0 ? 0 : 1 ) + 
							( this.InfinityHeart == 0 ? 0 : 1 ) + 
							( this.EventTicket == 0 ? 0 : 1 ) + 
							( this.RocketAndButterfly == 0 ? 0 : 1 ) + 
							( this.Bomb == 0 ? 0 : 1 ) + 
							( this.Cube == 0 ? 0 : 1 ) + 
							( this.Eraser == 0 ? 0 : 1 );
			// Exactly one layout root ends up active: 0 or 1 kinds picks Reward1, 2 to 4 picks
			// Reward2, and 5 or more picks Reward3. For example, Coin 100, Bomb 2 and Cube 1 give
			// 3, so Reward2 shows.
			this.rewardIcon1.SetActive( coinCount <= 1 );
			this.rewardIcon2.SetActive( 1 < coinCount && coinCount < 5 );
			this.rewardIcon3.SetActive( 5 <= coinCount );
			
			// A pay row gives the purchase title; every other source, explicit counts included,
			// gets the event reward title.
			this.titleText.SetText( payItemRow != null ? I18N.GetText( "dialog_buySuccess" ) : I18N.GetText( "dialog_eventReward" ) );
			
			return true;
		}
		
		/// <summary>
		/// Plays the click sound and then confirms with Ok; what happens afterward depends on the
		/// Options given to Show, which default to AutoClose.
		/// </summary>
		[Handler( "./OkButton" )]
		void Handler_OkButton( InputAssistant.Clicked msg )
		{
			SoundModule.PlaySound( "ButtonClick", 1f, 0f );
			
			Confirm( DialogConfirmType.Ok );
		}
		/// <param name="payItemRow">페이 테이블</param>
		/// <param name="options">다이얼로그 옵션</param>
		public static PurchaseResultDialog Show( PayItemRow payItemRow, int coin, DialogOptions options = DialogOptions.AutoClose )
		{
			// Initializer order matters here: the PayItemRow setter runs first and fills the item
			// counts, and then Coin is set from the caller's argument.
			var dialog = new PurchaseResultDialog()
							{
								PayItemRow = payItemRow,
								Coin = coin,
								Options = options,
							};
			DialogModule.Show( dialog );
			
			return dialog;
		}
		/// <param name="payItemRow">페이 테이블</param>
		/// <param name="options">다이얼로그 옵션</param>
		public static PurchaseResultDialog Show( PayItemRow payItemRow, DialogOptions options = DialogOptions.AutoClose )
		{
			// The coin amount comes from the row's TotalCoin, and a null row throws inside the
			// PayItemRow setter before DialogModule.Show is reached.
			var dialog = new PurchaseResultDialog()
							{
								PayItemRow = payItemRow,
								Coin = payItemRow.TotalCoin,
								Options = options,
							};
			DialogModule.Show( dialog );
			
			return dialog;
		}
		
		/// <param name="coin">보상으로 얻은 코인</param>
		/// <param name="infinityHeart">보상으로 얻은 무한하트 지속시간</param>
		/// <param name="rocketAndButterfly">보상으로 얻은 로켓버터플라이</param>
		/// <param name="bomb">보상으로 얻은 폭탄</param>
		/// <param name="cube">보상으로 얻은 큐브</param>
		/// <param name="eraser">보상으로 얻은 지우개</param>
		public static PurchaseResultDialog Show( int coin, int infinityHeart, int eventTicket, int rocketAndButterfly, int bomb, int cube, int eraser, int scissors, int hammer, DialogOptions options = DialogOptions.AutoClose )
		{
			// Sets every count directly with no pay row, so the title falls back to the event
			// reward text.
			var dialog = new PurchaseResultDialog()
							{
								Coin = coin,
								InfinityHeart = infinityHeart,
								EventTicket = eventTicket,
								RocketAndButterfly = rocketAndButterfly,
								Bomb = bomb,
								Cube = cube,
								Eraser = eraser,
								Scissors = scissors,
								Hammer = hammer,
								Options = options,
							};
			DialogModule.Show( dialog );
			
			return dialog;
		}
		/// <param name="rewardItem">보상 테이블</param>
		/// <param name="options">다이얼로그 옵션</param>
		public static PurchaseResultDialog Show( MT.Model.EventRewardDB.Item rewardItem, DialogOptions options = DialogOptions.AutoClose )
		{
			// Only RewardItem is assigned, so Coin and every other count come solely from its
			// server items.
			var dialog = new PurchaseResultDialog()
							{
								RewardItem = rewardItem,
								Options = options,
							};
			DialogModule.Show( dialog );
			
			return dialog;
		}
	}
}
