/*
 * Holds login-related SDK options and moves them to and from JSON text. The two switches are
 * tri-state enums whose NOT_INITIALIZED value marks an option never set. The public getters treat
 * that state and DISABLED alike as false, while the setters can only store ENABLED or DISABLED.
 * FromJson builds an instance from a JSON string one key at a time, and ToString writes the same
 * three keys back out as a JSON object with enums as their int values.
 */
using System;
using System.Collections.Generic;
using WELVIVIK;
using SimpleJSON;
using System.Text;

namespace WELVIVIK
{
	public class NPOptions
	{
		public enum GoogleSignInInsteadOfGcidLoginOption {
			NOT_INITIALIZED = -1,
			DISABLED = 0,
			ENABLED = 1
		}

		public enum NgsmOption {
			NOT_INITIALIZED = -1,
			DISABLED = 0,
			ENABLED = 1
		}

		/// <summary>
		/// Null until assigned; FromJson sets it to a fresh list, possibly empty, once the array
		/// has been read.
		/// </summary>
		private List<NPLoginType> defaultLoginTypeList;

		private GoogleSignInInsteadOfGcidLoginOption googleSignInInsteadOfGcidLogin;

		private NgsmOption useNgsm;

		public NPOptions() {
			defaultLoginTypeList = null;
			googleSignInInsteadOfGcidLogin = GoogleSignInInsteadOfGcidLoginOption.NOT_INITIALIZED;
			useNgsm = NgsmOption.NOT_INITIALIZED;
		}

		public List<NPLoginType> DefaultLoginTypeList {
			get {
				return defaultLoginTypeList;
			}
			set {
				defaultLoginTypeList = value;
			}
		}

		/// <summary>
		/// True only for ENABLED, so an option left NOT_INITIALIZED reads the same as DISABLED.
		/// </summary>
		public bool isGoogleSignInInsteadOfGcidLogin() {
			if (googleSignInInsteadOfGcidLogin != GoogleSignInInsteadOfGcidLoginOption.ENABLED) {
				return false;
			}

			return true;
		}

		public void setGoogleSignInInsteadOfGcidLogin(bool enable) {
			if (enable)
				googleSignInInsteadOfGcidLogin = GoogleSignInInsteadOfGcidLoginOption.ENABLED;
			else
				googleSignInInsteadOfGcidLogin = GoogleSignInInsteadOfGcidLoginOption.DISABLED; 
		}

		/// <summary>
		/// Same rule as the Google sign-in getter: NOT_INITIALIZED and DISABLED both give false.
		/// </summary>
		public bool isNgsmEnabled() {
			if (useNgsm != NgsmOption.ENABLED) {
				return false;
			}

			return true;
		}

		public void setNgsmEnabled(bool enable) {
			if (enable)
				useNgsm = NgsmOption.ENABLED;
			else
				useNgsm = NgsmOption.DISABLED; 
		}

		/// <summary>
		/// Builds the JSON by hand, e.g.
		/// {"googleSignInInsteadOfGcidLogin":-1,"useNgsm":1,"defaultLoginTypeList":[2,5]}; a null
		/// list is written as [] so all three keys are always present.
		/// </summary>
		public override String ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("{");
			builder.Append("\"").Append("googleSignInInsteadOfGcidLogin").Append("\"").Append(":").Append(
				Convert.ToInt32(googleSignInInsteadOfGcidLogin)).Append(",");
			builder.Append("\"").Append("useNgsm").Append("\"").Append(":").Append(Convert.ToInt32(useNgsm)).Append(",");
			builder.Append("\"").Append("defaultLoginTypeList").Append("\"").Append(":");
			if (defaultLoginTypeList == null) {
				builder.Append("[]");
			} else {
				builder.Append("[");
				bool isFirst = true;
				foreach (NPLoginType loginType in defaultLoginTypeList) {
					if (isFirst) {
						isFirst = false;
						builder.Append(Convert.ToString((int)loginType));
					} else {
						builder.Append(",").Append(Convert.ToString((int)loginType));
					}
				}
				builder.Append("]");
			}
			builder.Append("}");
			return builder.ToString();
		}

		internal static NPOptions FromJson(String jsonRaw) {
			NPAccount.ToyDebugLog("getOptions jsonRaw:"+jsonRaw);

			NPOptions options = new NPOptions();
			JSONNode jsonObj = JSON.Parse(jsonRaw);
			// Unparsable text gives an instance with every option still at its constructor
			// default.
			if (jsonObj == null) {
				return options;
			}

			// Each key is read in its own try block, so a failure on one still lets the others be
			// parsed.
			try 
			{
				NPAccount.ToyDebugLog("googleSignInInsteadOfGcidLogin:["+(String)jsonObj["googleSignInInsteadOfGcidLogin"]+"]");
				int parse;
				if (Int32.TryParse((String)jsonObj["googleSignInInsteadOfGcidLogin"], out parse)) {
					// Only 1 enables; any other integer, such as 0 or 2, disables, and a value
					// that is not an integer leaves the option NOT_INITIALIZED.
					bool enable = (parse == 1) ? true:false;
					options.setGoogleSignInInsteadOfGcidLogin(enable);
				}
			} 
			catch (Exception e) 
			{
				NPAccount.ToyDebugLog("JsonToObject Exception:"+e.ToString());
			}

			try 
			{
				NPAccount.ToyDebugLog("useNgsm:["+(String)jsonObj["useNgsm"]+"]");
				int parse;
				if (Int32.TryParse((String)jsonObj["useNgsm"], out parse)) {
					bool enable = (parse == 1) ? true:false;
					options.setNgsmEnabled(enable);
				}
			} 
			catch (Exception e) 
			{
				NPAccount.ToyDebugLog("JsonToObject Exception:"+e.ToString());
			}

			try {
				List<NPLoginType> loginTypeList = new List<NPLoginType>();
				// If this cast or the loop throws, the catch leaves DefaultLoginTypeList null;
				// items that do not parse as integers are skipped with a log line instead.
				JSONArray jsonList = (JSONArray)jsonObj["defaultLoginTypeList"];
				NPAccount.ToyDebugLog("jsonList:"+jsonList.ToString());
				for (int i=0; i<jsonList.Count; i++) {
					int loginType;
					if (Int32.TryParse((String)jsonList[i], out loginType)) {
						loginTypeList.Add((NPLoginType)loginType);
					} else {
						NPAccount.ToyDebugLog("item type is not int");
					}
				}
				options.DefaultLoginTypeList = loginTypeList;
			} catch (Exception e) {
				NPAccount.ToyDebugLog("JsonToObject Exception:"+e.ToString());
			}

			return options;
		}
	}
}
