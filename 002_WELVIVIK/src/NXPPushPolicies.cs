/*
 * Keeps push notification policies: an ad policy and a night policy under fixed keys, plus game
 * policies keyed by string, and serializes them all through ToString.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace WELVIVIK
{
	public class NXPPushPolicies : NXPObject
	{
		private const string AD_PUSH_KEY = "1";
		private const string NIGHT_PUSH_KEY = "2";

		/// <summary>
		/// Both stay null until the matching SetEnable call, so their getters return null before
		/// that.
		/// </summary>
		private NXPPushPolicy adPolicy;
		private NXPPushPolicy nightPolicy;
		
		private Dictionary<String, NXPPushPolicy> gamePolicies;

		public NXPPushPolicies()
		{
			gamePolicies = new Dictionary<String, NXPPushPolicy>();
		}

		/// <summary>
		/// Updates the existing policy in place, or creates it with AD_PUSH_KEY on first use; the
		/// night setter works the same way with NIGHT_PUSH_KEY.
		/// </summary>
		public void SetEnableAdPolicy(bool enable)
		{
			if (adPolicy != null)
			{
				adPolicy.Enable = enable;
				return;
			}
			
			adPolicy = new NXPPushPolicy(AD_PUSH_KEY, enable);
		}
		
		public void SetEnableNightPolicy(bool enable)
		{
			if (nightPolicy != null)
			{
				nightPolicy.Enable = enable;
				return;
			}

			nightPolicy = new NXPPushPolicy(NIGHT_PUSH_KEY, enable);
		}

		public NXPPushPolicy GetAdPolicy()
		{
			return adPolicy;
		}
		
		public NXPPushPolicy GetNightPolicy()
		{
			return nightPolicy;
		}
		
		
		public NXPPushPolicy GetGamePolicy(String key)
		{
			if (gamePolicies.ContainsKey(key))
			{
				return gamePolicies[key];				
			}
			
			return null;
		}
				
		public ReadOnlyCollection<NXPPushPolicy> GetGamePolicyList()
		{
			// Copies the values into a new list, so later changes to the dictionary do not change
			// the returned collection, though the policy objects themselves are shared.
			List<NXPPushPolicy> gamePolicyList = new List<NXPPushPolicy>(gamePolicies.Values);
			
			return gamePolicyList.AsReadOnly();	
		}

		/// <summary>
		/// Same update-or-create rule as the ad policy, keyed by the caller's key.
		/// </summary>
		public void SetGamePolicyEnable(String key, bool enable)
		{
			if (gamePolicies.ContainsKey(key))
			{
				gamePolicies[key].Enable = enable;
				return;
			}
			
			gamePolicies[key] = new NXPPushPolicy(key, enable);
		}

		public override string ToString()
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			b.append("adPolicy", adPolicy)
				.append("nightPolicy", nightPolicy)
				.append("gamePolicies", gamePolicies);
			return b.ToString();
		}
	}
}
