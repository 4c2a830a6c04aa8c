/*
 * Widens an object's local x position by the camera aspect relative to 4:3, keeping its left edge,
 * right edge or centre in place depending on the alignment.
 */
using UnityEngine;

public class TBAlignable : MonoBehaviour 
{
	public enum Alignment 
	{
		Left,
		Right,
		Center
	}
	
	/// <summary>
	/// Largest half-size per axis over all child renderer bounds.
	/// </summary>
	Vector3 rendererOffset = new Vector3();
	public Alignment alignment = Alignment.Center;
	
	void Start()
	{
		UpdateRendererOffset();
		AdjustObjectForAspect(this,alignment);
	}
	
	private void UpdateRendererOffset()
	{
		rendererOffset.x = 0;
		rendererOffset.y = 0;
		rendererOffset.z = 0;
		Renderer[] rArray = GetComponentsInChildren<Renderer>();
		
		foreach (Renderer r in rArray)
		{
			rendererOffset.x = Mathf.Max(rendererOffset.x,r.bounds.extents.x);
			rendererOffset.y = Mathf.Max(rendererOffset.y,r.bounds.extents.y);
			rendererOffset.z = Mathf.Max(rendererOffset.z,r.bounds.extents.z);
		}
	}
	
	/// <summary>
	/// At 16:9 the factor is 1.777×0.75 ≈ 1.333. For Left with x=3 and extent 1: 2×1.333+1 ≈ 3.667,
	/// so the left edge moves from 2 to 2.667. Only x is scaled, so y and z come back unchanged.
	/// </summary>
	public static void AdjustObjectForAspect(TBAlignable obj, Alignment alignment)
	{
		Vector3 p = obj.transform.localPosition;
		
		if (alignment == Alignment.Left)
		{
			p -= obj.rendererOffset;
		}
		else if (alignment == Alignment.Right)
		{
			p += obj.rendererOffset;
		}

		p.x *= Camera.mainCamera.aspect*.75f;
		
		if (alignment == Alignment.Left)
		{
			p += obj.rendererOffset;
		}
		else if (alignment == Alignment.Right)
		{
			p -= obj.rendererOffset;
		}
		
		obj.transform.localPosition = p;
	}
}
