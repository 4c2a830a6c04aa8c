/*
 * Turns screen taps into car controls: outside edit mode it raycasts the tap onto the ground,
 * steers toward the hit point, reverses when that point lies well behind the car, and eases the
 * car controller's inputs toward those targets each frame. It also drives the engine animation
 * from forward speed and pushes the car forward and up when the device is shaken. After two
 * seconds upside down or stuck, it lifts and rights the car in a timed coroutine. Its colliders
 * can be switched to triggers to count overlaps, and their original trigger flags are restored
 * afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TBCarExternalInputTouch : CarExternalInput
{

	/// <summary>
	/// Degrees between the car's heading and the tap direction beyond which a tap counts as behind
	/// the car.
	/// </summary>
	private float TOUCHES_FORWARD_ANGLE = 105f;

	private float steerValue;
	private float motorInput;
	private float brakeInput;
	
	private float resetTimer;
	private float stuckWithWheelsUpTimer;
	private float stuckWithWheelsDownTimer;
	private float shakeTimer;

	private float driveDirection = 1f;
	
	private float resetTime = 2f;
	
	public Animation carEngine;
	/// <summary>
	/// Bottom 12% of the screen, for example 129.6 px on a 1080 px screen; screen input reverses
	/// inside it.
	/// </summary>
	private float reverseZoneHeight;

	private float motionlessThreshold = 1.0f;
	
	private bool noticeCollisions = false;
	public int collisionCount = 0;
	
	private Transform MyTransform;
	
	/// <summary>
	/// Stores each collider's original isTrigger flag so StopNoticingCollisions can put it back.
	/// </summary>
	private Dictionary<Collider,bool> colliderTriggerStates;
	private Collider[] colliders;


	void Awake()
	{
		MyTransform = transform;
		
		reverseZoneHeight = Screen.height*0.12f;
		
		// Starts the engine animation at speed 0; AnimateEngine then sets its speed every frame.
		carEngine["carenginge"].speed = 0;
		carEngine.Play();
		
		colliders = GetComponentsInChildren<Collider>();
		colliderTriggerStates = new Dictionary<Collider, bool>();
		foreach (Collider c in colliders)
		{
			colliderTriggerStates.Add(c,c.isTrigger);
		}
	}

	
	void Update()
	{
		if (TBEditor.isEditing)
			return;

		GetInput();

		AnimateEngine();
		
		// Different blend rates: at 60 fps steering closes about 33% of the gap per frame and
		// motor only about 2%, so throttle builds up gently.
		m_CarControl.steerInput = Mathf.Lerp(m_CarControl.steerInput, steerValue, Time.deltaTime * 20f);
		m_CarControl.brakeInput = Mathf.Lerp(m_CarControl.brakeInput, brakeInput, Time.deltaTime * 5f);
		m_CarControl.motorInput = Mathf.Lerp(m_CarControl.motorInput, motorInput, Time.deltaTime * 1.25f);


		Check_If_Car_Is_Flipped();
		CheckIfCarIsStuck();
		CheckForShake();
	}
	
	private void CheckForShake()
	{
		shakeTimer += Time.deltaTime;
		
		// Allows at most one shake impulse per 2 seconds, and needs z acceleration above 1.5 g.
		if (shakeTimer > 2)
		{
			if (Mathf.Abs(Input.acceleration.z) > 1.5f)
			{
				MyTransform.rigidbody.AddForce(10000.0f*MyTransform.forward,ForceMode.Impulse);
				MyTransform.rigidbody.AddForce(40000.0f*MyTransform.up,ForceMode.Impulse);
				shakeTimer = 0f;
			}
		}
	}

	private void DrawDebugStuff()
	{
		// Draws the screen-input origin at centre and quarter height, the forward and back limit
		// rays, and the reverse-zone line.
		Vector3 origin = new Vector3(Screen.width/2,Screen.height*0.25f,0.1f);
		origin = Camera.main.ScreenToWorldPoint(origin);
		Vector3 targetPos = origin;
		targetPos.y = 0;
		Debug.DrawLine(origin,targetPos,Color.red,0,false);
		
		Vector3 fRayDir = Quaternion.AngleAxis(TOUCHES_FORWARD_ANGLE,Vector3.forward)*new Vector3(0,1,0);
		Debug.DrawRay(origin,fRayDir,Color.red,0,false);
		
		Vector3 bRayDir = Quaternion.AngleAxis(TOUCHES_FORWARD_ANGLE,Vector3.back)*new Vector3(0,1,0);
		Debug.DrawRay(origin,bRayDir,Color.red,0,false);
		
		Vector3 leftStart = new Vector3(0,reverseZoneHeight,0.1f);
		leftStart = Camera.main.ScreenToWorldPoint(leftStart);
		Vector3 rightStart = new Vector3(Screen.width,reverseZoneHeight,0.1f);
		rightStart = Camera.main.ScreenToWorldPoint(rightStart);
		
		Debug.DrawLine(leftStart,rightStart,Color.red,0,false);
	}
	
	private void GetScreenInput()
	{
		if (Input.GetMouseButton(0) && !TBEditor.isEditing && GUIUtility.hotControl == 0)
		{
			MeldaToSettings.musicPlayer.setIntroMode(false);

			m_CarControl.gearInput = 1;
			m_CarControl.brakeInput = 0;
			
			Vector2 touchPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			Vector2 origin = new Vector2(Screen.width * 0.5f, Screen.height * 0.25f);			
			
			// Steering
			float moveHorizontal = touchPos.x - origin.x;
			// Width 1000 and tap x=700 give 200/400 = 0.5, then (0.25)²×4 = 0.25; the square loses
			// the sign, which the next check restores.
			moveHorizontal /= (Screen.width * 0.4f);
			moveHorizontal = Mathf.Pow(moveHorizontal * 0.5f,2)*4;
			if (touchPos.x < origin.x)
				moveHorizontal *= -1;
			
			// DETECT DIRECTION
			// calculate angle
			float targetAngle = Mathf.Atan2(origin.y - touchPos.y, origin.x - touchPos.x);
			// invert
			targetAngle = -targetAngle;
			// rotate to 0 -> 360
			targetAngle += 1.5f * Mathf.PI;
			if (targetAngle > Mathf.PI * 2)
				targetAngle -= Mathf.PI * 2;
			// back to degrees
			targetAngle *= Mathf.Rad2Deg;
			
			driveDirection = 1;
			if (touchPos.y < reverseZoneHeight)
			{
				driveDirection = -1;
				// In the reverse zone steering is multiplied by 8, so it nearly always hits the
				// ±0.8 clamp.
				moveHorizontal *= 8;
			}
			
			steerValue = Mathf.Clamp(moveHorizontal, -0.8f, 0.8f);

			float forwardSpeed = Vector3.Dot(this.rigidbody.velocity, MyTransform.forward);
			
			// From near standstill the motor engages directly; when moving against the wanted
			// direction it brakes first; otherwise it drives.
			if (-0.01 < forwardSpeed && forwardSpeed < .01 )
			{
				motorInput = driveDirection* 1.2f;
				m_CarControl.brakeInput = this.brakeInput = 0f;
			}
			else if ((driveDirection > 0 && forwardSpeed < 0) || (driveDirection < 0 && forwardSpeed > 0))
			{
				this.brakeInput = 1f;
				m_CarControl.motorInput = this.motorInput = 0f;
			}
			else
			{
				m_CarControl.brakeInput = this.brakeInput = 0f;
				motorInput = driveDirection * 1.2f;
			}
		}
		else
		{
			// With no touch the car coasts with a light brake.
			motorInput = 0;
			brakeInput = 0.25f;
			steerValue = 0f;
			driveDirection = 1;
		}
	}
	
	
	
	
	
	private void AnimateEngine()
	{
		float maxSpeed = 5.0f;
		
		float forwardSpeed = Vector3.Dot(this.rigidbody.velocity, MyTransform.forward);
		// At a forward speed of 5 the engine animation plays at normal speed; reversing gives a
		// negative speed.
		carEngine["carenginge"].speed = forwardSpeed/maxSpeed;
		
	}
	

	
	private void GetInput()
	{
		if (TBGUIController.curTapIndex == -1 && Input.GetMouseButton(0) && !TBEditor.isEditing && GUIUtility.hotControl == 0)
		{
			MeldaToSettings.musicPlayer.setIntroMode(false);
	
			m_CarControl.gearInput = 1;
			m_CarControl.brakeInput = 0;
			
			Ray ray = Camera.mainCamera.ScreenPointToRay(Input.mousePosition);

			// We raycast along the layer "Ground" to find the touch point
			LayerMask groundLayerMask = 1 << (int)TBConstants.Layers.Ground;
			RaycastHit tbhit = new RaycastHit();
	
			if (Physics.Raycast(ray,out tbhit,1000,groundLayerMask))
			{
				float carAngle = MyTransform.rotation.eulerAngles.y;
				
				Vector3 aimPoint = tbhit.point;
				Vector3 carposition = transform.position;
				// Puts the car at the hit point's height so the look rotation is horizontal.
				carposition.y = aimPoint.y;
				
				Quaternion touchRotation = Quaternion.LookRotation(aimPoint - carposition, Vector3.up);
				
				float angle = Quaternion.Angle(MyTransform.rotation, touchRotation);
				float distance = Vector3.Distance(MyTransform.position, aimPoint);
				
				// Only taps more than 3 units away can trigger reversing; closer taps always drive
				// forward. The car angle is then turned 180° and wrapped into -180..180.
				if (angle > TOUCHES_FORWARD_ANGLE  && distance > 3)
				{
					Quaternion orientation = Quaternion.AngleAxis(180 , Vector3.up);
					touchRotation *= orientation;
					
					driveDirection = -1;
					carAngle += 180;
					if (carAngle < -180)
						carAngle += 360;
					if (carAngle > 180)
						carAngle -= 360;
				}
				else
				{
					driveDirection = 1;
				}
				
				Quaternion targetRotation = Quaternion.LookRotation(tbhit.point - carposition);
				
				float targetYaw = targetRotation.eulerAngles.y;
				// The difference is wrapped into -180..180: a target of 350 and a car angle of 10
				// give 340, then -20.
				float delta = targetYaw - carAngle;
				
				if (delta < -180)
					delta += 360;
				if (delta > 180)
					delta -= 360;
				
				// Negated when reversing, so the wheels turn the way a reversing car must.
				if (driveDirection < 0)
					delta = -delta;
				
				// With steerMax 30, a delta of 50 becomes 40, is clamped to 30, and gives a
				// steerValue of 1.
				delta *= 0.8f;
				delta = Mathf.Clamp(delta,-m_CarControl.steerMax,m_CarControl.steerMax);
				
				steerValue = Mathf.Clamp(delta/m_CarControl.steerMax, -1, 1);

				// We need to wait until the wheels are touching the ground before we apply power --- otherwise we have a runaway rigidbody
				if (m_CarControl.WheelRL.getWheelCollider().isGrounded || m_CarControl.WheelRR.getWheelCollider().isGrounded)
				{
					motorInput = driveDirection;
				}
				else
				{
					motorInput = 0.3f;
				}
				
			}
		}
		else
		{
			// Sets the controller directly instead of the blend targets, so release brakes at
			// once.
			m_CarControl.motorInput = 0;
			m_CarControl.gearInput = 1;
			m_CarControl.brakeInput = 1.0f;
		}
	}
	

	
	private void Check_If_Car_Is_Flipped()
	{
		// check if player is upside down
		
		if (MyTransform.position.y < 13 &&
			((MyTransform.localEulerAngles.z > 80 && MyTransform.localEulerAngles.z < 280) ||
			(MyTransform.localEulerAngles.x > 80 && MyTransform.localEulerAngles.x < 280)))
		{
			resetTimer += Time.deltaTime;
			MeldaToSettings.SetUpsideDown(true);
		}
		else
		{
			resetTimer = 0;
			MeldaToSettings.SetUpsideDown(false);
		}
		
		if (resetTimer > resetTime)
		{
			FlipCar();
		}
	}
	
	private void CheckIfCarIsStuck()
	{
		// check if player is stuck on its wheels
		bool isMotionless = this.rigidbody.velocity.magnitude < motionlessThreshold;
		bool leftWheelIsOnGround = m_CarControl.WheelRL.getWheelCollider().isGrounded;
		bool rightWheelIsOnGround = m_CarControl.WheelRR.getWheelCollider().isGrounded;
		
		// check if wheels are up and car is still
		if (isMotionless && !leftWheelIsOnGround && !rightWheelIsOnGround)
		{
			stuckWithWheelsUpTimer += Time.deltaTime;
		}
		else
		{
			stuckWithWheelsUpTimer = 0;
		}
		
		// check if player is stuck on its wheels, not pressing accelerator
		if (TBGUIController.curTapIndex == -1 && isMotionless)
		{
			if (Input.GetMouseButton(0))
			{
				// A motionless car with a grounded rear wheel and a held tap counts as stuck.
				// Releasing the tap pauses this timer without resetting it.
				if (leftWheelIsOnGround || rightWheelIsOnGround)
				{
					// Grows while a tap is held, the car is motionless and at least one rear wheel is
					// grounded; back to 0 once the car moves, so it measures one stuck spell.
					stuckWithWheelsDownTimer += Time.deltaTime;
				}
			}
		}
		else if (!isMotionless)
		{
			stuckWithWheelsDownTimer = 0;
		}
		
		// flip the car if we've been stuck for too long
		if (stuckWithWheelsUpTimer > resetTime || stuckWithWheelsDownTimer > resetTime)
		{
			FlipCar();
		}
	}
	
	private void FlipCar()
	{
		// Kinematic is set while AnimateCarToUnstuck runs, so this stops a second flip from
		// overlapping the first.
		if (MyTransform.rigidbody.isKinematic)
			return;
		this.rigidbody.velocity = Vector3.zero;
		this.rigidbody.angularVelocity = Vector3.zero;
		
		Quaternion startRot = MyTransform.rotation;
		// Target pose keeps only the yaw and sits 3.2 units higher.
		Quaternion endRot = Quaternion.Euler( new Vector3(0,MyTransform.localEulerAngles.y,0));
		Vector3 endPosition = MyTransform.position + new Vector3(0,3.2f,0);
		
		float animTime = 0.8f;
		float endForce = 10000f;
		
		StartCoroutine(AnimateCarToUnstuck (startRot,endRot,MyTransform.position,endPosition,animTime,endForce));
		resetTimer = 0;
		stuckWithWheelsUpTimer = 0;
		stuckWithWheelsDownTimer = 0;
	}
	
	private IEnumerator AnimateCarToUnstuck (Quaternion startRot, Quaternion endRot, 
								 Vector3 startPosition, Vector3 endPosition, 
								 float seconds, float endForce)
	{
		float animStartTime = Time.time;
		float timeSinceAnimStart = 0;
		
		MyTransform.rigidbody.isKinematic = true;
		
		// Time.time drives the blend, so the length stays 0.8 s whatever the frame rate; entering
		// edit mode ends it early.
		while (timeSinceAnimStart <= seconds)
		{
			if (TBEditor.isEditing)
				break;
				
			float lerpFactor = timeSinceAnimStart/seconds;
			
			MyTransform.rotation = Quaternion.Lerp(startRot,endRot,lerpFactor);
			MyTransform.position = Vector3.Lerp(startPosition,endPosition,lerpFactor);
			
			timeSinceAnimStart = Time.time - animStartTime;
			yield return null;
		}
		
		// Physics returns with a forward impulse only when not editing.
		if (!TBEditor.isEditing)
		{
			MyTransform.rigidbody.isKinematic = false;
			MyTransform.rigidbody.AddForce(endForce*MyTransform.forward,ForceMode.Impulse);
		}

		MeldaToSettings.SetUpsideDown(false);
	}
	
	
	public void StartNoticingCollisions()
	{
		// As triggers, the colliders fire enter and exit events; enter adds one and exit subtracts
		// one, so the count tracks overlaps that are open now.
		collisionCount = 0;
		noticeCollisions = true;
		foreach(Collider c in colliders)
			c.isTrigger = true;
	}
		
	public void StopNoticingCollisions()
	{
		noticeCollisions = false;
		
		foreach(Collider c in colliders)
		{
			bool wasTrigger = false;
			// Colliders missing from the stored map keep their current flag.
			if (colliderTriggerStates.TryGetValue(c,out wasTrigger))
			{
				c.isTrigger = wasTrigger;
			}
		}
	}
	
	private void OnTriggerEnter(Collider collider)
	{
		if (noticeCollisions)
			collisionCount ++;
	}
	
	private void OnTriggerExit(Collider collider)
	{
		if (noticeCollisions)
			collisionCount --;
	}
	
	
}
