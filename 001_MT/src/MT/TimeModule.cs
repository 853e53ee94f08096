/*
 * Keeps a game clock anchored to a reference time and advances it by elapsed system uptime, not
 * the device clock. The anchor is server UTC when the server connection opens, or device UTC when
 * batch mode starts. Initialized is sent only on the first anchor; later anchors just refresh the
 * base. The static Now and UtcNow fall back to device time when the module is not registered.
 */
using UnityEngine;
using Melvezo;
using System;

namespace MT
{
    public class TimeModule : Module
    {
        public class Initialized : MessageBase { }

        public bool IsInitialized { get; private set; }

        DateTime baseTime;
        ulong baseUptime;

        public DateTime ClockTime
        {
            get
            {
                if (IsInitialized)
                    return baseTime.ToLocalTime().ToClockTime() + GetTimeSpan();

                Debug.LogError("TimeModule not initialized!!!");
                // Before the first anchor, reads log an error and fall back to device time.
                return DateTime.Now.ToClockTime();
            }
        }

        public DateTime UniversalTime
        {
            get
            {
                if (IsInitialized)
                    return baseTime + GetTimeSpan();

                Debug.LogError("TimeModule not initialized!!!");
                return DateTime.UtcNow;
            }
        }

        public override void OnUnregistering()
        {
            // Clearing the flag means Initialized is sent again on the next anchor after
            // re-registering.
            IsInitialized = false;
        }

        [Handler]
        void Hanler(ServerModule.Opened msg)
        {
            baseTime = SyncResources.ServerTimeUtc;
            baseUptime = DeviceUptime.GetSystemUptime();
            if (false == IsInitialized)
            {
                IsInitialized = true;
                new Initialized().Dispatch();
            }
        }

        [Handler]
        void Handler(Scouter.BatchModeStarted msg)
        {
            baseTime = DateTime.UtcNow;
            baseUptime = DeviceUptime.GetSystemUptime();
            if (false == IsInitialized)
            {
                IsInitialized = true;
                new Initialized().Dispatch();
            }
        }

        public static DateTime Now()
        {
            var module = GameSystem.FindModule<TimeModule>();
            if (module != null)
                return module.ClockTime;

            return DateTime.Now.ToClockTime();
        }

        public static DateTime UtcNow()
        {
            var module = GameSystem.FindModule<TimeModule>();
            if (module != null)
                return module.UniversalTime;

            return DateTime.UtcNow;
        }

        private TimeSpan GetTimeSpan()
        {
            // The uptime difference is multiplied by 10000 ticks, so it is treated as
            // milliseconds: a difference of 1500 gives 15,000,000 ticks, which is 1.5 seconds.
            return new TimeSpan((long)(DeviceUptime.GetSystemUptime() - baseUptime) * 10000);
        }
    }
}
