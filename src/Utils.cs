using UnityEngine.UI;

public static class Utils
{
	/// <summary>
	/// Shows a number of seconds as minutes in one label and two-digit seconds in the other, e.g.
	/// 75 gives "1" and "15".
	/// </summary>
	public static void setToMinutes(int seconds, Text minutesText, Text secondsText)
	{
		if (seconds < 0) {
			seconds = 0;
		}
		minutesText.text = (seconds / 60).ToString();
		secondsText.text = (seconds % 60).ToString("00");
	}
}
