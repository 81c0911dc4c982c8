/*
 * Holds a Facebook user profile as public string fields; the constructor leaves each null.
 */
namespace ZaltaZa
{
	public class FacebookUserInfo {
		public string id;
		public string birthday;
		public string email;
		public string first_name;
		public string gender;
		public string last_name;
		public string link;
		public string locale;
		public string middle_name;
		public string name;
		public string timezone;
		public string updated_time;
		public string verified;

		public FacebookUserInfo()
		{
			
		}
	}
}
