/*
 * An empty MonoBehaviour that serves as the base for triggered objects.
 */
using UnityEngine;

public class TBObjectBehaviour : MonoBehaviour {
}
