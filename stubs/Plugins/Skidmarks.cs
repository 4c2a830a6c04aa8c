// Stand-in for the skidmarks plug-in: keeps the marks sliding wheels leave and their opacity.
using System.Collections.Generic;
using UnityEngine;

public class Skidmarks : MonoBehaviour
{
	const int maxMarks = 1024;
	public List<Vector3> marks = new List<Vector3>();
	public float alpha = 1f;

	public void AddSkidMark(Vector3 position)
	{
		if (marks.Count >= maxMarks) marks.RemoveAt(0);
		marks.Add(position);
	}
	public void FadeAllMarks(float alpha) { this.alpha = alpha; }
	public void Empty() { marks.Clear(); alpha = 1f; }
}
