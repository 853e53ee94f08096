/*
 * User record kinds: None is 0, then nine actions numbered 1 to 9.
 */
namespace MT {
    public enum UserRecordType {
        None,
        ClearEpisode,
        ClearLevel,
        GetAttendanceReward,
        UseCoin,
        UseButterfly,
        ConnectFacebook,
        SendHeart,
        ShareSnapshot,
        WatchAdvertisement,
    }
}
