/*
 * Plain holder of one user's account fields, with no methods. Unset strings stay null and numbers
 * stay zero.
 */
using System;

namespace WELVIVIK.Auth
{
	public class NXPToyUserInfo
	{
		public long npsn;
		public String name;
		public String email;
		public String birthDay;
		public String firstName;
		public String lastName;
		public String pictureUrl;
		public int age_range_max;
		public int age_range_min;
		public int gender;
		public int memType;
		public String subID;
		public String memID;
	}
}
