/*
 * One push policy: a key fixed at construction, an on/off flag that is the only settable member,
 * and a name that both constructors set to an empty string.
 */
using System;

namespace WELVIVIK
{
	public class NXPPushPolicy : NXPObject
	{
		private String key; // push policy key
		private bool enable; // push policy enabled flag
		private String name;
	
		public NXPPushPolicy()
		{
			key = "";
			enable = false;
			name = "";
		}
		
		public NXPPushPolicy(String key, bool enable)
		{
			this.key = key;
			this.enable = enable;
			this.name = "";
		}
	
		public String Key
		{
			get
			{
				return key;
			}
		}
		
		public bool Enable
		{
			get
			{
				return enable;
			}
			set
			{
				enable = value;
			}
		}
		
		public override string ToString()
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			b.append("key", key)
				.append("enable", enable)
				.append("name", name);
			return b.ToString();
		}
		
		public String Name
		{
			get {return name;}
		}
	}
}
