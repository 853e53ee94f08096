/*
 * Bit flags for menu buttons, with Bottom, Right and Left composites built as unions of single
 * bits.
 */
using System;

namespace MT {
    [Flags]
    public enum MenuType {
        None = 0,
        GameSetting = 1 << 0,
        StoryQuest = 1 << 1,
        WorldMap = 1 << 2,
        Wardrobe = 1 << 3,
        PlayStage = 1 << 4,
        FriendsHeart = 1 << 5,
        OfferGroup = 1 << 6,
        LimitedCostume = 1 << 8,
        NonstopEvent = 1 << 9,
        NonstopEventInfo = 1 << 10,
        PlayRepeatStage = 1 << 11,
        PlayNonstopEvent = 1 << 12,
        Back = 1 << 13,
        ButterflyCollectingEvent = 1 << 15,
        Offerwall = 1 << 16,
        TicketMachine = 1 << 17,
        
        /// <summary>
        /// Bottom is 2|4|8|16|2048 = 2078, Right is 32|64|256|65536 = 65888, and Left is
        /// 512|32768|131072 = 164352.
        /// </summary>
        Bottom = StoryQuest | WorldMap | Wardrobe | PlayStage | PlayRepeatStage,
        Right = FriendsHeart | OfferGroup | LimitedCostume | Offerwall,
        Left = NonstopEvent | ButterflyCollectingEvent | TicketMachine,
        /// <summary>
        /// Default is 1|2078|65888|164352 = 232319, the number MenuDepth.Default holds.
        /// </summary>
        Default = GameSetting | Bottom | Right | Left,

        /// <summary>
        /// This is 1|1024|4096|8192 = 13313, matching MenuDepth.NonstopEvent; All comes to 245631
        /// because the shared GameSetting bit counts once.
        /// </summary>
        NonstopEventDefault = GameSetting | NonstopEventInfo | PlayNonstopEvent | Back,
        All = Default | NonstopEventDefault,
    }
}
