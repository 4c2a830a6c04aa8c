/*
 * Trigger-driven behaviour that adds nothing to its base class.
 */
using UnityEngine;

public class TBBouncer : TBTriggeredObjectBehaviour {
}
