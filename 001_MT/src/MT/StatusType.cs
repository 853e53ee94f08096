/*
 * Status bar flags; Default is 1|2|4 = 7, NonstopEventDefault is 1|16|32 = 49, and All is 63 with
 * every bit set.
 */
using System;
using UnityEngine;

namespace MT {
    [Flags]
    public enum StatusType {
        None = 0,
        Coin = 1 << 0,
        Star = 1 << 1,
        Heart = 1 << 2,
        EventTicket = 1 << 3,
        EventTime = 1 << 4,
        BatteryPack = 1 << 5,

        Default = Coin | Star | Heart,
        NonstopEventDefault = Coin | EventTime | BatteryPack,
        All = Coin | Star | Heart | EventTicket | EventTime | BatteryPack,
    }
}
