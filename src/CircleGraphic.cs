/*
 * Draws a pie-shaped fill as a fan of one-degree slices, with fillPercent from 0 to 1 setting how
 * many of 361 steps are emitted.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CircleGraphic : Graphic
{
	[Range (0, 1)]
	public float fillPercent=0;

	protected override void OnFillVBO(List<UIVertex> vbo)
	{
		Debug.Log ("Fill");
		float radius = -rectTransform.pivot.x* Mathf.Min(rectTransform.rect.height, rectTransform.rect.width);
		vbo.Clear ();
		
		int subDivisions = 360;
		UIVertex vt = UIVertex.simpleVert;
		
		
		Vector2 start = Vector2.zero;
		
		// Each step adds four vertices: last rim point, new rim point and the centre twice; e.g.
		// fillPercent 0.5 gives 180 steps.
		int numSub = (int)((subDivisions+1) * fillPercent);
		for(int i = 0; i < numSub; i++){
			
			float angle = Mathf.PI - (Mathf.Deg2Rad *i) - Mathf.PI/2;
			
			float cos = Mathf.Cos (angle);
			float sin = Mathf.Sin (angle);
			
			vt.color = color;
			vt.position = start;
			vbo.Add (vt);
			
			//outside
			
			start = new Vector2(radius *cos, radius * sin);
			vt.position = start;
			vbo.Add (vt);
			
			vt.position = Vector2.zero;
			vbo.Add(vt);
			vbo.Add(vt);
		}
	}
	
}
