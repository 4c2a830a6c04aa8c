/*
 * Runs a physics-driven robot that wanders inside a rectangle set by two edge markers, using a
 * ConstantForce for forward thrust and yaw torque. A hard enough hit from the target rigidbody
 * starts it up from Off, or shuts it down while the left mouse button is held. Once working, a
 * RobotThink tick every 0.05 s steers it away from edges, turns it when stuck or on a random
 * timer, and shoves bodies ahead. A ShouldAttack tick every 0.6 s fades the punch loop in or out
 * and can trigger a ground smash near the target. The startup, shutdown, attack and turn
 * coroutines all end in StartRobot or StopRobot, so MyState is the switch that every tick and
 * collision reads.
 */
using UnityEngine;
using System.Collections;

public class TBRobot : TBLivingObject {
	
	[HideInInspector]
	public Transform targetTransform;
	
	[HideInInspector]
	public Rigidbody targetRigidbody;
	
	// static markers
	public Transform topLeftMarker;
	public Transform bottomRightMarker;
	
	public float EdgeOffset;
	
	// force settings
	public float TargetSpeed;
	
	public float RandomTinyRotation;
	
	public float BigTurnSpeed;
	
	/// <summary>
	/// x and y are the minimum and maximum seconds a big turn lasts, passed to Random.Range.
	/// </summary>
	public Vector2 BigTurnTimeRange;
	
	/// <summary>
	/// x and y bound the random delay, in seconds, until the next timed big turn; they are not used
	/// as a probability.
	/// </summary>
	public Vector2 BigTurnProbabilityRange;
	
	/// <summary>
	/// Speed of a hit from the target, weighted by how head-on it is, that is needed to start up or
	/// shut down. It is squared in Start so it can be compared with squared velocity.
	/// </summary>
	public float CollisionSpeedForActivation;
	
	/// <summary>
	/// Once the 1.5-second grace after StartRobot has passed, a robot slower than this counts as
	/// stuck.
	/// </summary>
	public float MinimumSpeedForStuckDetection;
	
	public float attackPlayerDist;
	public float attackPlayerForce;
	
	public float punchStuffForwardMultiplier;
	public float punchStuffUpMultiplier;
	
	public AudioClip[] workSounds;
	public AudioClip[] attackSounds;
	public AudioClip punchSound;
	public AudioClip startupSound1;
	public AudioClip startupSound2;
	public AudioClip shutdownSound1;
	public AudioClip shutdownSound2;
	
	private float minSpeedForStuckDetectionSqr;
	private float collisionSpeedForActivationSqr;
	
	private float distToTargetLerp;
	private float currentFlySpeed;
	private float timeToCheckIfStuck;
	private float timeToTurn;
	private float attackPlayerDistSqr;
	
	private ConstantForce MyForce;
	private Rigidbody 	 MyRB;
	private Animation 	 MyAnimation;
	private Transform 	 MyTransform;
	private AudioSource  VoiceAudio;
	private AudioSource  PunchAudio;
	private AudioSource  EngineAudio;
	
	private AnimationState punchLoopAnim;
	private AnimationState punchAnim;
	private AnimationState attackAnim;
	private AnimationState startupAnim1;
	private AnimationState startupAnim2;
	private AnimationState workAnim;
	private AnimationState shutdownAnim1;
	private AnimationState shutdownAnim2;
	
	private Collider  MyCollider;
	
	/// <summary>
	/// Set in Start. When false, Start returns before scheduling any ticks, and Update and
	/// OnCollisionEnter return at once.
	/// </summary>
	private bool  bIsLevel;
	
	/// <summary>
	/// Wander bounds on the ground plane: x holds world x and y holds world z, both pulled inward
	/// from the markers by EdgeOffset.
	/// </summary>
	private Vector2 MaxTopLeft;
	private Vector2 MaxBottomRight;
	
	private float spawnTime;
	
	private float landLerp = 1.0f;
	
	private RobotState MyState;
	
	/// <summary>
	/// Cleared by doDeactivate and set by doActivate. While false, the think and attack ticks and
	/// collision handling do nothing.
	/// </summary>
	private bool bActive = true;
	
	private bool isPunchingOnce;
	/// <summary>
	/// A 0 to 1 blend that drives both the punch loop weight and the punch audio volume. Update
	/// moves it by punchWeightChange per second, so a change of 2 raises it from 0 to 1 in half a
	/// second, and -5 drops it in 0.2 s.
	/// </summary>
	private float punchWeight;
	private float punchWeightChange;
	
	enum RobotState {
		Off,
		StartingUp,
		Working,
		Turning,
		Attacking,
		AvoidingEdge,
		ShuttingDown
	}
	
	/// <summary>
	/// Only collisions with the target rigidbody count, and none while a startup or shutdown is
	/// already running.
	/// </summary>
	void OnCollisionEnter(Collision collision)
	{
		if (bIsLevel == false)
		{
			return;
		}
		
		if (bActive == false)
		{
			return;
		}
		
		if (collision.rigidbody != targetRigidbody)
		{
			return;
		}
		
		if (MyState == RobotState.StartingUp || MyState == RobotState.ShuttingDown)
		{
			return;
		}
		
		// find normalized dotproduct of collision normals with relative velocity vector
		float maxNormalDot = 0f;
		
		// The largest absolute cosine between any contact normal and the impact direction measures
		// how head-on the hit is.
		foreach(ContactPoint contactPoint in collision.contacts)
		{
			float dot = Mathf.Abs(Vector3.Dot(contactPoint.normal, collision.relativeVelocity.normalized));
			maxNormalDot = Mathf.Max(dot, maxNormalDot);
		}
		
		// Example: a relative speed of 10 gives 100 squared; with maxNormalDot 0.5 that becomes
		// 50. The hit then counts only if CollisionSpeedForActivation is below about 7.07, since
		// its square must be under 50.
		if (collision.relativeVelocity.sqrMagnitude * maxNormalDot > collisionSpeedForActivationSqr)
		{
			if (MyState == RobotState.Off)
			{
				StartCoroutine("StartUp");
			}
			else if (Input.GetMouseButton(0) && MyState != RobotState.Attacking)
			{
				// A hit while running shuts the robot down only with the left mouse button held
				// and no attack in progress.
				print(targetRigidbody.velocity.sqrMagnitude);
				StartCoroutine("ShutDown");
			}
		}
	}
	
	public override void Start ()
	{
		// Scenes with a loaded level index of 0 or 1 leave the robot inert.
		bIsLevel = (Application.loadedLevel > 1);
		
		if (bIsLevel == false)
		{
			return;
		}
		
		spawnTime = Time.time;
		
		MyTransform = transform;
		
		// automatically find the car if SetTarget was not called
		if (targetTransform == null)
		{
			// The active car is used as the target whenever none was assigned beforehand.
			targetTransform = MeldaToSettings.ActiveCar().transform;
			targetRigidbody = MeldaToSettings.ActiveCar().rigidbody;
		}
		
		MyRB = rigidbody;
		if (MyRB == null)
		{
			Debug.LogError(this.ToString() + " couldn't find rigidbody");
		}
		else
		{		
			// lower center of mass to get it to stay right-side-up
			MyRB.centerOfMass = new Vector3(0f, -5f, 0f);
			
			// scale forces by mass
			TargetSpeed *= MyRB.mass;
			// These fields are overwritten in place, so the inspector values act per unit of mass
			// and give the same acceleration whatever the robot weighs.
			RandomTinyRotation *= MyRB.mass;
			BigTurnSpeed *= MyRB.mass;
		}
		
		if (topLeftMarker == null)
		{
			// The corner-named marker is tried first, then the side-named one.
			GameObject boundaryStart = GameObject.Find("topLeftEdgeMarker");
			if (boundaryStart == null)
			{
				boundaryStart = GameObject.Find("leftEdgeMarker");
			}
			
			if (boundaryStart != null)
			{
				topLeftMarker = boundaryStart.transform;
			}
			else
			{
				Debug.LogError(this.ToString() + " couldn't find topLeftEdgeMarker");
			}
		}	
		if (bottomRightMarker == null)
		{
			GameObject boundaryEnd   = GameObject.Find("bottomRightEdgeMarker");
			if (boundaryEnd == null)
			{
				boundaryEnd = GameObject.Find("rightEdgeMarker");
			}
			
			if (boundaryEnd != null)
			{
				bottomRightMarker = boundaryEnd.transform;
			}
			else
			{
				Debug.LogError(this.ToString() + " couldn't find bottomRightEdgeMarker");
			}
		}
		
		// Example: a top-left marker at x 0, z 100 with EdgeOffset 5 gives MaxTopLeft (5, 95). The
		// top-left marker is expected to have the smaller x and the larger z.
		MaxTopLeft     = new Vector2(topLeftMarker.position.x+EdgeOffset, topLeftMarker.position.z-EdgeOffset);
		MaxBottomRight = new Vector2(bottomRightMarker.position.x-EdgeOffset, bottomRightMarker.position.z+EdgeOffset);
		
		MyAnimation = GetComponentInChildren<Animation>();
		if (MyAnimation == null)
		{
			Debug.LogError(this.ToString() + " couldn't find animation");
		}
		
		MyForce = constantForce;
		if (MyForce == null)
		{
			Debug.LogError(this.ToString() + " couldn't find constantforce component");
		}
		
		MyCollider = collider;

		AudioSource[] audioList = GetComponentsInChildren<AudioSource>();
		// Audio sources are told apart by their clip: no clip means the voice source, the
		// punchSound clip means the punch source, and any other clip means the engine. If several
		// of one kind exist, the last one found wins.
		foreach(AudioSource audioSource in audioList)
		{
			if (audioSource.clip == null)
			{
				VoiceAudio = audioSource;
			}
			else if (audioSource.clip == punchSound)
			{
				PunchAudio = audioSource;
			}
			else
			{
				EngineAudio = audioSource;
			}
		}
		if (VoiceAudio == null)
		{
			Debug.LogError(this.ToString() + " couldn't find audio components");
		}
		if (EngineAudio == null)
		{
			Debug.LogError(this.ToString() + " couldn't find audio components");
		}
		
		TBRobotAnimEvents animEventScript = GetComponentInChildren<TBRobotAnimEvents>();
		if (animEventScript != null)
		{
			animEventScript.MyRobotScript = this;
		}
		
		// Punching, attack, startup and shutdown play on layer 1 above walking on layer 0. The
		// punch loop sits on layer 2, kept enabled at weight 0 so Update can fade it in.
		if (MyAnimation != null)
		{
			punchAnim = MyAnimation["punching"];
			punchAnim.layer = 1;
			
			punchLoopAnim = MyAnimation["punchloop"];
			punchLoopAnim.layer = 2;
			punchLoopAnim.enabled = true;
			punchLoopAnim.weight = 0f;
			
			attackAnim = MyAnimation["smashground"];
			attackAnim.layer = 1;
			
			startupAnim1 = MyAnimation["turnon1"];
			startupAnim1.layer = 1;
			startupAnim2 = MyAnimation["turnon2"];
			startupAnim2.layer = 1;
			
			workAnim = MyAnimation["walking"];
			workAnim.layer = 0;
			
			shutdownAnim1 = MyAnimation["turnoff1"];
			shutdownAnim1.layer = 1;
			// Enabling turnoff1 at full weight on its final frame holds the robot in its
			// switched-off pose until it starts up.
			shutdownAnim1.enabled = true;
			shutdownAnim1.weight = 1f;
			shutdownAnim1.normalizedTime = 1f;
			shutdownAnim2 = MyAnimation["turnoff2"];
			shutdownAnim2.layer = 1;
		}
		
		TBHoming homingScript = GetComponentInChildren<TBHoming>();
		if (homingScript != null)
		{
			homingScript.MyLivingObject = gameObject;
		}
		
		EngineAudio.volume = 0f;
		
		minSpeedForStuckDetectionSqr = MinimumSpeedForStuckDetection * MinimumSpeedForStuckDetection;
		collisionSpeedForActivationSqr = CollisionSpeedForActivation * CollisionSpeedForActivation;
		attackPlayerDistSqr = attackPlayerDist * attackPlayerDist;
		
		// Random first delays of up to a second stagger the ticks of robots that start together.
		InvokeRepeating("RobotThink", Random.value, 0.05f);
		InvokeRepeating("ShouldAttack", Random.value, 0.6f);
	
		base.Start();
	}

	/// <summary>
	/// Cancels any turn, cuts every force and torque, and plays the ground-smash clip with a random
	/// attack voice. The punch loop fades out at 5 per second, and the robot resumes working 0.2 s
	/// after the clip ends.
	/// </summary>
	IEnumerator AttackPlayer()
	{	
		punchWeightChange = -5.0f;
		
		StopCoroutine("TurnThenBackToWork");
		
		MyState = RobotState.Attacking;
		
		MyForce.force = Vector3.zero;
		MyForce.relativeForce = Vector3.zero;
		MyForce.torque = Vector3.zero;
		MyForce.relativeTorque = Vector3.zero;
		
		MyAnimation.CrossFade(attackAnim.name, 0.15f);

		VoiceAudio.clip = attackSounds[Random.Range(0, attackSounds.Length)];
		VoiceAudio.Play();
		
		yield return new WaitForSeconds(attackAnim.length+0.2f);
		
		StartRobot();
	}
	
	IEnumerator PunchStuffOnce(Rigidbody RBToPunch)
	{
		isPunchingOnce = true;
		
		MyAnimation.CrossFade(punchAnim.name, 0.15f);
		
		PunchAudio.Play();
		
		yield return new WaitForSeconds(punchAnim.length);
		
		PunchAudio.Stop();
		isPunchingOnce = false;
	}
	
	/// <summary>
	/// Casts a sphere of radius attackPlayerDist from 50 units above the centre of mass straight
	/// down for 100 units, which sweeps a vertical column around the robot. Every other rigidbody
	/// hit is blasted outward as a velocity change, lifted by an upward modifier of 5.5. A body is
	/// pushed once per collider the cast hits.
	/// </summary>
	public void SmashGround()
	{
		RaycastHit[] objectsInFront = Physics.SphereCastAll(MyRB.worldCenterOfMass + (Vector3.up*50f), attackPlayerDist, Vector3.down, 100f);
		foreach(RaycastHit hit in objectsInFront)
		{
			Rigidbody theirRB = hit.rigidbody;
			if (theirRB != null && theirRB != MyRB)
			{
				theirRB.AddExplosionForce(attackPlayerForce, MyTransform.position, attackPlayerDist, 5.5f, ForceMode.VelocityChange);
			}
		}
	}
	
	/// <summary>
	/// Runs only while working or turning. Within attackPlayerDist of the target, a coin flip
	/// starts AttackPlayer, so an attack comes after two ticks on average. Otherwise a rigidbody
	/// ahead fades the punch loop in, and anything else, or nothing, fades it out.
	/// </summary>
	void ShouldAttack()
	{
		if (bActive == false)
		{
			return;
		}
		
		if (MyState != RobotState.Working && MyState != RobotState.Turning)
		{
			return;
		}
		
		float distTargetSqr = (targetTransform.position - MyTransform.position).sqrMagnitude;
		
		if (distTargetSqr <= attackPlayerDistSqr)
		{
			if (Random.value < 0.5f)
			{
				StartCoroutine("AttackPlayer");
			}
		}
		else
		{
			RaycastHit hit;
			// Sphere of radius 1.75, raised 4 units and cast 10 units forward; RobotThink uses the
			// same cast to pick what to push.
			if (Physics.SphereCast(MyTransform.position+(Vector3.up*4f), 1.75f, MyTransform.forward, out hit, 10f))
			{
				if (hit.rigidbody != null)
				{
					punchWeightChange = 2f;
				}
				else
				{
					punchWeightChange = -2f;
				}
			}
			else
			{
				punchWeightChange = -2f;
			}
		}
	}
	
	/// <summary>
	/// True in every state but Off, including while starting up or shutting down.
	/// </summary>
	public override bool IsActive ()
	{
		return (MyState != RobotState.Off);
	}
	
	/// <summary>
	/// Stops every named coroutine and zeroes the punch blend. It then resets the animation to the
	/// walking pose, sets the state to Off, and clears all forces before the base call.
	/// </summary>
	public override void doDeactivate (bool editMode)
	{
		print("deactivate robot");
		
		StopCoroutine("TurnThenBackToWork");
		StopCoroutine("StartUp");
		StopCoroutine("ShutDown");
		StopCoroutine("AttackPlayer");
		StopCoroutine("PunchStuffOnce");
		
		isPunchingOnce = false;
		punchWeightChange = 0f;
		punchWeight = 0f;
		PunchAudio.volume = 0f;
		punchLoopAnim.weight = 0f;
		
		if (MyAnimation != null)
		{
			// мы не уверены, что запущена workанимация, так что сбросим всё
			MyAnimation.Stop ();
			MyAnimation.Rewind ();
			// Stop disables every animation state, so the punch loop is re-enabled to keep later
			// weight changes effective.
			MyAnimation.Play(workAnim.name);
			punchLoopAnim.enabled = true;
		}
		else
		{
			Debug.LogWarning("TBRobot.MyAnimation is null!");
		}
		StopRobot();
		
		bActive = false;
		if (MyForce != null)
		{
			MyForce.force = Vector3.zero;
			MyForce.relativeForce = Vector3.zero;
			MyForce.torque = Vector3.zero;
			MyForce.relativeTorque = Vector3.zero;
		}
		else
		{
			Debug.LogWarning("TBRobot.MyForce is null!");
		}
		
		base.doDeactivate (editMode);
	}
	
	/// <summary>
	/// Re-poses the robot as switched off. MyState stays Off until a qualifying collision starts it
	/// up.
	/// </summary>
	public override void doActivate (bool editMode)
	{
		bActive = true;
		
		shutdownAnim1.enabled = true;
		shutdownAnim1.weight = 1f;
		shutdownAnim1.normalizedTime = 1f;
		
		base.doActivate (editMode);
	}
	
	/// <summary>
	/// Common entry to Working. It sets forward thrust along local z, postpones the stuck check by
	/// 1.5 s, schedules the next random turn, and clears yaw torque.
	/// </summary>
	void StartRobot()
	{		
		MyAnimation.CrossFade(workAnim.name, 0.15f);
		
		print("working");
		
		MyState = RobotState.Working;
		MyForce.relativeForce = new Vector3(0f, 0f, TargetSpeed);
		
		timeToCheckIfStuck = Time.time + 1.5f;
		timeToTurn = Time.time + Random.Range(BigTurnProbabilityRange.x, BigTurnProbabilityRange.y);
		MyForce.relativeTorque = Vector3.zero;
	}
	
	/// <summary>
	/// Picks one of two startup clips and voices at even odds, then works once the clip and its
	/// 0.15 s crossfade have elapsed.
	/// </summary>
	IEnumerator StartUp()
	{
		print("starting");
		
		MyState = RobotState.StartingUp;
		
		AnimationState startup = startupAnim1;
		if (Random.value < 0.5f)
		{
			startup = startupAnim2;
			VoiceAudio.clip = startupSound2;
		}
		else
		{
			VoiceAudio.clip = startupSound1;
		}
		VoiceAudio.Play();
		MyAnimation.CrossFade(startup.name, 0.15f);
		
		yield return new WaitForSeconds(startup.length);
	
		yield return new WaitForSeconds(0.15f);
		
		StartRobot();
	}
	
	void StopRobot()
	{
		MyState = RobotState.Off;
	}
	
	/// <summary>
	/// Cancels every other behaviour coroutine, zeroes the relative thrust and torque, and plays
	/// one of two shutdown clips at random. When that clip's length has passed, the state becomes
	/// Off.
	/// </summary>
	IEnumerator ShutDown()
	{
		StopCoroutine("TurnThenBackToWork");
		StopCoroutine("StartUp");
		StopCoroutine("AttackPlayer");
		StopCoroutine("PunchStuffOnce");
		
		print("shutting down");
		
		punchWeightChange = -5.0f;

		MyState = RobotState.ShuttingDown;
		MyForce.relativeForce = Vector3.zero;
		MyForce.relativeTorque = Vector3.zero;
		
		AnimationState shutdown = shutdownAnim1;
		if (Random.value < 0.5f)
		{
			shutdown = shutdownAnim2;
			VoiceAudio.clip = shutdownSound2;
		}
		else
		{	
			VoiceAudio.clip = shutdownSound1;
		}
		VoiceAudio.Play ();
		MyAnimation.CrossFade(shutdown.name, 0.15f);
		
		yield return new WaitForSeconds(shutdown.length);
		
		StopRobot();
	}

	/// <summary>
	/// Maps Random.value from 0..1 onto -1..1; for example, 0.25 gives 0.5.
	/// </summary>
	float crandom() 
	{
        return (0.5f - Random.value) * 2;
    }
	
	/// <summary>
	/// Cuts thrust and spins in a random direction at BigTurnSpeed for a random time within
	/// BigTurnTimeRange. With bStartNextTimer set, it reschedules timeToTurn and waits one frame
	/// before playing a work voice and calling StartRobot.
	/// </summary>
	IEnumerator TurnThenBackToWork(bool bStartNextTimer)
	{
		print("turning");
		
		VoiceAudio.clip = workSounds[Random.Range(0, workSounds.Length)];
		VoiceAudio.Play();
		
		MyState = RobotState.Turning;
		
		MyForce.relativeForce = Vector3.zero;
		
		float turnSign = 1.0f;
		if (Random.value < 0.5f)
		{
			turnSign = -1f;
		}
		MyForce.relativeTorque = new Vector3(0f, turnSign * BigTurnSpeed, 0f);
		
		yield return new WaitForSeconds(Random.Range(BigTurnTimeRange.x, BigTurnTimeRange.y));
		
		if (bStartNextTimer == true)
		{
			timeToTurn = Time.time + Random.Range(BigTurnProbabilityRange.x, BigTurnProbabilityRange.y);	
			yield return null;
		}	
		
		VoiceAudio.clip = workSounds[Random.Range(0, workSounds.Length)];
		VoiceAudio.Play();
		
		StartRobot();
	}

	/// <summary>
	/// Starts a turn when the robot moves slower than the stuck threshold, and returns whether it
	/// did.
	/// </summary>
	bool HandleStuck()
	{
		if (MyRB.velocity.sqrMagnitude < minSpeedForStuckDetectionSqr)
		{
			StartCoroutine("TurnThenBackToWork", true);
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Checks the bounds in order, left, top, right, then bottom, and reports only the first one
	/// crossed. The angle is between the robot's facing and the inward direction, signed by the dot
	/// of its right vector with that direction. Example: past the left edge facing +z, inward is
	/// +x, so the angle is 90, and right is +x, so it stays +90. Positive yaw torque then turns it
	/// toward +x.
	/// </summary>
	bool AvoidEdges(out float angle)
	{
		if (MyTransform.position.x < MaxTopLeft.x) {
			angle = Vector3.Angle(Vector3.right, MyTransform.forward);
			float angleSign = Vector3.Dot(MyTransform.right, Vector3.right);
			angle = angleSign < 0 ? angle*-1 : angle;
			return true;
		}
		else if (MyTransform.position.z > MaxTopLeft.y) {
			angle = Vector3.Angle(Vector3.back, MyTransform.forward);
			float angleSign = Vector3.Dot(MyTransform.right, Vector3.back);
			angle = angleSign < 0 ? angle*-1 : angle;
			return true;
		}
		else if (MyTransform.position.x > MaxBottomRight.x) {
			angle = Vector3.Angle(Vector3.left, MyTransform.forward);
			float angleSign = Vector3.Dot(MyTransform.right, Vector3.left);
			angle = angleSign < 0 ? angle*-1 : angle;
			return true;
		}
		else if (MyTransform.position.z < MaxBottomRight.y) {
			angle = Vector3.Angle(Vector3.forward, MyTransform.forward);
			float angleSign = Vector3.Dot(MyTransform.right, Vector3.forward);
			angle = angleSign < 0 ? angle*-1 : angle;
			return true;
		}
		
		angle = 0f;
		return false;
	}
	
	IEnumerator WorkingVoice()
	{
		while(true)
		{	
			if ((MyState == RobotState.Working || MyState == RobotState.AvoidingEdge || MyState == RobotState.Turning) && workSounds != null && workSounds.Length > 0)
			{
				VoiceAudio.clip = workSounds[Random.Range(0, workSounds.Length)];
				VoiceAudio.Play ();
		
				yield return new WaitForSeconds(VoiceAudio.clip.length + Random.value*2f);
			}
			else
			{
				yield return new WaitForSeconds(1f);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		// if this is not the actual level do not even try to do anything
		if (bIsLevel == false)
		{
			return;
		}
		
		if (MyState == RobotState.Off)
		{
			EngineAudio.mute = true;
			return;
		}
		
		if (TBEditor.isEditing == true)
		{
			EngineAudio.volume = 0f;
			PunchAudio.volume = 0f;
			punchLoopAnim.weight = 0f;
			return;
		}
		else
		{
			EngineAudio.mute = false;
		}
		
		// Example: a squared speed of 100 gives 0.4 for both volume and pitch, and 1 is reached
		// near a speed of 15.8. The 0.25 floor keeps an idle engine audible.
		float targetEngineVol = Mathf.Clamp01(MyRB.velocity.sqrMagnitude / 250f);
		targetEngineVol = Mathf.Max(0.25f, targetEngineVol);
		
		EngineAudio.volume = targetEngineVol;
		EngineAudio.pitch  = targetEngineVol;
		
		punchWeight = Mathf.Clamp01(punchWeight + punchWeightChange * Time.deltaTime);
		
		PunchAudio.volume = punchWeight;
		punchLoopAnim.weight = punchWeight;
	}
	
	void RobotThink()
	{
		if (bActive == false)
		{
			return;
		}
		
		if (MyState == RobotState.Working)
		{
			float edgeAngle;
			// Checks run in priority order: edge avoidance when more than 5 degrees off the inward
			// heading, then the stuck check, then the timed turn, and otherwise wobble and push.
			if (AvoidEdges(out edgeAngle) && Mathf.Abs(edgeAngle) > 5f)
			{
				MyState = RobotState.AvoidingEdge;
			}
			else if (Time.time > timeToCheckIfStuck && HandleStuck())
			{
				print("i feel stuck");
			}
			else {
				if (Time.time > timeToTurn)
				{
					print("maybe i should turn");
					StartCoroutine("TurnThenBackToWork", true);
				}
				else {
					// A fresh random yaw torque of up to ±RandomTinyRotation each tick makes the
					// walk wander.
					Vector3 randomRotateAroundUp = new Vector3(0f, crandom() * RandomTinyRotation, 0f);
					MyForce.relativeTorque = randomRotateAroundUp;
					
					// отбросить предметы перед роботом
					RaycastHit hit;
					// Pushing happens only once the punch loop has fully faded in; Clamp01 makes
					// exactly 1 reachable.
					if (punchWeight == 1f && Physics.SphereCast(MyTransform.position+(Vector3.up*4f), 1.75f, MyTransform.forward, out hit, 10f))
					{
						if (hit.rigidbody != null && hit.rigidbody.isKinematic == false)
						{
							float pushForce = 2250f;
							// Devices below the High level get a weaker push.
							if (TBSystemSettings.DeviceLevel < TBSystemSettings.Device_Performance.High)
							{
								pushForce = 1500f;
							}
							
							// The impulse acts at the robot's own position rather than at the hit
							// point.
							hit.rigidbody.AddForceAtPosition(MyTransform.forward * pushForce, MyTransform.position, ForceMode.Impulse);
						}
					}
				}
			}
		}
		else if (MyState == RobotState.AvoidingEdge)
		{
			float angle;
			// Each tick turns toward the inward heading at BigTurnSpeed with thrust off. Within 5
			// degrees it returns to Working with the same setup as StartRobot, minus the animation
			// crossfade.
			if (AvoidEdges(out angle) == true)
			{
				MyForce.relativeForce = Vector3.zero;
				
				float turnSign = 1f;
				
				if (angle < 0f)
				{
					turnSign = -1f;
				}
				
				MyForce.relativeTorque = new Vector3(0f, turnSign * BigTurnSpeed, 0f);
				
				if (Mathf.Abs(angle) <= 5f)
				{
					MyState = RobotState.Working;	
					MyForce.relativeForce = new Vector3(0f, 0f, TargetSpeed);
					
				
					timeToCheckIfStuck = Time.time + 1.5f;
					timeToTurn = Time.time + Random.Range(BigTurnProbabilityRange.x, BigTurnProbabilityRange.y);
					MyForce.relativeTorque = Vector3.zero;
				}
			}
		}	
	}
}
