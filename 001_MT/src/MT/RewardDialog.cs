/*
 * Lists the server items and costumes granted by an event reward, with an optional message and OK
 * button. Show stores the reward data, text, button label and open sound, then hands the dialog to
 * DialogModule.Show. OnSetup looks up nine fixed reward slots into two dictionaries that share the
 * same keys. It hides every slot, then turns on and labels one slot per recognised server item,
 * and spawns a pooled view for each costume. The reward row shrinks as the item count grows, and
 * the frame changes shape when costumes are present.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Melvezo;
using UnityEngine.UI;
using DG.Tweening;
using MT.Model;

#pragma warning disable 0168

namespace MT
{
	/// <summary>
	/// 이벤트 보상 지급시에 지급한 보상의 내역을 알려주는 팝업.
	/// 주의: 보상을 출력하기만 하고 실제로 정보를 조작하지는 않는다.
	/// </summary>
	public class RewardDialog : Dialog
	{
		public override string PrefabName { get { return "UI/RewardDialog"; } }
		
		public EventRewardDB.Item RewardData { get; protected set; }
		public string Content { get; protected set; }
		public string OkButton { get; protected set; }
		
		protected RectTransform ContentTr;
		protected Text ContentText;
		protected RectTransform OkButtonTr;
		protected Text OkButtonText;
		
		/// <summary>
		/// Slot roots and their count labels are keyed by identical names, so any key valid in one
		/// is valid in the other. Both dictionaries are rebuilt in each OnSetup and cleared in
		/// OnCleanup.
		/// </summary>
		protected Dictionary<string, RectTransform> DefaultRewardTr;
		protected Dictionary<string, Text> DefaultRewardText;
		
		/// <summary>
		/// Costume views spawned from EntityPool during setup, kept here so OnCleanup can pass them
		/// to Smart.Cleanup.
		/// </summary>
		List<CostumeItemView> rewardCostumeViewList = new List<CostumeItemView>();
		
		protected override bool OnSetup( RectTransform parentTr)
		{
			base.OnSetup( parentTr );
			// get components
			ContentTr = Tr.FindChildByName<RectTransform>("ContentText");
			ContentText = Tr.FindChildByName<Text>("ContentText");
			OkButtonTr = Tr.FindChildByPath<RectTransform>("OkButton");
			OkButtonText = Tr.FindChildByPath<Text>("OkButton/Text");
			DefaultRewardTr = new Dictionary<string, RectTransform>()
			{
				{ "RewardHeart", Tr.FindChildByPath<RectTransform>("Rewards/RewardHeart") },
				{ "RewardEventTicket", Tr.FindChildByPath<RectTransform>("Rewards/RewardEventTicket") },
				{ "RewardBooster1", Tr.FindChildByPath<RectTransform>("Rewards/RewardBooster1") },
				{ "RewardBooster2", Tr.FindChildByPath<RectTransform>("Rewards/RewardBooster2") },
				{ "RewardBooster3", Tr.FindChildByPath<RectTransform>("Rewards/RewardBooster3") },
				{ "RewardBooster4", Tr.FindChildByPath<RectTransform>("Rewards/RewardBooster4") },
				{ "RewardInfiniteBooster1", Tr.FindChildByPath<RectTransform>("Rewards/RewardInfiniteBooster1")},
				{ "RewardInfiniteBooster2", Tr.FindChildByPath<RectTransform>("Rewards/RewardInfiniteBooster2")},
				{ "RewardInfiniteBooster3", Tr.FindChildByPath<RectTransform>("Rewards/RewardInfiniteBooster3")},
			};
			DefaultRewardText = new Dictionary<string, Text>()
			{
				{ "RewardHeart", DefaultRewardTr[ "RewardHeart" ].FindChildByPath<Text>("HeartNum/Text") },
				{ "RewardEventTicket", DefaultRewardTr[ "RewardEventTicket" ].FindChildByPath<UnityEngine.UI.Text>("EventTicketNum/Text") },
				{ "RewardBooster1", DefaultRewardTr[ "RewardBooster1" ].FindChildByPath<Text>("Num/Text") },
				{ "RewardBooster2", DefaultRewardTr[ "RewardBooster2" ].FindChildByPath<Text>("Num/Text") },
				{ "RewardBooster3", DefaultRewardTr[ "RewardBooster3" ].FindChildByPath<Text>("Num/Text") },
				{ "RewardBooster4", DefaultRewardTr[ "RewardBooster4" ].FindChildByPath<Text>("Num/Text") },
				{ "RewardInfiniteBooster1", DefaultRewardTr[ "RewardInfiniteBooster1" ].FindChildByPath<Text>("Num/Text") },
				{ "RewardInfiniteBooster2", DefaultRewardTr[ "RewardInfiniteBooster2" ].FindChildByPath<Text>("Num/Text") },
				{ "RewardInfiniteBooster3", DefaultRewardTr[ "RewardInfiniteBooster3" ].FindChildByPath<Text>("Num/Text") },
			};
			
			// set components
			ContentText.SetText(Content);
			// The OkButton node may be absent from the prefab. When it exists, a null or empty
			// label hides the button; otherwise the label text is written.
			if( OkButtonTr != null )
			{
				if( OkButton.IsNullOrEmpty() )
				{
					OkButtonTr.SetActive( false );
				}
				else
				{
					OkButtonTr.SetActive( true );
					OkButtonText.SetText( OkButton );
				}
			}
			// Every slot starts hidden, so only the types present in RewardData become visible.
			foreach( var rewardTr in DefaultRewardTr.Values )
				rewardTr.SetActive( false );
			
			var frameTr = Tr.FindChildByName<RectTransform>( "Frame" );
			var rewardsParentTr = Tr.FindChildByPath<RectTransform>( "Rewards" );
			// Up to four server items keep scale 1, and each extra item removes 0.12, so 6 items
			// give 1 - 2 * 0.12 = 0.76. The count includes items that fall to the default case and
			// get no slot.
			rewardsParentTr.localScale = RewardData.ServerItems.Count <= 4 ? Vector3.one : Vector3.one * ( 1 - ( RewardData.ServerItems.Count - 4 ) * 0.12f );
			// With costumes, the frame height becomes 560, the reward row moves to y -90, and its
			// scale is capped per axis at 0.88: 4 items give 0.88, while 6 items keep 0.76.
			// Without costumes, the height is 430 and the row sits at y -130 at its computed
			// scale.
			if( 0 < RewardData.CostumeItems.Count )
			{
				frameTr.sizeDelta = frameTr.sizeDelta.OverrideY( 560f );
				rewardsParentTr.anchoredPosition = rewardsParentTr.anchoredPosition.OverrideY( -90f );
				rewardsParentTr.localScale = Vector3.Min( rewardsParentTr.localScale, new Vector3(0.88f, 0.88f, 0.88f) );
			}
			else
			{
				frameTr.sizeDelta = frameTr.sizeDelta.OverrideY( 430f );
				rewardsParentTr.anchoredPosition = rewardsParentTr.anchoredPosition.OverrideY( -130f );
			}
			foreach( var item in RewardData.ServerItems )
			{
				// Each type maps to one fixed slot, and a repeated type rewrites that slot's
				// label, so only the last count shows.
				switch( item.Type )
				{
					case Common.ServerItemType.InfiniteHeart:
						DefaultRewardTr[ "RewardHeart" ].SetActive(true);
						// For infinite items the count is taken as minutes, so 90 becomes a
						// TimeSpan of one hour thirty minutes, which is passed to
						// GetLocalizedTimeSpanShort on the slot's Text.
						DefaultRewardText[ "RewardHeart" ].GetLocalizedTimeSpanShort(TimeSpan.FromMinutes(item.Count));
						break;
					case Common.ServerItemType.InfiniteBoosterRocketAndButterfly:
						DefaultRewardTr[ "RewardInfiniteBooster1" ].SetActive(true);
						DefaultRewardText[ "RewardInfiniteBooster1" ].GetLocalizedTimeSpanShort(TimeSpan.FromMinutes(item.Count));
						break;
					case Common.ServerItemType.InfiniteBoosterBomb:
						DefaultRewardTr[ "RewardInfiniteBooster2" ].SetActive(true);
						DefaultRewardText[ "RewardInfiniteBooster2" ].GetLocalizedTimeSpanShort(TimeSpan.FromMinutes(item.Count));
						break;
					case Common.ServerItemType.InfiniteBoosterCube:
						DefaultRewardTr[ "RewardInfiniteBooster3" ].SetActive(true);
						DefaultRewardText[ "RewardInfiniteBooster3" ].GetLocalizedTimeSpanShort(TimeSpan.FromMinutes(item.Count));
						break;
					case Common.ServerItemType.EventTicket:
						DefaultRewardTr[ "RewardEventTicket" ].SetActive( true );
						DefaultRewardText[ "RewardEventTicket" ].SetText($"x{item.Count}");
						break;
					case Common.ServerItemType.BoosterRocketAndButterfly:
						DefaultRewardTr[ "RewardBooster1" ].SetActive(true);
						DefaultRewardText[ "RewardBooster1" ].SetText($"x{item.Count}");
						break;
					case Common.ServerItemType.BoosterBomb:
						DefaultRewardTr[ "RewardBooster2" ].SetActive(true);
						DefaultRewardText[ "RewardBooster2" ].SetText($"x{item.Count}");
						break;
					case Common.ServerItemType.BoosterCube:
						DefaultRewardTr[ "RewardBooster3" ].SetActive(true);
						DefaultRewardText[ "RewardBooster3" ].SetText($"x{item.Count}");
						break;
					case Common.ServerItemType.Eraser:
						DefaultRewardTr[ "RewardBooster4" ].SetActive(true);
						DefaultRewardText[ "RewardBooster4" ].SetText($"x{item.Count}");
						break;
					// Types with no slot here, such as Coin, Scissors or Hammer, only log a
					// warning and stay hidden.
					default:
						UnityEngine.Debug.LogWarning("RewardDialog.OnSetup, 유효하지 않은 타입의 보상입니다, type=" + item.Type);
						break;
				}
			}
			
			var parentCostumTr = Tr.FindChildByPath<RectTransform>( "Costumes" );
			
			// One view per costume entry, placed under the Costumes node in the collected state.
			foreach( var costumeItem in RewardData.CostumeItems )
			{
				rewardCostumeViewList.Add( EntityPool<CostumeItemView>.Spawn( parentCostumTr, costumeItem, CostumeState.Collected ) );
			}
			
			return true;
		}
		
		protected override void OnCleanup()
		{
			base.OnCleanup();
			
			// Pooled costume views go through Smart.Cleanup before both slot dictionaries are
			// emptied; the next OnSetup creates the dictionaries anew.
			Smart.Cleanup( ref rewardCostumeViewList );
			DefaultRewardTr.Clear();
			DefaultRewardText.Clear();
		}
		
		[Handler( "./OkButton" )]
		void Handler_OkButton( InputAssistant.Clicked msg )
		{
			SoundModule.PlaySound( "ButtonClick", 1f, 0f );
			
			Confirm( DialogConfirmType.Ok );
		}
		/// <param name="rewardData">보상 테이블</param>
		/// <param name="content">표시할 텍스트로 LocalizeKey를 넣을 수 있다.</param>
		/// <param name="ok">확인 버튼으로 LocalizeKey를 넣을 수 있다. null이면 확인 버튼이 숨겨진다.</param>
		/// <param name="options">다이얼로그 옵션</param>
		public static RewardDialog Show( EventRewardDB.Item rewardData, string content, string ok, DialogOptions options = DialogOptions.AutoClose )
		{
			// Uses the fixed "PopupShow01" open sound, while the overload below takes the sound
			// from the caller.
			var dialog = new RewardDialog()
							{
								RewardData = rewardData,
								Content = content,
								Options = options,
								OkButton = ok,
                                PopupOpenSound = "PopupShow01"
							};
			DialogModule.Show( dialog );
			
			return dialog;
		}
		/// <param name="rewardData">보상 테이블</param>
		/// <param name="content">표시할 텍스트로 LocalizeKey를 넣을 수 있다.</param>
		/// <param name="ok">확인 버튼으로 LocalizeKey를 넣을 수 있다. null이면 확인 버튼이 숨겨진다.</param>
		/// <param name="options">다이얼로그 옵션</param>
		public static RewardDialog Show( EventRewardDB.Item rewardData, string content, string ok, string popupOpenSound, DialogOptions options = DialogOptions.AutoClose )
		{
			// Identical to the overload above except that the caller supplies the open sound.
			var dialog = new RewardDialog()
			{
				RewardData = rewardData,
				Content = content,
				Options = options,
				OkButton = ok,
                PopupOpenSound = popupOpenSound
			};
			DialogModule.Show( dialog );
			
			return dialog;
		}
	}
}
