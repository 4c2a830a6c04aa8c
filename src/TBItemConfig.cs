/*
 * XML-serializable description of one placed item: prefab choice, optional uniform and Y scale
 * overrides, and position and rotation.
 */
using UnityEngine;


using System.Xml.Serialization;

public class TBItemConfig
{ 
	[XmlArray("PrefabName")]
    public string[] prefabName;
    [XmlElement("PrefabIndex")]
    public int prefabIndex;
    /// <summary>
    /// The scales start at 1 and the flags at false, so XML that lacks these elements leaves the
    /// item unscaled.
    /// </summary>
    [XmlElement("CustomScale")]
    public float customScale = 1;
    [XmlElement("UseCustomScale")]
    public bool useCustomScale = false;
    [XmlArray("CustomScaleArray")]
    public float[] customScaleArray;
    [XmlElement("CustomYScale")]
    public float customYScale = 1;
    [XmlElement("UseCustomYScale")]
    public bool useCustomYScale = false;
    [XmlElement("Position")]
    public Vector3 position;
    [XmlElement("Rotation")]
    public Quaternion rotation;
}
