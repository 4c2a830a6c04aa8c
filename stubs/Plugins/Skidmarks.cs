// Stand-in for the skidmarks plug-in: nothing is drawn, so there are no marks to fade or empty.
using UnityEngine;

public class Skidmarks : MonoBehaviour
{
	public void FadeAllMarks(float alpha) {}
	public void Empty() {}
}
