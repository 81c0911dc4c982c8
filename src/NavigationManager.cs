/*
 * Plain singleton holding navigation and canvas references. It is created once at type
 * initialisation, and its private constructor blocks other instances.
 */
using UnityEngine;

public class NavigationManager
{
	public NavigationController navigationController;
	
	public Canvas canvas;
	public RectTransform canvasRectTransform;
	
	private NavigationManager() {}

	private static readonly NavigationManager m_sharedManager = new NavigationManager();
	
	public static NavigationManager sharedManager {
		get {
			return m_sharedManager;
		}
	}
}
