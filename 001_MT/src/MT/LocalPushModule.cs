/*
 * Schedules the game's local notifications in five keyed groups and mirrors every stored push into
 * BasicStorage.LocalPushes. Game events call an UpdateType method or Clear, and these enqueue
 * Regist or Cancel jobs. Execute drains the queue, edits storage, then sends one batched cancel
 * call and one batched reserve call to toyModule. Nothing runs until the server-open,
 * ToyModule-login and Loading-to-Title messages have all arrived; the last of them triggers
 * UpdateAll once, which also starts a ten-minute CheckDate loop that rebuilds the pushes when the
 * day changes. Account clearing resets the flags and queues, so this gate must be passed again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melvezo;
using MT.Model;
using WELVIVIK;
using UnityEngine;

namespace MT
{
    public class LocalPushModule : Module
    {
        [Injection]
        private ToyModule toyModule;

        /// <summary>
        /// Day offsets for type A, one push per entry and 14 in all, so their keys run from 1001 to
        /// 1014.
        /// </summary>
        private static readonly int[] TYPE_A_DAYS = {1, 2, 3, 4, 5, 6, 9, 12, 15, 18, 21, 24, 27, 30};
        /// <summary>
        /// Hour offsets from the triggering event; type B uses keys 2001-2002 and type C uses keys
        /// 3001-3002.
        /// </summary>
        private static readonly int[] TYPE_B_HOURS = {8, 24};
        private static readonly int[] TYPE_C_HOURS = {3, 15};
        /// <summary>
        /// Used only by the emoji dev test.
        /// </summary>
        private static readonly string[] EMOJI = {"💗", "💖", "🔎", "🎁", "🎆", "🎉", "🎇", "🎊", "😍", "💌", "💟", "💕", "😥", "💨", "💤", "💢", "💦"};
        /// <summary>
        /// A stored LocalPushVersion below this makes ClearOldPushes cancel the legacy keys once.
        /// </summary>
        private const int CURRENT_LOCAL_PUSH_VERSION = 3;

        /// <summary>
        /// Base keys for each group. Groups with several pushes use consecutive keys starting at
        /// their base.
        /// </summary>
        private const int TYPE_A = 1001;
        private const int TYPE_B = 2001;
        private const int TYPE_C = 3001;
        private const int TYPE_D = 4001;
        private const int TYPE_E = 5001;

        /// <summary>
        /// Logging is on only outside the Live variant, and only on Android or iOS devices.
        /// </summary>
        private bool logging = !GameSystem.IsConfigCase("Variant", "Live") && !UnityPlatform.IsForWindows && (UnityPlatform.IsAndroid || UnityPlatform.IsIOS);

        /// <summary>
        /// Readiness flags. isPushInitialized becomes true once the other three are all set, and it
        /// stays true until ResetFlags.
        /// </summary>
        private bool isServerLogined;
        private bool isToyLogined;
        private bool isPushInitialized;
        private bool isGameEntered;

        /// <summary>
        /// A single message instance is reused for the self-rescheduling date check.
        /// </summary>
        private CheckDate checkDateMsg = new CheckDate();
        /// <summary>
        /// Day of year of the last UpdateAll, which the CheckDate handler compares against today.
        /// </summary>
        private int lastUpdatedDate;

        /// <summary>
        /// Pending jobs stay queued while isPushInitialized is false. The first Execute after
        /// initialization runs them, unless ResetFlags clears them first.
        /// </summary>
        private Queue<Job> jobQueue = new Queue<Job>();
        /// <summary>
        /// Pool of spent Job objects that CreateJob reuses.
        /// </summary>
        private Stack<Job> tempJob = new Stack<Job>();

        private List<NPNotificationData> notiList = new List<NPNotificationData>();
        private List<int> cancelList = new List<int>();

        public bool Enabled
        {
            get { return BasicStorage.IsLocalPushEnabled; }
            // The choice is saved before Toggle runs. Storage entries are kept in both directions;
            // only the OS-side reservations are rebuilt or cancelled.
            set
            {
                BasicStorage.IsLocalPushEnabled = value;
                StorageModule.Save<BasicStorage>();

                Toggle();
            }
        }

        public override void OnRegistered()
        {
            // Converts old time-only entries at registration, before any update can read
            // LocalPushes.
            ConvertLocalPushData();
        }

        public override void OnUnregistering()
        {
            ResetFlags();
        }

        [Handler]
        private void Handler(ServerModule.Opened msg)
        {
            isServerLogined = true;

            // Once initialized, later Opened messages only set the flag and never run UpdateAll a
            // second time.
            if (isPushInitialized)
                return;

            // Whichever of the three readiness messages arrives last performs the single
            // UpdateAll. For example, if login finishes after server open and game entry, this
            // handler's login counterpart does it.
            if (false == isToyLogined || false == isGameEntered)
                return;

            isPushInitialized = true;
            UpdateAll();
        }

        [Handler]
        private void Handler(ToyModule.LoginFinished msg)
        {
            isToyLogined = true;

            if (isPushInitialized)
                return;

            if (false == isServerLogined || false == isGameEntered)
                return;

            isPushInitialized = true;
            UpdateAll();
        }

        [Handler]
        private void Handler(AppStateModule.StateChanged msg)
        {
            // Only the Loading-to-Title transition counts as entering the game; any other state
            // change just rechecks the gate.
            if (AppStateModule.State.Loading == msg.PrevState && AppStateModule.State.Title == msg.State)
                isGameEntered = true;

            if (isPushInitialized)
                return;

            if (false == isServerLogined || false == isToyLogined)
                return;

            isPushInitialized = true;
            UpdateAll();
        }

        [Handler]
        private void Handler(LogoutModule.AccountCleared msg)
        {
            // All OS-side pushes are cancelled and the queues are emptied. BasicStorage entries
            // are not touched here.
            toyModule.CancelAllLocalPush();
            ResetFlags();
        }

        [Handler]
        private void Handler(CheckDate msg)
        {
            // If the day has changed and pushes are initialized, UpdateAll rebuilds them and
            // rearms the check; otherwise the message is redispatched in 600 s. This keeps the
            // check polling even after ResetFlags.
            if (lastUpdatedDate != Now().DayOfYear && isPushInitialized)
                UpdateAll();
            else
                checkDateMsg.DelayedDispatch(10 * 60f);
        }

        [Handler]
        private void Handler(TicketMachineModule.TicketReceived msg)
        {
            // Each ticket restarts the type B timers from the current time. Execute applies them
            // now, or leaves them queued before initialization.
            UpdateTypeB();
            Execute();
        }

        [Handler]
        private void Handler(Heart.Used msg)
        {
            UpdateTypeC();
            Execute();
        }

        [Handler]
        private void Handler(SpecialOfferModule.SpecialOfferBegin msg)
        {
            UpdateTypeD();
            Execute();
        }

        [Handler]
        private void Handler(SpecialOfferModule.SpecialOfferPurchased msg)
        {
            // A purchase cancels key 4001 in both storage and the OS.
            Clear(TYPE_D);
            Execute();
        }

        [Handler]
        private void Handler(PiggyBankModule.OfferBegined msg)
        {
            UpdateTypeE();
            Execute();
        }

        [Handler]
        private void Handler(PiggyBankModule.Purchased msg)
        {
            Clear(TYPE_E);
            Execute();
        }

        [Handler]
        private void Handler(ResetAll msg)
        {
            ResetAllImpl();
        }

        [Handler]
        private void Handler(Execution.Paused msg)
        {
            // Only resuming, when Pause is false, resets the badge count; pausing is ignored.
            if (msg.Pause)
                return;

            toyModule.ResetBadgeCount();
        }

        private void ResetFlags()
        {
            isServerLogined = false;
            isToyLogined = false;
            isGameEntered = false;
            isPushInitialized = false;

            // Clearing here drops any jobs and batches that were not yet executed.
            jobQueue.Clear();
            tempJob.Clear();
            notiList.Clear();
            cancelList.Clear();
        }

        private void UpdateAll()
        {
            // Runs first so that its legacy cancels are sent before the new type A reservations.
            ClearOldPushes();
            
            lastUpdatedDate = Now().DayOfYear;

            UpdateTypeA();
            Execute();

            // Rearms the ten-minute date check.
            checkDateMsg.DelayedDispatch(10 * 60f);
        }

        private void UpdateTypeA()
        {
            // Removes storage entries for keys 1001-1014 without queuing OS cancels; the new
            // Regist jobs overwrite the same keys.
            ClearDataOnly(TYPE_A, TYPE_A + TYPE_A_DAYS.Length);

            int idx = TYPE_A;
            DateTime now = Now();
            for (int i = 0; i < TYPE_A_DAYS.Length; i++)
            {
                int day = TYPE_A_DAYS[i];
                DateTime time = now.AddDays(day);
                // Every type A push falls at 12:00 on its day by the module clock, so IsNight
                // never drops one. For example, now = Monday 23:00 with day 1 gives Tuesday 12:00.
                DateTime pushTime = new DateTime(time.Year, time.Month, time.Day, 12, 0, 0);
                
                string text;
                // Days 1-5 choose one of three text keys, and later days one of four, because
                // Unity's integer Random.Range excludes its maximum.
                if (day < 6)
                    text = string.Format("localpush_0411_typeA_{0}", UnityEngine.Random.Range(1, 4));
                else
                    text = string.Format("localpush_welcome_{0}", UnityEngine.Random.Range(1, 5));

                AddRegistJob(idx++, new LocalPush() { Date = pushTime, StrKey = text });
            }
        }

        private void UpdateTypeB()
        {
            ClearDataOnly(TYPE_B, TYPE_B + TYPE_B_HOURS.Length);

            int idx = TYPE_B;
            DateTime now = Now();
            foreach (var i in TYPE_B_HOURS)
            {
                // For example, a ticket at 15:00 gives 23:00 and 15:00 the next day; IsNight drops
                // the 23:00 one.
                DateTime time = now.AddHours(i);
                string text = string.Format("localpush_0411_typeB_{0}", UnityEngine.Random.Range(1, 4));
                // Type B pushes carry badge number 1; the other groups leave it at its default.
                AddRegistJob(idx++, new LocalPush() { Date = time, StrKey = text, BadgeNumber = 1 });
            }
        }

        private void UpdateTypeC()
        {
            ClearDataOnly(TYPE_C, TYPE_C + TYPE_C_HOURS.Length);

            int idx = TYPE_C;
            DateTime now = Now();
            foreach (var i in TYPE_C_HOURS)
            {
                DateTime time = now.AddHours(i);
                string text = string.Format("localpush_typeC_{0}", UnityEngine.Random.Range(1, 6));
                AddRegistJob(idx++, new LocalPush() { Date = time, StrKey = text });
            }
        }

        private void UpdateTypeD()
        {
            ClearDataOnly(TYPE_D);

            // Fires 22 hours after the offer begins, unless that time falls in the night window.
            DateTime time = Now().AddHours(22);
            string text = string.Format("localpush_0411_typeD_{0}", UnityEngine.Random.Range(1, 4));
            AddRegistJob(TYPE_D, new LocalPush() { Date = time, StrKey = text, Arg1 = "2" });
        }

        private void UpdateTypeE()
        {
            // Unlike the others, type E queues a real cancel first. If the target time has already
            // passed, only that cancel remains queued.
            Clear(TYPE_E);

            // For example, an expiry at 18:00 gives 16:00. If 16:00 is already past, nothing is
            // registered.
            DateTime hourBeforeExpire = BasicStorage.PiggyBankExpireTime.AddHours(-2);
            if (hourBeforeExpire < Now())
                return;

            string text = string.Format("localpush_0411_typeE_{0}", UnityEngine.Random.Range(1, 4));
            AddRegistJob(TYPE_E, new LocalPush() { Date = hourBeforeExpire, StrKey = text, Arg1 = "2" });
        }

        private bool IsRegistered(int key)
        {
            return BasicStorage.LocalPushes.ContainsKey(key);
        }

        private NPNotificationData Regist(int key, LocalPush push)
        {
            string text = push.GetLocalizedString();

            if (logging)
                Debug.LogFormat("Regist Local Push {0} {1} {2}", key, push.Date, text);

            // Storage keeps the push even while notifications are disabled, so ResetAllImpl can
            // reschedule it later. Only the returned notification data depends on Enabled.
            if (BasicStorage.LocalPushes.ContainsKey(key))
                BasicStorage.LocalPushes[key] = push;
            else
                BasicStorage.LocalPushes.Add(key, push);
            
            StorageModule.Save<BasicStorage>();

            if (Enabled)
            {
                DateTime time = push.Date;
                var pushTime = new NPNotificationTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
                // The push key doubles as the notification id, and the badge number comes from the
                // push.
                return new NPNotificationData(key, text, String.Empty, pushTime, NPAccount.LOCAL_PUSH_TYPE_ON, push.BadgeNumber);
            }

            return null;
        }

        private void Cancel(int key)
        {
            if (logging)
                Debug.LogFormat("Cancel Local Push {0}", key);

            // Edits storage only; the OS cancel is sent later in Execute's batch.
            BasicStorage.LocalPushes.Remove(key);
            StorageModule.Save<BasicStorage>();
        }

        private static DateTime Now()
        {
            TimeModule time = GameSystem.FindModule<TimeModule>();
            return time.ClockTime;
        }

        private static DateTime UtcNow()
        {
            TimeModule time = GameSystem.FindModule<TimeModule>();
            return time.UniversalTime;
        }

        private DateTime GetDelayedTime(int startHour, int startMinute, int endHour, int endMinute, DateTime time)
        {
            if (endHour < startHour || (startHour == endHour && endMinute < startMinute))
            {
                if (startHour <= time.Hour && startMinute <= time.Minute)
                    return new DateTime(time.Year, time.Month, time.Day, endHour, endMinute, 0).AddDays(1);
                
                if (time.Hour < endHour && time.Minute < endMinute)
                    return new DateTime(time.Year, time.Month, time.Day, endHour, endMinute, 0);
            }
            else if (startHour <= time.Hour && startMinute <= time.Minute && time.Hour < endHour && time.Minute < endMinute)
                return new DateTime(time.Year, time.Month, time.Day, endHour, endMinute, 0);

            return time;
        }

        private void Clear(int id)
        {
            AddCancelJob(id);
        }

        private void Clear(int from, int to)
        {
            for (int i = from; i < to; i++)
                AddCancelJob(i);
        }

        private void ClearDataOnly(int id)
        {
            BasicStorage.LocalPushes.Remove(id);
            StorageModule.Save<BasicStorage>();
        }

        private void ClearDataOnly(int from, int to)
        {
            for (int i = from; i < to; i++)
                BasicStorage.LocalPushes.Remove(i);
            
            StorageModule.Save<BasicStorage>();
        }

        private void CheckAndCancel(int key)
        {
            if (IsRegistered(key))
                Cancel(key);
        }

        private Job CreateJob(JobType jobType, int key, LocalPush push)
        {
            if (0 < tempJob.Count)
            {
                var job = tempJob.Pop();
                job.Modify(jobType, key, push);
                return job;
            }

            return new Job() { JobType = jobType, Key = key, Push = push };
        }

        private void ReturnJob(Job job)
        {
            // Beyond 30 pooled jobs, extra ones are simply not kept.
            if (tempJob.Count < 30)
                tempJob.Push(job);
        }

        private void AddCancelJob(int key)
        {
            jobQueue.Enqueue(CreateJob(JobType.Cancel, key, null));
        }

        private void AddRegistJob(int key, LocalPush push)
        {
            // 밤에는 푸시 메세지를 발송하지 않는다.
            if (IsNight(push.Date))
                return;

            // Night-time pushes get no job at all, so nothing is stored or reserved for that key.
            jobQueue.Enqueue(CreateJob(JobType.Regist, key, push));
        }

        private bool IsNight(DateTime d)
        {
            // The window uses d's own date: after 22:10 or before 08:00 of that day. For example,
            // 22:10 exactly is not night because the comparison is strict, while 07:59 is.
            DateTime nightStart = new DateTime(d.Year, d.Month, d.Day, 22, 10, 0);
            if (nightStart < d)
                return true;

            DateTime nightEnd = new DateTime(d.Year, d.Month, d.Day, 8, 0, 0);
            if (d < nightEnd)
                return true;

            return false;
        }

        private void ConvertLocalPushData()
        {
            // Each old key/time pair becomes a LocalPush with only Date set. The old map is then
            // cleared and saved, so this conversion happens once.
            if (0 < BasicStorage.LocalPushTimes.Count)
            {
                foreach (var pair in BasicStorage.LocalPushTimes)
                    BasicStorage.LocalPushes.Add(pair.Key, new LocalPush() { Date = pair.Value });

                BasicStorage.LocalPushTimes.Clear();
                StorageModule.Save<BasicStorage>();
            }
        }

        [DevCommand("INAPP & TOY", "모든 푸시 메세지 테스트")]
        private IEnumerator AllPushMessageTest()
        {
            Debug.LogFormat("모든 푸시 메세지 테스트");

            // Dev tests schedule one day ahead using ids counted from 1, below the group keys.
            DateTime now = Now().AddDays(1);

            int idx = 1;
            // Only text keys containing "localpush_type" are sent, each 0.5 game seconds after the
            // previous one.
            foreach (var key in MT.Model.GameDB.TextTable.IdMap.Keys)
            {
                if (key.Contains("localpush_type"))
                {
                    string localize = MT.Model.I18N.GetText(key);
                    Debug.LogFormat("PUSH TEST {0} {1}", key, localize);
                    toyModule.ReserveLocalPush(idx++, localize, now);
                    yield return WaitFor.GameSeconds(0.5f);
                }
            }
        }

        [DevCommand("INAPP & TOY", "이모지 발송 테스트")]
        private IEnumerator EmojiPushTest()
        {
            Debug.LogFormat("이모지 발송 테스트");

            DateTime now = Now().AddDays(1);

            int idx = 1;
            foreach (var emoji in EMOJI)
            {
                Debug.LogFormat("EMOJI TEST {0} {1}", idx, emoji);
                toyModule.ReserveLocalPush(idx++, emoji, now);
                yield return WaitFor.GameSeconds(0.5f);
            }
        }

        [DevCommand("INAPP & TOY", "모든 로컬 푸시 취소")]
        private void CancelAllLocalPush()
        {
            toyModule.CancelAllLocalPush();

            // Storage is cleared as well, so a later ResetAllImpl has nothing to restore.
            BasicStorage.LocalPushes.Clear();
            StorageModule.Save<BasicStorage>();
        }

        [DevCommand("INAPP & TOY", "로컬 푸시 30초후 발송")]
        private void LocalPushTest()
        {
            // Works only in player builds; it reserves id 101 to fire after 30 seconds.
            if (false == UnityPlatform.IsPlayer)
                return;

            toyModule.ReserveLocalPush(101, "로컬 푸시 테스트입니다", new System.TimeSpan(0, 0, 30));
        }

        private void Execute()
        {
            // Before initialization jobs stay queued rather than being dropped.
            if (isPushInitialized == false)
                return;

            while (0 < jobQueue.Count)
            {
                var job = jobQueue.Dequeue();

                if (JobType.Cancel == job.JobType)
                {
                    CheckAndCancel(job.Key);
                    // The key joins the OS cancel batch even when it was not in storage.
                    cancelList.Add(job.Key);
                }
                else if (JobType.Regist == job.JobType)
                {
                    var noti = Regist(job.Key, job.Push);
                    if (noti != null)
                        notiList.Add(noti);
                }

                // Each job goes back to the pool once it has been handled.
                ReturnJob(job);
            }

            if (0 < cancelList.Count)
            {
                if (logging)
                {
                    string logText = "CANCEL LOCAL PUSH KEYS :";
                    cancelList.ForEach(x => { logText += " " + x; });
                    UnityEngine.Debug.Log(logText);
                }

                // Cancels are sent before reservations, so a key that was both cancelled and
                // registered in one Execute ends up reserved, as in UpdateTypeE.
                toyModule.CancelLocalPush(cancelList.ToArray());
                cancelList.Clear();
            }

            if (0 < notiList.Count)
            {
                if (logging)
                {
                    string logText = "REGIST LOCAL PUSH KEYS :";
                    notiList.ForEach(x => { logText += " " + x.notificationID; });
                    UnityEngine.Debug.Log(logText);
                }

                // The clone is handed to toyModule before notiList is cleared for the next
                // Execute.
                toyModule.ReserveLocalPush(notiList.Clone());
                notiList.Clear();
            }
        }

        private void ResetAllImpl()
        {
            DateTime now = Now();
            // Only pushes still in the future are requeued, and AddRegistJob drops any that fall
            // at night. Execute runs after the loop because Regist writes into LocalPushes, which
            // must not change while it is being enumerated.
            foreach (var kv in BasicStorage.LocalPushes)
            {
                if (now < kv.Value.Date)
                    AddRegistJob(kv.Key, kv.Value);
            }

            Execute();
        }

        private void Toggle()
        {
            if (Enabled)
                ResetAllImpl();
            else
                toyModule.CancelAllLocalPush();
        }

        private void ClearOldPushes()
        {
            if (BasicStorage.LocalPushVersion < CURRENT_LOCAL_PUSH_VERSION)
            {
                // Legacy cleanup cancels the first seven keys of A and B plus single keys. Execute
                // flushes these cancels immediately.
                Clear(TYPE_A, TYPE_A + 7);
                Clear(TYPE_B, TYPE_B + 7);
                Clear(TYPE_D);
                Clear(TYPE_E);
                Clear(6001);
                Clear(7001);
                Clear(8001);
                Execute();
            }

            // The version is written and saved on every UpdateAll, even when it is already
            // current.
            BasicStorage.LocalPushVersion = CURRENT_LOCAL_PUSH_VERSION;
            StorageModule.Save<BasicStorage>();
        }

        public class CheckDate : MessageBase { }
        public class ResetAll : MessageBase { }

        public enum JobType
        {
            Cancel,
            Regist
        }

        /// <summary>
        /// A pooled job record that Modify overwrites on reuse.
        /// </summary>
        public class Job
        {
            public JobType JobType;
            public int Key;
            public LocalPush Push;

            public Job(){}

            public void Modify(JobType jobType, int key, LocalPush push)
            {
                this.JobType = jobType;
                Key = key;
                Push = push;
            }
        }
    }
}
