/*
 * Static helpers for scene hierarchy checks and tolerance-based comparisons.
 */
using System;
using UnityEngine;

public class TBUtilities
{
	public TBUtilities()
	{
	}
	
	/// <summary>
	/// Walks up from the collider's transform through its parents; true when go's transform is
	/// reached, including the collider sitting on go itself, false for a null go or at the root.
	/// </summary>
	public static bool GameObjectContainsCollider(GameObject go, Collider c)
	{
		if (go == null)
		{
			return false;
		}
		
		Transform t = c.transform;
		while (go.transform != t)
		{
			t = t.parent;
			if (t == null)
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Checks obj itself first, then each ancestor by recursion up to the root.
	/// </summary>
	public static bool HasAncestorWithTag(GameObject obj, String tagName)
	{
		if (obj.CompareTag(tagName))
		{
			return true;
		}
		Transform parent = obj.transform.parent;
		if (parent != null)
		{
			return HasAncestorWithTag(parent.gameObject, tagName);
		}
		return false;
	}

	/// <summary>
	/// Looks the component up by type name; a found component converts to true.
	/// </summary>
	public static bool HasAncestorWithComponent(GameObject obj, String cname)
	{
		if (obj.GetComponent(cname))
		{
			return true;
		}
		Transform parent = obj.transform.parent;
		if (parent != null)
		{
			return HasAncestorWithComponent(parent.gameObject, cname);
		}
		return false;
	}
	
	/// <summary>
	/// Strict less-than, so with the default 0.01 a difference of exactly 0.01 is not equal.
	/// </summary>
	public static bool ApproxEqual(float f1, float f2, float threshold = 0.01f)
	{
		return Mathf.Abs(f1 - f2) < threshold;		
	}

	/// <summary>
	/// Compares each axis separately instead of using distance, so (0.009, 0.009, 0.009) apart
	/// still counts as equal.
	/// </summary>
	public static bool ApproxEqual(Vector3 vec1, Vector3 vec2, float threshold = 0.01f)
	{
		return Mathf.Abs(vec1.x - vec2.x) < threshold
			&&
			Mathf.Abs(vec1.y - vec2.y) < threshold
			&&
			Mathf.Abs(vec1.z - vec2.z) < threshold;
	}
	
	/// <summary>
	/// Compares the four components, so q and -q, which encode the same rotation, do not compare
	/// equal.
	/// </summary>
	public static bool ApproxEqual(Quaternion quat1, Quaternion quat2, float threshold = 0.01f)
	{
		return Mathf.Abs(quat1.w - quat2.w) < threshold
			&&
			Mathf.Abs(quat1.x - quat2.x) < threshold
			&&
			Mathf.Abs(quat1.y - quat2.y) < threshold
			&&
			Mathf.Abs(quat1.z - quat2.z) < threshold;
	}
}
