/*
 * Base trigger that collects its object's TBTriggeredObjectBehaviour components at Start for
 * subclasses.
 */
using UnityEngine;

public class TBTrigger : MonoBehaviour {

	protected TBTriggeredObjectBehaviour[]	behaviours;
	
	public TBTrigger()
	{
	}

	private void Start()
	{
		behaviours = GetComponents<TBTriggeredObjectBehaviour>();
	}
}
