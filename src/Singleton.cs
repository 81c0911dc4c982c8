using UnityEngine;

/// <summary>
/// Gives one live instance of T: the one already in the scene, else a new object holding it that
/// outlives scene changes.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T m_instance;

	public static T Instance
	{
		get
		{
			if (!m_instance)
			{
				m_instance = (T)FindObjectOfType(typeof(T));
				if (!m_instance)
				{
					GameObject go = new GameObject(typeof(T).Name);
					m_instance = go.AddComponent<T>();
					DontDestroyOnLoad(go);
				}
			}
			return m_instance;
		}
	}
}
