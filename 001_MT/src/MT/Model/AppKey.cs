/*
 * Gathers the identifiers the app passes to ad, push, achievement and leaderboard services, plus
 * its bundle id and product name, into one static class that other code reads by name.
 */
namespace MT.Model
{
	public static class AppKey
	{
		/// <summary>
		/// A const string is copied into the code that reads it at compile time, so a change here
		/// takes effect only after that code is rebuilt.
		/// </summary>
		public const string ADMOB_APP_ID					= "YOUR_ADMOB_APP_ID";
		public const string TEST_REWARD_AD_UNIT_ID			= "ca-app-pub-3940256099942544/5224354917";
		public const string TEST_INTERSTITIAL_AD_UNIT_ID	= "ca-app-pub-3940256099942544/1033173712";
		public const string TIER1_AD_UNIT_ID				= "YOUR_TIER1_AD_UNIT_ID";
		public const string TIER2_AD_UNIT_ID				= "YOUR_TIER2_AD_UNIT_ID";
		public const string TIER3_AD_UNIT_ID				= "YOUR_TIER3_AD_UNIT_ID";
		public const string INTERSTITIAL_AD_UNIT_ID			= "YOUR_INTERSTITIAL_AD_UNIT_ID";
		public const string PUSH_PUSH_SENDER_ID				= "YOUR_PUSH_SENDER_ID";
		public const string ACHIEVEMENT_STAGE_1_CLEAR		= "YOUR_ACHIEVEMENT_STAGE_1_CLEAR_ID";
		public const string ACHIEVEMENT_STAGE_13_CLEAR		= "YOUR_ACHIEVEMENT_STAGE_13_CLEAR_ID";
		public const string ACHIEVEMENT_STAGE_31_CLEAR		= "YOUR_ACHIEVEMENT_STAGE_31_CLEAR_ID";
		public const string ACHIEVEMENT_STAGE_35_CLEAR		= "YOUR_ACHIEVEMENT_STAGE_35_CLEAR_ID";
		public const string ACHIEVEMENT_ZONE_1_CLEAR		= "YOUR_ACHIEVEMENT_ZONE_1_CLEAR_ID";
		public const string ACHIEVEMENT_ZONE_2_CLEAR		= "YOUR_ACHIEVEMENT_ZONE_2_CLEAR_ID";
		public const string ACHIEVEMENT_ZONE_3_CLEAR		= "YOUR_ACHIEVEMENT_ZONE_3_CLEAR_ID";
		public const string ACHIEVEMENT_ZONE_4_CLEAR		= "YOUR_ACHIEVEMENT_ZONE_4_CLEAR_ID";
		public const string ACHIEVEMENT_UNLOCK_CHAMPION		= "YOUR_ACHIEVEMENT_UNLOCK_CHAMPION_ID";
		public const string ACHIEVEMENT_UNLOCK_EDITOR		= "YOUR_ACHIEVEMENT_UNLOCK_EDITOR_ID";
		public const string ACHIEVEMENT_UNLOCK_CLASSIC		= "YOUR_ACHIEVEMENT_UNLOCK_CLASSIC_ID";
		public const string ACHIEVEMENT_UNLOCK_ALL_CHARACTER= "YOUR_ACHIEVEMENT_UNLOCK_ALL_CHARACTER_ID";
		public const string ACHIEVEMENT_PUBLISH_MAP			= "YOUR_ACHIEVEMENT_PUBLISH_MAP_ID";
		public const string ACHIEVEMENT_PLAY_RANDOM_STAGE	= "YOUR_ACHIEVEMENT_PLAY_RANDOM_STAGE_ID";
		public const string LEADERBOARD_TOTAL_SCORE			= "YOUR_LEADERBOARD_TOTAL_SCORE_ID";
		public const string BUNDLE_ID						= "com.example.studio.runwaystory";
		public const string PRODUCT_NAME					= "Runway Story";

		/// <summary>
		/// This getter has no backing field, so every read returns null and any caller must handle
		/// a null value.
		/// </summary>
		public static string AdminSecret { get { return null; } }
		/// <summary>
		/// Unlike the constants above, this is a writable static field, so code can reassign it at
		/// run time and readers get the current value, not a compiled-in copy.
		/// </summary>
		public static string ServerSignPostUrl				= "https://cdn.example/MT/SignPost/Server";

	}
}
