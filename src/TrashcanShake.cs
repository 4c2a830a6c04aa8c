/*
 * Makes an object jitter around its starting local pose. It keeps picking a random target near
 * that pose and eases toward it with a smoothstep curve over 0.05 s per target. Targets move
 * horizontally by up to 0.01 units and change the yaw by a random whole number of degrees.
 */
using System;

using UnityEngine;


public class TrashcanShake : MonoBehaviour
{
	private float			lerpShake;
	private Transform		MyTransform;
	
	private Vector3		shakePos;
	private Vector3		prevShakePos;
	private Vector3		savePos;
	
	private Quaternion		shakeRot;
	private Quaternion		prevShakeRot;
	private Quaternion		saveRot;
	
	private void Start()
	{
		MyTransform = transform;
		// All three poses start equal, so the first ease moves from the start pose to itself.
		prevShakePos = shakePos = savePos = MyTransform.localPosition;
		prevShakeRot = shakeRot = saveRot = MyTransform.localRotation;
	}
	
	// Update is called once per frame
	private void Update()
	{
		if (lerpShake < 1.0f)
		{
			// Advances 20 per second, so each target is reached in 0.05 s.
			lerpShake += Time.deltaTime * 20.0f;
			float lerp = Mathf.Min(1.0f, lerpShake);
			// lerp*lerp*(3-2*lerp) is smoothstep; e.g. 0.5 maps to 0.5 and 0.25 maps to 0.15625.
			MyTransform.localPosition = Vector3.Lerp(prevShakePos, shakePos, lerp * lerp * (3.0f - 2.0f * lerp));
			MyTransform.localRotation = Quaternion.Lerp(prevShakeRot, shakeRot, lerp * lerp * (3.0f - 2.0f * lerp));
		}
		else
		{
			prevShakePos	= shakePos;
			shakePos		= savePos + UnityEngine.Random.onUnitSphere * 0.01f;
			// Putting the saved height back keeps the offset horizontal.
			shakePos.y		= savePos.y;
			
			prevShakeRot	= shakeRot;
			// The integer Range excludes its maximum, so the yaw offset is -5 to 4 degrees.
			shakeRot.eulerAngles = new Vector3(saveRot.eulerAngles.x, saveRot.eulerAngles.y + UnityEngine.Random.Range(-5, 5), saveRot.eulerAngles.z);
			
			// Subtracting 1 instead of zeroing keeps the overshoot past 1 for the next segment.
			--lerpShake;
		}
	}
}
