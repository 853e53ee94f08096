/*
 * Tile animation states; Nothing is 0, so an unset value reads as Nothing, and Crack is 17.
 */
namespace MT {
    public enum TileAnimationType {
        Nothing,
        Idle,
        BombIdle,
        Swap,
        SwapFail,
        MoveFail,
        Landing,
        Recommending,
        Relocating,
        PopIn,
        FadeOut,
        FocusOut,
        BounceOut,
        BombOut,
        Tremble,
        Breakout,
        BeforeExplosion,
        Crack,
    }
}
