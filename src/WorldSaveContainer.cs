/*
 * XML save file for an editable world: the placed items and the active car's pose. SaveWorld
 * copies each item config holder from the active editor, using its home pose rather than its
 * current pose, records the car's transform, and serializes this object to a file it creates or
 * overwrites. LoadWorld reads the file with DTD processing prohibited and no resolver,
 * instantiates a prefab for each config, and then places the car.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

[XmlRoot("WorldSaveContainer")]
public class WorldSaveContainer
{
	public WorldSaveContainer()
	{
	}
	
	private void SerializeItemConfigs()
	{
		List<TBItemConfigHolder> holders = TBEditor.activeEditor.allItemConfigHolders;
		itemConfigs = new TBItemConfig[holders.Count];
		int i = 0;
		foreach (TBItemConfigHolder holder in holders)
		{
			
			TBItemConfig config = holder.itemConfig;
			// Stores the holder's home pose so items reload where they rest, not where they were
			// dragged.
			config.position = holder.homing.homePosition;
			config.rotation = holder.homing.homeRotation;
			itemConfigs[i] = config;
			++i;
		}
	}
	
	private void UnSerializeItemConfigs()
	{
		foreach (TBItemConfig config in itemConfigs)
		{
			GameObject go = TBShelfItem.InstantiatePrefabFromConfig(config, config.prefabIndex, config.position, config.rotation);
			if (go == null)
			{
				// A config whose prefab fails to instantiate is logged and skipped; the rest still
				// load.
				Debug.Log("World loader failed to instantiate " + config);
			}
			else
			{
				TBDraggable draggable = go.GetComponentInChildren<TBDraggable>();
				if (draggable == null)
				{
					Debug.LogWarning("WorldSaveContainer.UnSeriealizeItemConfigs found no draggable component in " + go +" for config " + config.prefabName);
					continue;
				}
			}
		}
	}
	
	private void SerializeCarData()
	{
		GameObject car = MeldaToSettings.ActiveCar();
		carPosition = car.transform.position;
		carRotation = car.transform.rotation;
	}
	
	private void UnSerializeCarData()
	{
		GameObject car = MeldaToSettings.ActiveCar();
		
		// The height is always reset to 50 whatever was saved; e.g. a save at (3, 1, 7) reloads at
		// (3, 50, 7).
		carPosition.y = 50.0f;
		car.transform.position = carPosition;
		// Only the yaw is kept, so a tilted car reloads upright.
		car.transform.rotation = Quaternion.Euler(new Vector3(0.0f, carRotation.eulerAngles.y, 0.0f));
	}
	
	public void SaveWorld(String path)
	{
		SerializeItemConfigs();
		SerializeCarData();
		XmlSerializer mySerializer = new XmlSerializer(typeof(WorldSaveContainer));

		using(var stream = new FileStream(path, FileMode.Create)) {
			mySerializer.Serialize(stream, this);
		}
		Debug.Log("saved world to " + path);
	}
	
	public static void LoadWorld(String path)
	{
		try
		{
			// The Stream overload disposes this stream, and only file-not-found and isolated
			// storage failures are caught; other errors propagate.
			Stream stream = new FileStream(path, FileMode.Open);
			LoadWorld(stream);
			Debug.Log("loaded world from " + path);
			
		}
		catch (FileNotFoundException)
		{
			Debug.Log("Couldn't find file to load at path '" + path + "'. No big deal!");
		}
		catch (IsolatedStorageException)
		{
			Debug.Log("Couldn't find file to load at path '" + path + "'. No big deal!");
		}
	}

	public static void LoadWorld(Stream stream)
	{
		XmlSerializer mySerializer = new XmlSerializer(typeof(WorldSaveContainer));
		XmlReaderSettings readerSettings = new XmlReaderSettings();
		// With DTDs prohibited, a file containing one throws while being read instead of being
		// processed.
		readerSettings.ProhibitDtd = true;
		readerSettings.XmlResolver = null;

		// Disposes the caller's stream after loading.
		using(stream) {
			WorldSaveContainer result;
			using (XmlReader reader = XmlReader.Create(stream, readerSettings)) {
				result = mySerializer.Deserialize(reader) as WorldSaveContainer;
			}
			// Items are placed before the car is moved.
			result.UnSerializeItemConfigs();
			result.UnSerializeCarData();
			stream.Flush();
			result = null;
		}
	}

	/// <summary>
	/// These attribute names fix the XML element names, so changing them breaks loading of existing
	/// files.
	/// </summary>
	[XmlArray("ItemConfigs")]
	[XmlArrayItem("ItemConfig")]
	public TBItemConfig[]		itemConfigs;
	
	[XmlElement("CarPosition")]
	public Vector3				carPosition;
	
	[XmlElement("CarRotation")]
	public Quaternion			carRotation;
}
