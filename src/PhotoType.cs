/*
 * Three photo kinds: FRONT is 0, FRONT_AND_SIDE 1, SIDE 2.
 */
using UnityEngine;

public enum PhotoType
{
	FRONT = 0,
	FRONT_AND_SIDE,
	SIDE
}
