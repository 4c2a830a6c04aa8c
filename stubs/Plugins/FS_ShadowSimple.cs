// Stand-in for the blob shadow plug-in: a shadow that is static until made dynamic (nothing is drawn).
using UnityEngine;

public class FS_ShadowSimple : MonoBehaviour
{
	public bool isStatic = true;

	public void BecomeDynamic() { isStatic = false; }
}
