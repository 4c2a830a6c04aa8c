/*
 * Names physics layer numbers as an enum; Ground's shift expression evaluates to 8.
 */
using UnityEngine;

public class TBConstants
{
	public enum Layers
	{
		Default = 0,
		TransparentFX = 1,
		IgnoreRaycast = 2,
		Water = 4,
		Ground = 1 << 3,
		GUIObject = 9,
		IgnoreProjectors = 10,
		PaintLayer = 11,
		TopWall = 15,
		GUISecondary = 16
	}
}
