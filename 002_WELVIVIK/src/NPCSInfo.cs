/*
 * Key-value strings kept in a dictionary, where adding an existing key replaces its value.
 * ToString writes them as one flat JSON object with quoted values, or {} when the dictionary is
 * empty.
 */
using System;
using System.Collections.Generic;

namespace WELVIVIK
{
	// customer service information sent with the help center and plate
	public class NPCSInfo
	{
		private Dictionary<String, String> info = new Dictionary<String, String>();

		public void AddOrUpdate(String key, String value)
		{
			info[key] = value;
		}

		public void Clear()
		{
			info.Clear();
		}

		public override String ToString()
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			foreach (KeyValuePair<String, String> pair in info)
				b.append(pair.Key, pair.Value);
			return b.ToString();
		}
	}
}
