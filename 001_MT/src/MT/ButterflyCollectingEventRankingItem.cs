/*
 * Shows one row of the butterfly collecting event ranking list and keeps it in step with ranking
 * changes. OnSetup parents the row under the dialog's list, places it by its order and fills rank,
 * score, name, icon and rank and reward images from a RankingInfo. IsPlayer must already be set at
 * that point, since setup and RefreshRankImage both read it. A Ranking.Changed message for the
 * same Id replaces Info and pops the rank or score text. Animate slides the row to a new order and
 * reports each frame through one shared Moved message, downloaded profile images replace the icon
 * later, and a click on the reward area opens a reward bubble for the current rank.
 */
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Model;

namespace MT
{
    public class ButterflyCollectingEventRankingItem : ResettableEntity<ButterflyCollectingEventRankingDialog, RankingInfo>
    {
        /// <summary>
        /// Message sent on every frame of a move animation while Receiver is set; Item holds the
        /// row that moved.
        /// </summary>
        public class Moved : MessageBase
        {
            public ButterflyCollectingEventRankingItem Item;
        }

        #region Attributes
        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Background")]
        private Image backgroundImage = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "PlayerBackground")]
        private Image playerBackgroundImage = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/UserName")]
        private Text userNameText = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/RankText")]
        private Text rankText = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/CountText")]
        private Text countText = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Reward")]
        private RectTransform rewardTr = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/PlayerIcon")]
        private RectTransform playerIconTr = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/UserIcon")]
        private RectTransform userIconTr = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/FriendIcon")]
        private RectTransform snsIconTr = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/FriendIcon/Image")]
        private Image snsImage = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Rank/Rank_1")]
        private Image rank1Image = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Rank/Rank_2")]
        private Image rank2Image = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Rank/Rank_3")]
        private Image rank3Image = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Rank/Rank_normal")]
        private Image rankNoramlImage = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Rank/Rank_player")]
        private Image rankPlayerImage = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Reward/Reward1")]
        private Image reward1Image = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Reward/Reward2")]
        private Image reward2Image = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Reward/Reward3")]
        private Image reward3Image = null;

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", null, null, ChildPath = "Contents/Reward/Reward_normal")]
        private Image rewardNoramlImage = null;

        [Injection]
        private ButterflyCollectingEventModule eventModule = null;

        [Injection]
        private MailModule mailModule = null;

        [Injection]
        private SnsImageDownloader snsImageDownloader = null;

        [Managed]
        private Chore animationChore = null;

        /// <summary>
        /// One instance shared by every row, so Item is overwritten before each dispatch and holds
        /// whichever row dispatched last.
        /// </summary>
        private static Moved movedMsg = new Moved();

        /// <summary>
        /// Null until AnonymousSprite loads it the first time, then reused by that getter.
        /// </summary>
        private Sprite anonymousSprite = null;
        #endregion Attributes


        #region Properties

        [PrefabPool("UI/ButterflyCollectingEventRankingItem", "UIRoot", null)]
        public RectTransform Tr
        {
            get;
            protected set;
        }


        /// <summary>
        /// 이동 통지를 수신하는 개체
        /// </summary>
        public object Receiver
        {
            // Only ever checked for null: while it is null, AnimationChore moves the row but sends
            // no Moved messages.
            get;
            set;
        }


        /// <summary>
        /// 유저 본인인가
        /// </summary>
        public bool IsPlayer
        {
            // Read by OnSetup and RefreshRankImage, so it has to be assigned before setup for the
            // player row's icon, name, background and rank image to be chosen.
            get;
            set;
        }


        /// <summary>
        /// 파라미터로 입력된 대화창
        /// </summary>
        public ButterflyCollectingEventRankingDialog ParentDialog
        {
            get;
            protected set;
        }



        /// <summary>
        /// 랭킹 정보 
        /// </summary>
        public RankingInfo Info
        {
            get;
            protected set;
        }


        /// <summary>
        /// 이동 Chore가 실행되고 있는지의 여부
        /// </summary>
        public bool IsAnimating
        {
            get { return animationChore != null && animationChore.IsExecuting; }
        }


        /// <summary>
        /// 순서
        /// </summary>
        public int Order
        {
            // Animate sets this to the target order at once, so during a move it already names the
            // destination while Position still gives the row's current y.
            get;
            private set;
        }


        /// <summary>
        /// Y축 위치
        /// </summary>
        public float Position
        {
            // Rows stack downward, so after a move ends this is order times minus the row height;
            // e.g. order 3 with 100-unit rows gives -300.
            get { return Tr.anchoredPosition.y; }
        }


        /// <summary>
        /// 익명 사용자 아이콘
        /// </summary>
        public Sprite AnonymousSprite 
        {
            get 
            {
                // Loaded from Resources on first use and kept in the field for later calls on this
                // row.
                if (anonymousSprite == null)
                {
                    anonymousSprite = Resources.Load<Sprite>("UI/Icons/facebook_anonymous");
                }

                return anonymousSprite;
            }
        }
        #endregion Properties


        #region Methods
        #region Resettable
        protected override bool OnSetup(ButterflyCollectingEventRankingDialog parentDialog, RankingInfo info)
        {
            // Registers this row against Tr; OnCleanup undoes it with the matching Unregister.
            DispatcherNodeComponent.Register(Tr, this);

            ParentDialog = parentDialog;
            Info = info;

            Tr.SetParent(parentDialog.ListTr);
            Tr.SetActive(true);
            Tr.localScale = Vector3.one;
            Tr.sizeDelta = Tr.sizeDelta.OverrideX(0.0f);
            // Uses the same order times minus row height formula as AnimationChore's target, so a
            // row set up at an order and a row moved to it end in the same place.
            Tr.anchoredPosition = new Vector2(0, info.Order * -Tr.rect.size.y);
            Order = info.Order;
            rankText.SetText(info.Rank.ToString());
            countText.SetText(info.Score.ToString());
            rankText.transform.localScale = Vector3.one;
            countText.transform.localScale = Vector3.one;

            // 아이콘
            bool isIcon = IsPlayer && mailModule.ToyUser != null ? true : false;
            // isIcon is true only for the player row when a ToyUser exists, and then the SNS icon
            // replaces the player icon; friends also get the SNS icon, and every other user gets
            // one of the generic icons.
            playerIconTr.SetActive(IsPlayer && !isIcon);
            userIconTr.SetActive(!IsPlayer && !Info.IsFriend);
            snsIconTr.SetActive(isIcon || Info.IsFriend);
            if (isIcon || Info.IsFriend)
            {
                // Either the player's own ToyUser or the friend found by Info.Id; a null user
                // leaves the anonymous sprite until the ImageDownloaded handler supplies an image.
                Melvezo.ToyModule.FacebookUserInfo user = isIcon ? mailModule.ToyUser : mailModule.FindToyFriendByNpsn(Info.Id);
                Texture2D tex = null;
                if (user != null)
                {
                    tex = snsImageDownloader.Find(SnsImageDownloader.SnsType.Facebook, user.SubId);
                }
                // Uses the texture Find returns if any, else the anonymous sprite; the sprite
                // covers the whole texture with its pivot at the bottom-left corner.
                snsImage.sprite = tex == null ? AnonymousSprite : Sprite.Create(tex, new Rect(0, 0, (float)(tex.width), (float)((tex.height))), Vector2.zero);
            }
            else
            {
                // Picks a generic icon from the display name so the same name always gets the same
                // icon: 12 plus the sum of its character codes, modulo the child count. E.g. "AB"
                // gives 12+65+66=143, and with 4 children 143 % 4 = 3, so only child 3 stays
                // active; an empty name gives 12 % childCount.
                int offset = 12;
                foreach (char c in info.DisplayName)
                {
                    offset += c;
                }
                offset = offset % userIconTr.childCount;

                for (int i = 0; i < userIconTr.childCount; ++i)
                {
                    userIconTr.GetChild(i).SetActive(i == offset);
                }
            }

            // 이름
            if (IsPlayer)
            {
                // The player row shows the ToyUser's name when one exists and a localized text
                // otherwise.
                userNameText.SetText(isIcon ? mailModule.ToyUser.Name : I18N.GetText("desc_butterflyCollectionPlayer_2"));
            }
            else
            {
                userNameText.SetText(info.DisplayName);
            }

            // 배경색
            backgroundImage.SetActive(!IsPlayer);
            playerBackgroundImage.SetActive(IsPlayer);

            // Rank and reward images depend on both Info.Rank and IsPlayer, which are now set.
            RefreshRankImage();

            return true;
        }

        protected override void OnCleanup()
        {
            DispatcherNodeComponent.Unregister(Tr, this);
        }

        [Handler]
        private System.Collections.IEnumerator Handler(Ranking.Changed msg)
        {
            // Only changes from a ButterflyCollectingEventRanking that concern this row's Id are
            // handled; any other message ends the coroutine at once.
            if (msg.Ranking as ButterflyCollectingEventRanking == null
                || msg.Info.Id != Info.Id)
            {
                yield break;
            }

            // Compared before Info is replaced, so the pop effect below scales only the text whose
            // value actually differs.
            bool rankChanged = Info.Rank != msg.Info.Rank;
            bool countChanged = Info.Score != msg.Info.Score;


            Info = msg.Info;


            // Short pause before the new texts and images appear; Info already holds the new
            // values during it.
            yield return WaitFor.Seconds(0.1f);

            rankText.SetText(Info.Rank.ToString());
            countText.SetText(Info.Score.ToString());

            RefreshRankImage();


            // Over 0.3 seconds PingPong maps progress 0 to 0.5 onto 0 to 1 and 0.5 to 1 back onto
            // 0, so the scale eases toward 1.3x and returns; e.g. at progress 0.25 BackOut gets
            // 0.5. LerpUnclamped lets an eased value past 1 go beyond 1.3x.
            TimeTracker tracker = TimeTracker.Create(0.3f);
            while (tracker.IsIntervalOver == false)
            {
                float t = Easing.BackOut(Mathf.PingPong(tracker.IntervalRate01, 0.5f) * 2);
                if (rankChanged)
                {
                    rankText.transform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.3f, t);
                }

                if (countChanged)
                {
                    countText.transform.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.one * 1.3f, t);
                }

                yield return WaitFor.Update();
            }

            // Both scales are reset after the loop so neither text keeps the last frame's scale.
            rankText.transform.localScale = Vector3.one;
            countText.transform.localScale = Vector3.one;
        }

        [Handler(Path = "./Reward")]
        private void Handler(Melvezo.InputAssistant.PointerClicked msg)
        {
            // Reward data is looked up by the current rank; with none for that rank the click does
            // nothing.
            var item = eventModule.GetRewardData(Info.Rank);
            if (item == null)
            {
                return;
            }
            // The bubble opens at the reward area's world position plus a small offset, with its
            // tip on the left.
            RewardBubble.Show(new RewardBubble.Option()
            {
                RewardItems = item.ServerItems,
                Style = RewardBubble.Style.Side,
                TipDir = RewardBubble.TipDir.Left,
                Position = rewardTr.position + new Vector3(0.015f, 0.015f),
                Scale = 0.777f
            });
        }

        [Handler]
        private void Handler(SnsImageDownloader.ImageDownloaded msg)
        {
            // Same icon choice as OnSetup, so only a row showing the SNS icon reacts.
            bool isIcon = IsPlayer && mailModule.ToyUser != null ? true : false;
            if (isIcon || Info.IsFriend)
            {
                var friend = isIcon ? mailModule.ToyUser : mailModule.FindToyFriendByNpsn(Info.Id);
                // Images for other SNS ids are ignored, and a null texture leaves the current
                // sprite as it is.
                if (friend == null || msg.Info.SnsId != friend.SubId)
                {
                    return;
                }

                Texture2D tex = msg.Texture;
                if (tex != null)
                {
                    snsImage.sprite = Sprite.Create(tex, new Rect(0, 0, (float)(tex.width), (float)((tex.height))), Vector2.zero);
                }
            }
        }


        /// <summary>
        /// 지정한 순서로 이동하는 연출을 재생한다.
        /// </summary>
        public void Animate(int targetOrder, float interval)
        {
            // Any previous chore goes through Smart.Cleanup first; the new chore starts from the
            // row's current anchored position, so a call made mid-move continues from where the
            // row is.
            Smart.Cleanup(ref animationChore);
            animationChore = Chore.Execute<int, float>(AnimationChore, targetOrder, interval);
            Order = targetOrder;
        }


        /// <summary>
        /// Moves the row from its current position to targetOrder times minus the row height over
        /// interval seconds, eased with CircInOut.
        /// </summary>
        private System.Collections.IEnumerator AnimationChore(int targetOrder, float interval)
        {
            Vector2 from = Tr.anchoredPosition;
            Vector2 to = new Vector2(0, targetOrder * -Tr.rect.size.y);

            TimeTracker tracker = TimeTracker.Create(interval);
            while (tracker.IsIntervalOver == false)
            {
                // Waits a frame before each step, so the first position change lands on the frame
                // after the chore starts.
                yield return WaitFor.Update();
                float t = Easing.CircInOut(tracker.IntervalRate01);
                Tr.anchoredPosition = Vector2.LerpUnclamped(from, to, t);
                // Each frame's new position is reported through the shared movedMsg, but only
                // while a Receiver is set.
                if (Receiver != null)
                {
                    movedMsg.Item = this;
                    movedMsg.Dispatch(null);
                }
            }
        }

        private void RefreshRankImage()
        {
            // Ranks 1 to 3 show a medal and hide the number; above 3 the number shows on a player
            // or normal background. E.g. rank 7 for another user shows the text, Rank_normal, the
            // reward area and Reward_normal, while rank 12 hides the reward area.
            rank1Image.SetActive(Info.Rank == 1);
            rank2Image.SetActive(Info.Rank == 2);
            rank3Image.SetActive(Info.Rank == 3);
            rankPlayerImage.SetActive(IsPlayer && Info.Rank > 3);
            rankNoramlImage.SetActive(!IsPlayer && Info.Rank > 3);

            rankText.SetActive(Info.Rank > 3);
            // The reward area shows only for ranks up to 10; a rank of 0 or less shows it with
            // none of the four reward images.
            rewardTr.SetActive(Info.Rank <= 10);
            reward1Image.SetActive(Info.Rank == 1);
            reward2Image.SetActive(Info.Rank == 2);
            reward3Image.SetActive(Info.Rank == 3);
            rewardNoramlImage.SetActive(Info.Rank > 3);
        }
        #endregion Resettable
        #endregion Methods
    }
}
