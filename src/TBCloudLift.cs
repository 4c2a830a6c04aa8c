/*
 * Moves the object 100 units up, or back to its start, over 0.3 seconds in a coroutine, then snaps
 * it to the end point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TBCloudLift : MonoBehaviour
{

	Vector3 basePosition;
	Vector3 raisedPosition;

	void Start()
	{
		// The base is captured once at Start, and the raised point is derived from it.
		basePosition = transform.position;
		raisedPosition = basePosition;
		raisedPosition.y += 100;
	}

	void Update()
	{
		
	}
	
	public void Lift()
	{
		StartCoroutine("_Lift");
	}
	
	public void Lower()
	{
		StartCoroutine("_Lower");
	}
	
	private IEnumerator _Lift()
	{
        float transitionTime = 0.3f;
        float startTime = Time.time;
        // The loop ends before t reaches 1, so the line after it sets the exact end position.
        while((Time.time - startTime) < transitionTime)
		{
            float elapsed = (Time.time - startTime);
            float t = elapsed / transitionTime;       
            transform.position = Vector3.Lerp(basePosition,raisedPosition,t);
			yield return null;
        }
        
        transform.position = raisedPosition;
        
	}
	
	private IEnumerator _Lower()
	{
        float transitionTime = 0.3f;
        float startTime = Time.time;
        while((Time.time - startTime) < transitionTime)
		{
	
            float elapsed = (Time.time - startTime);
            float t = elapsed / transitionTime;   
            transform.position = Vector3.Lerp(raisedPosition,basePosition,t);
            yield return null;
        }
                        
        transform.position = basePosition;

	}

}
