using UnityEngine;

public class TBTemporaryRigidbodyParent : MonoBehaviour
{
	private	Rigidbody[] innerRigidbodies;

	private void Start()
	{
	}

	private void Awake()
	{
		Bounds overallBounds = new Bounds();
		bool firstBounds = false;

		innerRigidbodies = gameObject.GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody rigid in innerRigidbodies)
		{
			rigid.isKinematic = true;
			Bounds b = rigid.gameObject.renderer.bounds;
			Debug.Log("Found inner box: " + b.center + " " + b.extents);
			if (!firstBounds)
			{
				overallBounds = b;
				firstBounds = true;
			}
			else
			{
				overallBounds.Encapsulate(b);
			}
		}

		float collidersStart = 1000000000.0f;
		foreach (Rigidbody rigid in innerRigidbodies)
		{
			Collider collider = rigid.gameObject.collider;
			Bounds b = collider.bounds;
			float y = b.min.y;
			Debug.Log("y for " + rigid.gameObject + " is " + y);
			if (y < collidersStart)
			{
				collidersStart = y;
			}
		}

		// Alright, time to attach a rigidbody
		Rigidbody rb = (Rigidbody)gameObject.AddComponent("Rigidbody");
		rb.isKinematic = false;
		if (collidersStart != 1000000000.0f)
		{
			Debug.Log("making new collider at height " + collidersStart);
			BoxCollider boxCollider = (BoxCollider)gameObject.AddComponent("BoxCollider");
			Debug.Log("new box collider center " + boxCollider.center + ", size " + boxCollider.size);
			// Spans the inner boxes, from the lowest collider up to the top of their renderers.
			Vector3 center = overallBounds.center;
			center.y = (collidersStart + overallBounds.max.y) * 0.5f;
			boxCollider.center = transform.InverseTransformPoint(center);
			boxCollider.size = new Vector3(overallBounds.size.x, overallBounds.max.y - collidersStart, overallBounds.size.z);
			Debug.Log("new box collider center " + boxCollider.center + ", size " + boxCollider.size);
		}
	}
	
	private void Update()
	{
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		if (TBUtilities.GameObjectContainsCollider(gameObject, collision.collider))
		{
			return;
		}
		Debug.Log("collision! " + collision.collider.gameObject);
		if (innerRigidbodies != null)
		{
			foreach (Rigidbody rigid in innerRigidbodies)
			{
				rigid.isKinematic = false;
				rigid.velocity = Vector3.zero;
				rigid.angularVelocity = Vector3.zero;
			}
		}
		Destroy(gameObject.rigidbody);
		Destroy(gameObject.collider);
	}
}
