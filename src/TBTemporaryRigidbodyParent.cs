/*
 * Holds a group of child rigidbodies frozen as one body until something outside the group hits it.
 * Awake makes every child rigidbody kinematic, adds a non-kinematic Rigidbody to this object and,
 * when there is at least one child, a BoxCollider sized around them. On a collision with a
 * collider outside this hierarchy the children are unfrozen with zero velocity and this object's
 * rigidbody and collider are destroyed, so the pieces move on their own.
 */
using UnityEngine;

public class TBTemporaryRigidbodyParent : MonoBehaviour
{
	private	Rigidbody[] innerRigidbodies;

	private void Start()
	{
	}

	private void Awake()
	{
		// A default Bounds sits at the origin, so the first child's bounds replace it instead of
		// being encapsulated, which would pull the origin into the box.
		Bounds overallBounds = new Bounds();
		bool hasBounds = false;

		innerRigidbodies = gameObject.GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody rigid in innerRigidbodies)
		{
			rigid.isKinematic = true;
			// Each child rigidbody's object needs a renderer here and a collider in the next loop.
			Bounds b = rigid.gameObject.renderer.bounds;
			Debug.Log("Found inner box: " + b.center + " " + b.extents);
			if (!hasBounds)
			{
				overallBounds = b;
				hasBounds = true;
			}
			else
			{
				overallBounds.Encapsulate(b);
			}
		}

		// Sentinel height; if there are no child rigidbodies it is never lowered and no box
		// collider is added.
		float lowestColliderY = 1000000000.0f;
		foreach (Rigidbody rigid in innerRigidbodies)
		{
			Bounds b = rigid.gameObject.collider.bounds;
			float y = b.min.y;
			Debug.Log("y for " + rigid.gameObject + " is " + y);
			if (y < lowestColliderY)
			{
				lowestColliderY = y;
			}
		}

		// Alright, time to attach a rigidbody
		Rigidbody rb = (Rigidbody)gameObject.AddComponent("Rigidbody");
		rb.isKinematic = false;
		if (lowestColliderY != 1000000000.0f)
		{
			Debug.Log("making new collider at height " + lowestColliderY);
			BoxCollider boxCollider = (BoxCollider)gameObject.AddComponent("BoxCollider");
			Debug.Log("new box collider center " + boxCollider.center + ", size " + boxCollider.size);
			// Spans the inner boxes, from the lowest collider up to the top of their renderers.
			Vector3 center = overallBounds.center;
			// The box runs from the lowest collider bottom to the top of the renderer bounds; e.g.
			// lowest 0 and top 2 give center y 1 and height 2.
			center.y = (lowestColliderY + overallBounds.max.y) * 0.5f;
			// The bounds are in world space, so the center is converted into this object's local
			// space.
			boxCollider.center = transform.InverseTransformPoint(center);
			boxCollider.size = new Vector3(overallBounds.size.x, overallBounds.max.y - lowestColliderY, overallBounds.size.z);
			Debug.Log("new box collider center " + boxCollider.center + ", size " + boxCollider.size);
		}
	}
	
	private void Update()
	{
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		// Collisions with colliders inside this object's own hierarchy are ignored.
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
		// Removes the added body and collider so only the unfrozen children keep simulating.
		Destroy(gameObject.rigidbody);
		Destroy(gameObject.collider);
	}
}
