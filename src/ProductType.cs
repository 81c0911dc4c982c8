/*
 * String constants naming three product kinds: pdf, program and video.
 */
using UnityEngine;

public static class ProductType
{
	public const string PDF = "pdf";
	public const string PROGRAM = "program";
	public const string VIDEO = "video";
}
