/*
 * Drives one friend slot in the heart-sending list. Setup copies the slot's id, picture, name and
 * level, then works out from the last transfer time whether a heart can be sent. While it cannot,
 * a chore polls once per game second and refreshes the countdown text until the remaining time
 * reaches zero. The checked state lives on the shared slot object, toggles are ignored while
 * sending is disabled, and Clear stops the polling chore.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Melvezo;
using MT.Model;
using MT.Common;

namespace MT
{
    public class FriendComponent : MonoBehaviour
    {
        [SerializeField] public Image Frame;
        [SerializeField] public Image FrameDisable;
        [SerializeField] public Image NameTagDisable;
        [SerializeField] public Image Border;   //하트 충전 완료된 경우 Border를 추가적으로 표시
        [SerializeField] public Image Picture;
        [SerializeField] public Transform CheckButton;
        [SerializeField] public Transform CheckImage;
        [SerializeField] public Text Name;
        [SerializeField] public Text Level;
        [SerializeField] public Text TimeLeft;

        public long Id { get; protected set; }
        public string Npsn { get; protected set; }
        bool isEnable;   //하트 전송 가능 상태
        System.DateTime lastTime; //마지막 전송 시각
        Chore timerChore;

        HeartTransferFriendSlot slotInfo;

        public void Setup(HeartTransferFriendSlot info)
        {
            slotInfo = info;
            Id = info.Id;
            Npsn = info.Npsn;
            Picture.sprite = info.Picture;
            TextExForLocalize.SetText(Name, info.Name);
            // The shown level is one less than the stored value; a stored 5 shows "Lv.4".
            TextExForLocalize.SetText(Level, "Lv." + (info.Level - 1));
            
            lastTime = info.LastTransferTime;
            UpdateEnable();
            // Started only while disabled; the coroutine ends by itself once isEnable turns true.
            if (!isEnable)
            {
                timerChore = Chore.Execute(CheckEnable);
            }
        }
        

        public void Clear()
        {
            Smart.Cleanup(ref timerChore);
        }

        public void UpdateEnable()
        {
            var enable = HeartTransfer.GetChargeRemainTime(lastTime) == 0;
            // The state images are switched on the slot's first update or when the enabled state
            // flips; otherwise they already match.
            if(slotInfo.IsInitialized == false || isEnable != enable)
            {
                TimeLeft.SetActive(!enable);
                CheckButton.SetActive(enable);
                Border.SetActive(enable);
                FrameDisable.SetActive(!enable);
                NameTagDisable.SetActive(!enable);
            }
            isEnable = enable;
            UpdateChecked();
            if (!isEnable)
            {
                TimeTextUpdate();
            }
            // After this, later calls change the images only when the state flips.
            slotInfo.IsInitialized = true;
        }

        public void ToggleChecked()
        {
            if (isEnable == false)
            {
                return;
            }
            SetChecked(!slotInfo.IsChecked);
        }

        public void Check(bool check)
        {
            if (isEnable == false)
            {
                return;
            }
            SetChecked(check);
        }

        public void UpdateChecked()
        {
            // A checked slot shows no check mark while sending is disabled.
            CheckImage.SetActive(isEnable && slotInfo.IsChecked);
        }

        public void UpdateImage(string npsn)
        {
            if (Npsn == npsn)
            {
                Picture.sprite = slotInfo.Picture;
            }
        }

        /// <summary>
        /// Each pass re-evaluates the remaining time; the loop exits after the pass in which it
        /// reaches zero.
        /// </summary>
        IEnumerator CheckEnable()
        {
            while (!isEnable)
            {
                UpdateEnable();
                yield return WaitFor.GameSeconds(1.0f);
            }
        }

        void SetChecked(bool b)
        {
            slotInfo.IsChecked = b;
            CheckImage.SetActive(b);
        }
        
        void TimeTextUpdate()
        {
            TextExForLocalize.SetText(TimeLeft, HeartTransfer.GetChargeRemainTimeString(lastTime));
        }
    }
}
