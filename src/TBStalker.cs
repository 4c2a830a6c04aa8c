/*
 * Drives a NavMeshAgent toward a target, the active car unless one is assigned, re-evaluating four
 * times a second. Within ignoreDistance it chases the target, and otherwise it heads back to where
 * it started. Its speed drops linearly as it nears whichever destination it chose.
 */
using UnityEngine;
using System.Collections;

public class TBStalker : TBTriggeredObjectBehaviour {

    public Transform target;

    private NavMeshAgent agent;
    private float defaultAgentSpeed;
    private Vector3 homePosition;

    public float slowdownDistance = 100.0f;
    public float minimumDistance = 10.0f;
    public float ignoreDistance = 30.0f;

	// Use this for initialization
	void Start () 
	{
        agent = GetComponent<NavMeshAgent>();
        if (agent != null)
        {
            defaultAgentSpeed = agent.speed;
        }

        if (target == null)
        {
            target = MeldaToSettings.ActiveCar().transform;
        }

        homePosition = transform.position;

        StartCoroutine("UpdateStalker");
	}

    IEnumerator UpdateStalker()
    {
        // The loop ends if there is no agent or target.
        while (agent != null && target != null)
        {
            float targetDistance = Vector3.Distance(agent.transform.position, target.position);

            if (targetDistance >= ignoreDistance)
            {
                agent.destination = homePosition;
            }
            else
            {
                agent.destination = target.position;
            }

            float distance = Vector3.Distance(agent.transform.position, agent.destination);

            if (distance <= minimumDistance)
            {
                agent.speed = 0f;
            }
            else if (distance <= slowdownDistance)
            {
                // Example: with slowdown 100 and minimum 10, a distance of 55 gives 45/90, so half
                // the default speed. At 10 or closer the agent stops.
                float span = slowdownDistance - minimumDistance;
                float distanceBeyondStop = distance - minimumDistance;

                agent.speed = defaultAgentSpeed * (distanceBeyondStop / span);
            }
            else
            {
                agent.speed = defaultAgentSpeed;
            }

            yield return new WaitForSeconds(1f/4f);
        }
    }
}
