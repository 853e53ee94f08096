/*
 * Per-stage flags over bits 0 to 12, combined with |; for example, InfinityEraser | InfinityHammer
 * is 64 | 256 = 320.
 */
using System;

namespace MT {
    [Flags]
    public enum StageSpecialty {
        None = 0,
        DisableDifficultyController = 1 << 0,
        DisableDifficultyAdjustRule = 1 << 1,
        EnableDifficultyLevelBoost = 1 << 2,
        BoosterNotAvailable = 1 << 3,
        DifficultLevel = 1 << 4,
        IgnoreGiftBox = 1 << 5,
        InfinityEraser = 1 << 6,
        InfinityScissors = 1 << 7,
        InfinityHammer = 1 << 8,
        /// <summary>
        /// FixSelectJamie and FixSelectJerome are separate bits, so both can be set at once.
        /// </summary>
        FixSelectJamie = 1 << 9,
        FixSelectJerome = 1 << 10,
        EnableDifficultyLevelBoost2 = 1 << 11,
        AlwaysDifficultyLevelDown = 1 << 12,
    }
}
