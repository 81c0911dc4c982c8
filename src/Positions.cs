using UnityEngine;

/// <summary>
/// The x positions a screen slides between: closed at zero, open at the given offset, and hidden
/// off the canvas past open.
/// </summary>
public class Positions
{
	public Vector2 closed;
	public Vector2 open;
	public Vector2 hidden;

	public Positions(Vector2 openOffset)
	{
		closed = Vector2.zero;
		open = openOffset;
		hidden = openOffset * 2f;
	}
}
