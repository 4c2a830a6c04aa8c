/*
 * Adds no members to TBTriggeredObjectBehaviour, only a type of its own.
 */
using UnityEngine;

public class TBCarTriggeredBehaviour : TBTriggeredObjectBehaviour {
}
