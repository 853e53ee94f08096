/*
 * Describes a permission request screen: a title, a caution text, two visibility flags that
 * default to true, and permissions stored by name. ToString writes them as JSON, with the
 * permission map under the key requestPermissionsHashMap.
 */
using System;
using System.Collections.Generic;

namespace WELVIVIK
{
	public class NXPRequestPermissionInfo
	{
		private String title = null;
		private String cautionText = null;
		private Boolean visiblePrefix = true;
		private Boolean visibleImage = true;
		private Dictionary<String, NXPPermission> requestPermissionList = new Dictionary<String, NXPPermission>();

		public String Title {
			get {
				return title;
			}
			set {
				title = value;
			}
		}

		public String CautionText {
			get {
				return cautionText;
			}
			set {
				cautionText = value;
			}
		}

		public Boolean VisiblePrefix {
			get {
				return visiblePrefix;
			}
			set {
				visiblePrefix = value;
			}
		}

		public Boolean VisibleImage {
			get {
				return visibleImage;
			}
			set {
				visibleImage = value;
			}
		}

		/// <summary>
		/// The shorter overloads pass option 0 and a null description.
		/// </summary>
		public void AddPermission(String name) {
			AddPermission(name, 0, null);
		}

		public void AddPermission(String name, int option) {
			AddPermission(name, option, null);
		}
		
		public void AddPermission(String name, int option, String description) {
			// Adding a name that is already present replaces the earlier permission instead of
			// throwing from Dictionary.Add.
			if (requestPermissionList.ContainsKey(name)) {
				requestPermissionList.Remove(name);
			}

			NXPPermission permission = new NXPPermission();
			permission.Name = name;
			permission.Option = option;
			permission.Description = description;
			requestPermissionList.Add(name, permission);
		}

		public override string ToString()
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			b.append("title", title)
				.append("cautionText", cautionText)
				.append("visiblePrefix", visiblePrefix)
				.append("visibleImage", visibleImage)
				.append("requestPermissionsHashMap", requestPermissionList);
			return b.ToString();
		}
	}
}
