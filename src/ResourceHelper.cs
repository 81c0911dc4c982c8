using Newtonsoft.Json;

/// <summary>
/// Decodes the server's JSON replies. Lists are replaced rather than filled, because models such as
/// DailyFix load their lists from the database when read.
/// </summary>
public static class ResourceHelper
{
	private static readonly JsonSerializerSettings m_settings = new JsonSerializerSettings {
		ObjectCreationHandling = ObjectCreationHandling.Replace
	};

	public static T DecodeObject<T>(string json)
	{
		return JsonConvert.DeserializeObject<T>(json, m_settings);
	}
}
