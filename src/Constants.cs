using UnityEngine;

/// <summary>
/// Shared paths; every cached file lives under the app's persistent data folder.
/// </summary>
public static class Constants
{
	public static string dataPath
	{
		get
		{
			return Application.persistentDataPath;
		}
	}
}
