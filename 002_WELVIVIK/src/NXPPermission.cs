/*
 * Holds one permission request's name, option and description; the properties are write-only, so
 * the values can only be read back through the JSON text that ToString builds.
 */
using System;

namespace WELVIVIK
{
	public class NXPPermission
	{
		private int option;
		private String name;
		private String description;

		public int Option {
			set {
				option = value;
			}
		}

		public String Name {
			set {
				name = value;
			}
		}

		public String Description {
			set {
				description = value;
			}
		}

		public override string ToString()
		{
			NXPJSONStringBuilder b = new NXPJSONStringBuilder();
			b.append("name", name)
				.append("option", option)
				.append("description", description);
			return b.ToString();
		}
	}
}
