/*
 * Builds shelf slots from itemConfigs. For each config it instantiates the shelf item resource
 * under the holder and assigns the config. It registers every prefab name with the active editor
 * so instances can find their slot, and lays the slots along local x.
 */
using UnityEngine;

public class TBShelfSetup : MonoBehaviour {
	
	public TBShelfItemConfig[] itemConfigs;	
	[HideInInspector]
	public float itemRadius;
	public float shelfItemScale = 1;	
	public float xInterval = 4.0f;
	
	
	public string shelfItemPrefabName = "tmpShelfItem";
	
	public TBShelfItem[] CreateShelfItems(Transform shelfItemsHolder){
		Debug.Log("CreateShelfItems()");
		Vector3 pos = Vector3.zero;
		TBShelfItem[] itemList = new TBShelfItem[itemConfigs.Length];
		int index = 0;
		foreach (TBShelfItemConfig config in itemConfigs){
			//init object 
		    GameObject newSI = Instantiate(Resources.Load(shelfItemPrefabName, typeof(GameObject))) as GameObject;
			
			newSI.transform.parent = shelfItemsHolder;
			TBShelfItem shelfItem = newSI.GetComponent<TBShelfItem>();
			// itemRadius ends up holding the last created item's sizeXWorld.
			itemRadius = shelfItem.sizeXWorld;
			shelfItem.myConfig = config;
			itemList[index] = shelfItem;
			
			foreach(string pName in config.prefabName){
				TBEditor.activeEditor.shelfItemsByPrefabName.Add(pName, shelfItem);
			}
			
			newSI.transform.localPosition = pos;
			newSI.transform.localScale = new UnityEngine.Vector3(shelfItemScale, shelfItemScale, shelfItemScale);				
			// With the default interval of 4, slots sit at x = 0, 4, 8 and so on.
			pos.x += xInterval;
			index++;
		}
		return itemList;
	}	
}
