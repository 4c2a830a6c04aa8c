/*
 * Holds the message names that senders and proximity listeners share through Messenger.
 */
using UnityEngine;

public class TBMessageStrings : MonoBehaviour {
	
	public static string ACTIVATED_PROXIMITY_OBJECT = "ACTIVATED_PROXIMITY_OBJECT";
	public static string DEACTIVATED_PROXIMITY_OBJECT = "DEACTIVATED_PROXIMITY_OBJECT";
}
