/*
 * Attaches an item's TBItemConfig and TBHoming reference to a scene object.
 */
using UnityEngine;

public class TBItemConfigHolder : MonoBehaviour {

    public TBItemConfig itemConfig;
    public TBHoming homing;
}
