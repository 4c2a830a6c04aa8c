/*
 * Inspector data for one shelf slot: prefab resource names cycled on each grab, scale overrides,
 * the icon's atlas cell, and the starting stock.
 */
using UnityEngine;

public class TBShelfItemConfig : MonoBehaviour {
	
	public string[] prefabName;
	public bool useCustomScale;
	public float[] customScaleArray;
	public bool useCustomYScale;
	
	
	public float customScale = 1f;
	public float customYScale = 1f;
	
	public int IconIndexX;
	public int IconIndexY;
	public int amountInShelf = 2;
	public Vector3 position;
	public Quaternion rotation;
}
