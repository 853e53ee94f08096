using System;

namespace Melvezo {
	// A helper class to wrap Melvezo.EditorLocalPrefs.
	// Since MelvezoEditor.dll can NOT  reference to the game module,
	// we need to wrap functions and reference from the game module.
	public class EditorLocalPrefsAccess {
		// Returns the key's prefix.
		public static string ProjectPrefix { get { return UnityPath.ProjectPathBase; } }

		// stores value and the key to the system.
		public static void SetBool( string key, bool value ) { return; }
		/// <summary>
		/// Setters store nothing, so a later Get never sees a value set here.
		/// </summary>
		public static void SetInt( string key, int value ) { return; }
		public static void SetFloat( string key, float value ) { return; }
		public static void SetString( string key, string value ) { return; }
		public static void SetDateTime( string key, DateTime value ) { return; }

		// returns value corresponding to the given key.
		public static bool GetBool( string key ) { return false; }
		/// <summary>
		/// Getters ignore the key: one-argument forms return false, 0, 0.0f, empty or
		/// DateTime.MinValue; the others return defValue.
		/// </summary>
		public static bool GetBool( string key, bool defValue ){ return defValue; }
		public static int GetInt( string key ) { return 0; }
		public static int GetInt( string key, int defValue ) { return defValue; }
		public static float GetFloat( string key ) { return 0.0f; }
		public static float GetFloat( string key, float defValue ) { return defValue; }
		public static string GetString( string key ) { return string.Empty; }
		public static string GetString( string key, string defValue ) { return defValue; }
		public static DateTime GetDateTime( string key ) { return DateTime.MinValue; }
		public static DateTime GetDateTime( string key, DateTime defValue ) { return defValue; }

		// Returns true if the key exists in the preferences.
		public static bool HasKey( string key ) { return false; }

		// Removes key and its corresponding value from the preferences.
		public static void DeleteKey( string key ) { return; }


		// to be used for EditorInitializer
		public static bool IsJobExecuted( string jobName, int version ) { return false; }
		/// <summary>
		/// Nothing is recorded and IsJobExecuted always returns false, so every job checked through
		/// these reads as not yet run.
		/// </summary>
		public static void SetJobDone( string jobName, int version ) { return; }
	}
}
