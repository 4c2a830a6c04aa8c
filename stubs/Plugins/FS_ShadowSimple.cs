// Stand-in for the blob shadow plug-in: nothing is drawn, so making the shadow dynamic changes nothing.
using UnityEngine;

public class FS_ShadowSimple : MonoBehaviour
{
	public void BecomeDynamic() {}
}
