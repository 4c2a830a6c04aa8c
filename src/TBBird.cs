/*
 * Drives a physics bird that idles and chirps on the ground, takes off when its target or a
 * "Dog"-tagged object comes within range, flees using forward force and yaw torque, then glides
 * until it finds open ground and lands. Start gathers the edge markers, components and avoid
 * targets, then schedules BirdThink every 0.05 s and CheckGround every 0.5 s. BirdThink picks the
 * nearest threat, turns its distance into distToTargetLerp (0 out of range, 1 on top of the bird)
 * and steps the MyState machine. Coroutines handle lift-off, landing and voice clips, and Update
 * blends the landing pose. CheckGround sets HeightControlForce, which HandleStuck adds into the
 * ConstantForce on each think tick.
 */
using UnityEngine;
using System.Collections;

public class TBBird : TBLivingObject
{
	
	enum BirdState
	{
		Idle,
		LiftOff,
		Hovering,
		Fleeing,
		LookingForLandingSpot,
		Landing,
	}

	
	[HideInInspector] public Transform targetTransform;
	/// <summary>
	/// Threat chosen on the last BirdThink tick: either targetTransform or the closest avoid target
	/// that is nearer than it.
	/// </summary>
	Transform curTargetTransform = null;
	public Transform topLeftMarker;
	public Transform bottomRightMarker;
	public float EdgeOffset;
	public float ignoreDistance;
	public float ignoreDistanceOthers;
	public float ignoreCountdownTime;
	public float MinFlightSpeed;
	public float MaxFlightSpeed;
	public float TorqueMultiplier;
	public float RandomRotateAmount;
	public float HeightTest;
	public float LiftAdjust;
	public float StuckExtraRise;
	/// <summary>
	/// Replaces the random-turn scale while the bird counts as stuck.
	/// </summary>
	public float StuckTurnMultiplier; //How strong to apply an additional torque if being stuck
	public float DescentAdjust;
	public float LLSLiftAdjust;
	public float LLSDescentAdjust;
	public float LandRadius;
	public bool forceLife 			= false;
	private Transform[] avoidTargets;

	public AudioClip[] tweetSounds;
	public AudioClip[] chasedSounds;
	
	/// <summary>
	/// Squared radii so distance tests can compare sqrMagnitude directly, with no square root.
	/// </summary>
	private float ignoreDistanceSqr = 0f;
	private float ignoreDistanceOthersSqr = 0f;
	/// <summary>
	/// Absolute Time.time deadline; until it passes, the bird keeps fleeing or keeps circling
	/// before it tries to land.
	/// </summary>
	private float ignoreTimer		= 0f;
	private float minSpeedForStuckDetectionSqr = 0f;
	/// <summary>
	/// 0 when the chosen threat is at or beyond its radius, rising to 1 as it reaches the bird;
	/// sets flight speed, animation speed and wing pitch.
	/// </summary>
	private float distToTargetLerp = 0f;
	private float currentFlySpeed = 0f;

	/// <summary>
	/// x holds a world x bound and y holds a world z bound; both are inset from the markers by
	/// EdgeOffset.
	/// </summary>
	private Vector2 MaxTopLeft 			= Vector2.zero;
	private Vector2 MaxBottomRight 		= Vector2.zero;
	private ConstantForce RBBirdForce	= null;
	private Rigidbody RBBird			= null;
	private Animation AnimBird			= null;
	private Transform MyTransform;
	public AudioClip[] wingSounds;
	private AudioSource BirdAudio;
	private AudioSource WingsAudio;
	
	private Vector3 HeightControlForce 	= Vector3.zero;
	private AnimationState idleAnim		= null;
	private AnimationState flyAnim		= null;
	private AnimationState liftOffAnim	= null;
	private AnimationState landAnim		= null;
	private Collider[] MyColliders		= null;
	
	//Level check
	private bool bIsLevel = false;
	/// <summary>
	/// Cleared while deactivated or while TBEditor.isEditing was set at Start, which freezes the
	/// think, update and collision logic.
	/// </summary>
	private bool bActive = true;
	
	/*
	idle = no ground touching, idle animation, trying to chirp
	lift off = mousing over/touching, lift off
	hovering = trying to sense threats, wings flap
	fleeing = wing flap
	finding ground = glide
	landing = touch ground, idle
	*/
	private BirdState MyState = BirdState.Idle;
	/// <summary>
	/// Landing blend progress from 0 to 1; Update advances it from the pose saved in
	/// landFromPosition and landFromRotation.
	/// </summary>
	private float landLerp = 1f;
	private Quaternion landFromRotation = Quaternion.identity;
	private Vector3 landFromPosition = Vector3.zero;

	private void OnCollisionEnter(Collision collision)
	{
		if(!bIsLevel)
		{
			return;
		}
		if (!bActive)
		{
			return;
		}
		// Any collision scares a grounded bird into flight at once, skipping the lift-off
		// animation.
		if( MyState == BirdState.Idle )
		{
			StartFlight(true);
			BirdAudio.clip = scaredSound;
			BirdAudio.Play();
		}
		else if( collision.transform == targetTransform )//target hit us
		{
			// sqrMagnitude 1500 corresponds to a relative speed of about 38.7 units per second.
			if( collision.relativeVelocity.sqrMagnitude > 1500 )
			{
				BirdAudio.clip = scaredSound;
				BirdAudio.Play();
			}
		}
	}
	
	public override void Start ()
	{
		//Level check
		bIsLevel = ((Application.loadedLevel > 1) || forceLife);
		
		// bIsLevel is true only when the loaded scene index is above 1 or forceLife is set;
		// otherwise nothing is set up and every Unity callback here returns early.
		if(!bIsLevel)
		{
			return;
		}
	
		MyTransform = transform;
		// The mask is inverted once here, so the landing CheckSphere finds anything outside the
		// layers set in the inspector.
		GroundLayer = ~GroundLayer;
	
		if(topLeftMarker == null)
		{
			GameObject topLeftEdgeMarker = GameObject.Find("topLeftEdgeMarker");
			if(topLeftEdgeMarker == null)
			{
				topLeftEdgeMarker = GameObject.Find("leftEdgeMarker");
			}
			if(topLeftEdgeMarker != null)
			{
				topLeftMarker = topLeftEdgeMarker.transform;
			}
			else
			{
				Debug.LogError(ToString() + " couldn't find topLeftEdgeMarker");
			}
		}
		
		if(bottomRightMarker == null)
		{
			GameObject bottomRightEdgeMarker = GameObject.Find("bottomRightEdgeMarker");
			if(bottomRightEdgeMarker == null)
			{
				bottomRightEdgeMarker = GameObject.Find("rightEdgeMarker");
			}
			if(bottomRightEdgeMarker != null)
			{
				bottomRightMarker = bottomRightEdgeMarker.transform;
			}
			else
			{
				Debug.LogError(ToString() + " couldn't find bottomRightEdgeMarker");
			}
		}
		
		// Later lines use the markers directly, so at least one name in each lookup pair has to
		// resolve for Start to continue.
		MaxTopLeft = new Vector2(topLeftMarker.position.x + EdgeOffset, topLeftMarker.position.z - EdgeOffset);
		MaxBottomRight = new Vector2(bottomRightMarker.position.x - EdgeOffset, bottomRightMarker.position.z + EdgeOffset);
		
		// With no target assigned, the transform of the object returned by
		// MeldaToSettings.ActiveCar() is used; with forceLife and no car, the top-left marker
		// stands in.
		if(targetTransform == null)
		{
			GameObject theCar = MeldaToSettings.ActiveCar();
			if(theCar != null)
			{
				targetTransform = theCar.transform;
			}
			else if( forceLife )
			{
				//idling so make target the left edge so we don't hit it...
				targetTransform = topLeftMarker;
			}
		}
		curTargetTransform = targetTransform;
		
		// Avoid targets are gathered once here and again in doActivate, so "Dog" objects spawned
		// later are only seen after reactivation.
		GameObject[] avoidList = GameObject.FindGameObjectsWithTag("Dog");
		avoidTargets = new Transform[avoidList.Length];
		for(int i = 0; i < avoidTargets.Length; i++)
		{
			avoidTargets[i] = avoidList[i].transform;
		}
		
		TBBirdAnimEvents animEventScript = GetComponentInChildren<TBBirdAnimEvents>();
		if( animEventScript != null )
		{
			animEventScript.MyBirdScript = this;
		}
		
		RBBird = rigidbody;
		if( RBBird == null )
		{
			Debug.LogError(ToString() + " couldn't find rigidbody");
		}
		AnimBird = GetComponentInChildren<Animation>();
		if( AnimBird == null )
		{
			Debug.LogError(ToString() + " couldn't find animation");
		}
		RBBirdForce = constantForce;
		if( RBBirdForce == null )
		{
			Debug.LogError(ToString() + " couldn't find constantforce component");
		}
		
		MyColliders = GetComponentsInChildren<Collider>();
		
		AudioSource[] MyAudioSources = GetComponentsInChildren<AudioSource>();
		foreach( AudioSource audioComponent in MyAudioSources )
		{
			// An audio source without a clip becomes the wing channel and one with a clip the
			// voice channel; when several match, the last one found wins.
			if( audioComponent.clip == null )//wings sound doesn't have a clip
			{
				WingsAudio = audioComponent;
			}
			else
			{
				BirdAudio = audioComponent;
			}
		}
		if( BirdAudio == null )
		{
			Debug.LogError(ToString() + " couldn't find audio components");
		}
		if( WingsAudio == null )
		{
			Debug.LogError(ToString() + " couldn't find audio components");
		}
		
		if( AnimBird != null )
		{
			idleAnim = AnimBird["birdIdle"];
			flyAnim = AnimBird["birdflyAnimEvents"];
			liftOffAnim = AnimBird["birdliftoffAnimEvents"];
			// Lift-off plays at double speed, and BirdLiftOff waits length/speed to match.
			liftOffAnim.speed = 2.0f;
			landAnim = AnimBird["birdlandAnimEvents"];
		}
		
		// Equals (0.1·MinFlightSpeed)²: with MinFlightSpeed 20 this is 4, so the bird counts as
		// stuck below 2 units/s.
		minSpeedForStuckDetectionSqr = MinFlightSpeed*MinFlightSpeed*0.01f;
		ignoreDistanceSqr = ignoreDistance*ignoreDistance;
		ignoreDistanceOthersSqr = ignoreDistanceOthers*ignoreDistanceOthers;
		
		// The random first delay of up to 1 s staggers the think and ground-check ticks across
		// birds.
		InvokeRepeating("BirdThink",Random.value,0.05f);
		InvokeRepeating("CheckGround",Random.value,0.5f);
		
		if (TBEditor.isEditing)
		{
			bActive = false;
		}
		
		if( !forceLife )
		{
			// A bird placed more than 1 unit above ground takes off right away instead of idling.
			if( MyTransform.position.y > 1)
			{
				StartCoroutine("BirdLiftOff");
			}
		}
		base.Start();
	}
	
	/// <summary>
	/// Counts lift-off, flight and landing as active; only the grounded idle state is inactive.
	/// </summary>
	public override bool IsActive()
	{
		return MyState != BirdState.Idle;
	}

	public override void doDeactivate(bool editMode)
	{
		// These coroutines were started by name, which is what allows the string StopCoroutine
		// calls to halt them.
		StopCoroutine("BirdLiftOff");
		StopCoroutine("BirdLand");
		StopCoroutine("ChaseSound");
		StopCoroutine("Tweet");
		// The flags are reset so BirdThink can start a new tweet or chase voice after
		// reactivation.
		bChasedSound = false;
		bTweeting = false;
		
		bActive = false;
		if( RBBird != null )
		{
			RBBird.isKinematic = false;
		} else {
			Debug.LogWarning("TBBird.RBBird is null!");
		}
		// Resetting the state, animation and every ConstantForce channel leaves the bird grounded
		// and motionless until doActivate runs.
		MyState = BirdState.Idle;
		if( AnimBird != null )
		{
			AnimBird.Rewind(liftOffAnim.name);
			AnimBird.CrossFade(idleAnim.name,0.15f);
		} else {
			Debug.LogWarning("TBBird.AnimBird is null!");
		}
		
		if( RBBirdForce != null )
		{
			RBBirdForce.force = Vector3.zero;
			RBBirdForce.relativeForce = Vector3.zero;
			RBBirdForce.torque = Vector3.zero;
			RBBirdForce.relativeTorque = Vector3.zero;
		} else {
			Debug.LogWarning("TBBird.RBBirdForce is null!");			
 		}

        base.doDeactivate (editMode);
	}

	public override void doActivate(bool editMode)
	{
		bActive = true;
        // Kinematic keeps physics from moving the bird until a lift-off or StartFlight clears it.
        RBBird.isKinematic = true;
		
		GameObject[] avoidList = GameObject.FindGameObjectsWithTag("Dog");
		avoidTargets = new Transform[avoidList.Length];
		for(int i = 0; i < avoidTargets.Length; i++)
		{
			avoidTargets[i] = avoidList[i].transform;
		}
	
        if( MyTransform.position.y > 1)
		{
			StartCoroutine("BirdLiftOff");
		}

		base.doActivate(editMode);
	}

	public void WingsFlap()
	{
		if( wingSounds.Length > 0 )
		{
			WingsAudio.clip = wingSounds[Random.Range(0,wingSounds.Length)];
			// Wing pitch goes from 1.0 with no threat in range up to 1.75 when the threat is on
			// top of the bird.
			WingsAudio.pitch = 1.0f + distToTargetLerp*0.75f;
			WingsAudio.Play();
		}
	}

	void StartFlight(bool bSmooth)
	{
		RBBird.isKinematic = false;
		// Starts the grace period; BirdThink moves from Hovering to looking for a landing spot
		// only once it ends.
		ignoreTimer = Time.time + ignoreCountdownTime;
		if( bSmooth )
		{
			AnimBird.CrossFade(flyAnim.name, 0.15f);
		}
		else
		{
			AnimBird.Play(flyAnim.name);
		}
		MyState = BirdState.Hovering;
	}

	IEnumerator BirdLiftOff()
	{
	    if (bActive)
	    {
	      bTweeting = false;
    	  MyState = BirdState.LiftOff;
	      RBBird.isKinematic = false;
	      AnimBird.CrossFade(liftOffAnim.name, 0.15f);
	      BirdAudio.clip = scaredSound;
	      BirdAudio.Play();
	      
	      // liftOffAnim.speed is 2, so this waits half the clip's length before flying.
	      yield return new WaitForSeconds(liftOffAnim.length/liftOffAnim.speed);
	      
	      StartFlight(false);
	    }

		yield return new WaitForEndOfFrame();
	}
	
	IEnumerator BirdLand(float waitTime)
	{
		// The starting pose is saved before the wait, so Update lerps from where the bird was when
		// landing began.
		MyState = BirdState.Landing;
		landLerp = 0;
		landFromPosition = MyTransform.position;
		landFromRotation = MyTransform.rotation;
		
		yield return new WaitForSeconds(waitTime);
		AnimBird.CrossFade(landAnim.name, 0.15f);
		// Kinematic stops the ConstantForce from pushing the bird while Update moves it to the
		// ground.
		RBBird.isKinematic = true;
		
		yield return new WaitForSeconds(landAnim.length);
		AnimBird.CrossFade(idleAnim.name, 0.15f);
		
	}	
	
	float crandom()
	{
		// Uniform random value in the range -1 to 1, used for wandering torque.
		return (0.5f - Random.value)*2f;
	}
	
	void CheckGround()
	{
		
		if( MyState == BirdState.Fleeing )
		{
			// The ray starts 8 units up and 2.5 units ahead and casts down HeightTest units; a hit
			// means ground or an obstacle is near, so the bird climbs, and otherwise it descends.
			Vector3 raySource = MyTransform.position + MyTransform.forward*2.5f + Vector3.up*8f;
			if( Physics.Raycast(raySource,-Vector3.up,HeightTest) )
			{
				HeightControlForce = new Vector3(0,Mathf.Abs(LiftAdjust),0);
			} else {
				HeightControlForce = new Vector3(0,-Mathf.Abs(DescentAdjust),0);
			}
		}
		else if( MyState == BirdState.LookingForLandingSpot )
		{
			// Same probe as in fleeing, but using the gentler LLS lift and descent values while
			// gliding.
			Vector3 raySource = MyTransform.position + MyTransform.forward*2.5f + Vector3.up*8f;
			if( Physics.Raycast(raySource,-Vector3.up,HeightTest) )
			{
				HeightControlForce = new Vector3(0,Mathf.Abs(LLSLiftAdjust),0);
			} else {
				HeightControlForce = new Vector3(0,-Mathf.Abs(LLSDescentAdjust),0);
			}
		}
	}
	
	void Update ()
	{
		if(!bIsLevel)
		{
			return;
		}	
		if (!bActive)
		{
			return;
		}
		if( MyState == BirdState.Landing )
		{
			// Any threat inside its radius cancels the landing and restarts flight.
			if( distToTargetLerp > 0 )
			{
				StopCoroutine("BirdLand");
				StartFlight(true);
			}
			else
			{
				// Takes landAnim.length seconds to reach 1; position moves toward the current x
				// and z at y = 0, and rotation keeps only yaw so the bird ends up upright.
				landLerp = Mathf.Min(1f,landLerp + Time.deltaTime/landAnim.length);
				
				Vector3 toPos = MyTransform.position;
				toPos.y = 0;
				
				Quaternion toRot = Quaternion.Euler(0,MyTransform.eulerAngles.y,0);
				
				MyTransform.position = Vector3.Lerp(landFromPosition,toPos,landLerp);
				MyTransform.rotation = Quaternion.Slerp(landFromRotation,toRot,landLerp);
				
				// Mathf.Min clamps landLerp to exactly 1, so this equality test does succeed.
				if( landLerp == 1 )
				{
					MyState = BirdState.Idle;
				}
			}
		}
	}
	
	/// <summary>
	/// Checks the left, top, right and bottom bounds in that order and only the first one crossed
	/// counts; it returns the signed angle between the heading and the inward axis, and that sign
	/// makes the torque turn the bird back inside.
	/// </summary>
	bool AvoidEdges(out float angle)
	{
		if( MyTransform.position.x < MaxTopLeft.x )
		{
			angle = Vector3.Angle(Vector3.right, MyTransform.forward);
			float angleSign = Vector3.Dot(MyTransform.right, Vector3.right);
			angle = angleSign < 0 ? angle * -1 : angle;
			return true;
		}
		else if (MyTransform.position.z > MaxTopLeft.y)
		{
			angle = Vector3.Angle(Vector3.back, MyTransform.forward);
			float angleSign = Vector3.Dot(MyTransform.right, Vector3.back);
			angle = angleSign < 0 ? angle * -1 : angle;
			return true;
		}
		else if (MyTransform.position.x > MaxBottomRight.x)
		{
			angle = Vector3.Angle(Vector3.left, MyTransform.forward);
			float angleSign = Vector3.Dot(MyTransform.right, Vector3.left);
			angle = angleSign < 0 ? angle * -1 : angle;
			return true;
		}
		else if (MyTransform.position.z < MaxBottomRight.y)
		{
			angle = Vector3.Angle(Vector3.forward, MyTransform.forward);
			float angleSign = Vector3.Dot(MyTransform.right, Vector3.forward);
			angle = angleSign < 0 ? angle * -1 : angle;
			return true;
		}
		angle = 0;
		return false;
	}
	
	bool HandleStuck(out float TurnMultiplier)
	{
		//detect when velocity drops, or bird gets upside down, make it fly up
		
		bool bStuck = false;
		TurnMultiplier = 1.0f;
		if(RBBird.velocity.sqrMagnitude < minSpeedForStuckDetectionSqr)
		{
			TurnMultiplier = StuckTurnMultiplier;
			bStuck = true;
		}
	
		// Besides low speed, a pitch or roll tilt of more than 25° either way (euler values from
		// 25 to 335) also adds StuckExtraRise to the lift.
		if(bStuck || MyTransform.eulerAngles.x > 25 && MyTransform.eulerAngles.x < 360-25 || MyTransform.eulerAngles.z > 25 && MyTransform.eulerAngles.z < 360-25)
		{
			RBBirdForce.force = new Vector3(0,StuckExtraRise,0) + HeightControlForce;
		}
		else
		{
			RBBirdForce.force = HeightControlForce;
		}
		return bStuck;
	}

	public AudioClip scaredSound;
	public LayerMask GroundLayer;

	float Voice(AudioClip[] voicesToUse)
	{
		if(voicesToUse.Length > 0)
		{
			BirdAudio.clip = voicesToUse[Random.Range(0,voicesToUse.Length)];
			BirdAudio.Play();
		}
		// With an empty array, no new clip plays and the length of the clip already assigned is
		// returned.
		return BirdAudio.clip.length;
	}
	
	private bool bChasedSound = false;
	IEnumerator ChaseSound(float extraWaitTime)
	{
		bChasedSound = true;
		// The flag stays set for the clip length plus the extra delay, so voices don't overlap and
		// their spacing varies.
		yield return new WaitForSeconds(Voice(chasedSounds) + extraWaitTime);
		bChasedSound = false;
	}
	
	private bool bTweeting = false;
	IEnumerator Tweet(float extraWaitTime)
	{
		bTweeting = true;
		yield return new WaitForSeconds(Voice(tweetSounds) + extraWaitTime);
		bTweeting = false;
	}
	
	void BirdThink()
	{
		if (!bActive)
		{
			return;
		}
		// Dereferenced on every tick, so targetTransform must be set whenever the bird is active.
		float distToTargetSqr = (MyTransform.position - targetTransform.position).sqrMagnitude;
		float usedIgnoreDistanceSqr = ignoreDistanceSqr;
		curTargetTransform = targetTransform;
		foreach( Transform avoidTarget in avoidTargets )
		{
			if( avoidTarget != null )
			{
				float avoidTargetDistSqr = (MyTransform.position - avoidTarget.position).sqrMagnitude;
				// A dog replaces the main target only if it is inside its own radius and closer,
				// and then its radius is used to normalize the distance.
				if( avoidTargetDistSqr <= ignoreDistanceOthersSqr )
				{
					if( avoidTargetDistSqr < distToTargetSqr )
					{
						distToTargetSqr = avoidTargetDistSqr;
						usedIgnoreDistanceSqr = ignoreDistanceOthersSqr;
						curTargetTransform = avoidTarget;
					}
				}
			}
		}
		
		// Example: with ignoreDistance 10 (sqr 100) and the threat 5 units away, 25/100 = 0.25
		// gives a lerp of 0.75; at 10 units or more it is 0.
		distToTargetLerp = 1f - Mathf.Min(1f,distToTargetSqr/usedIgnoreDistanceSqr);
		
		if(MyState == BirdState.Idle)
		{
			//idle tweet and chirp
			if(distToTargetLerp > 0)
			{
				//start lift off
				StartCoroutine("BirdLiftOff");
			}
			else
			{
				if(!bTweeting)StartCoroutine("Tweet",Random.value*3);
			}
			
		}
		else if(MyState == BirdState.Hovering )
		{
			if( distToTargetLerp > 0 )//gone into radius - flee
			{
				MyState = BirdState.Fleeing;
			}
			else if( ignoreTimer <= Time.time )//else find landing spot
			{
				MyState = BirdState.LookingForLandingSpot;
			}
		}
		else if(MyState == BirdState.Fleeing )
		{
			if( distToTargetLerp > 0 )
			{
				// The grace period restarts while the threat stays in range, so the bird keeps
				// fleeing for ignoreCountdownTime after it leaves.
				ignoreTimer = Time.time + ignoreCountdownTime;
				if(!bChasedSound)StartCoroutine("ChaseSound",Random.value);//Randomizes when voices play.
			}
			else if( ignoreTimer <= Time.time )
			{
				MyState = BirdState.LookingForLandingSpot;
				return;
			}
			
			//Speed based on distance to target
			currentFlySpeed = Mathf.Lerp(MinFlightSpeed,MaxFlightSpeed,distToTargetLerp);
			// The flap animation runs at 1x with no threat in range and up to 2x when the threat
			// is on top of the bird.
			flyAnim.speed = 1f + distToTargetLerp;
			
			float randomTurnMultiplier = 1f;
			bool bIsStuck = HandleStuck(out randomTurnMultiplier);
			
			//Move forward
			Vector3 moveForce = new Vector3(0,0,currentFlySpeed);
			RBBirdForce.relativeForce = moveForce;
			
			float betweenAngle = 0;
			bool bEdges = AvoidEdges(out betweenAngle);
			if( !bIsStuck && !bEdges )//away from edges, avoid curTargetTransform
			{
				betweenAngle = Vector3.Angle(curTargetTransform.position - MyTransform.position,MyTransform.forward);
    			float targetSide = Vector3.Dot(MyTransform.right, curTargetTransform.position-MyTransform.position);
				// The angle is negated when the target is on the right, so the torque turns the
				// bird away from the target.
				betweenAngle = targetSide > 0 ? betweenAngle * -1 : betweenAngle;
				//turn away based on distance from target
				float useDist = distToTargetLerp;
				// Only true when the threat is out of range (lerp 0), so turning away still
				// happens at a minimum of 40% strength; for example, a target 90° off gives 36°.
				if( usedIgnoreDistanceSqr < distToTargetSqr )
				{
					//target is far away so make our distance seem like somewhere between the OK distance and the target
					//much easier to work with in this way
					useDist = Mathf.Max(0.4f,distToTargetLerp);
				}
				betweenAngle *= useDist;
			}
			
			// Being stuck scales the random wander by StuckTurnMultiplier, which helps the bird
			// turn free.
			Vector3 torqueForce = new Vector3(0,betweenAngle*TorqueMultiplier + crandom()*RandomRotateAmount*randomTurnMultiplier,0);
			RBBirdForce.torque = torqueForce;
		}
		else if(MyState == BirdState.LookingForLandingSpot )
		{
			float betweenAngle = 0;
			bool bEdges = AvoidEdges(out betweenAngle);
			
			if( distToTargetLerp > 0 )
			{
				MyState = BirdState.Fleeing;
				return;
			}
			else if(ignoreTimer <= Time.time)
			{
				//come to rest
				if( !bEdges )
				{
					// The probe sits at ground height under the bird, and the bird's own colliders
					// are turned off so the sphere cannot detect the bird itself.
					Vector3 checkLandingPoint = new Vector3(MyTransform.position.x,0,MyTransform.position.z);
					foreach( Collider bcol in MyColliders )
					{
						if( bcol != null )
						{
							bcol.enabled = false;
						}
					}
					// An occupied spot keeps the bird gliding at minimum speed for another
					// countdown; a clear spot stops the forward force and lands after 0.25 s.
					if( Physics.CheckSphere(checkLandingPoint,LandRadius,GroundLayer) )
					{
						currentFlySpeed = MinFlightSpeed;
						ignoreTimer = Time.time + ignoreCountdownTime;
					}
					else
					{
						currentFlySpeed = 0;
						StartCoroutine("BirdLand",0.25f);
					}
					foreach( Collider bcol in MyColliders )
					{
						if( bcol != null )
						{
							bcol.enabled = true;
						}
					}
				}
			}
			else if(!bTweeting)
			{
				StartCoroutine(Tweet(Random.value*3));
			}
		
			//has left radius, still some ignore time
			
			float turnMultiplier = 1f;
			// Forces are reapplied on every tick while looking for a landing spot, and
			// currentFlySpeed keeps its last fleeing value until a landing check changes it.
			bool bIsStuck = HandleStuck(out turnMultiplier);
			
			//Move forward
			Vector3 moveForce = new Vector3(0,0,currentFlySpeed);
			RBBirdForce.relativeForce = moveForce;
			
			Vector3 torqueForce = new Vector3(0,betweenAngle*TorqueMultiplier + crandom()*RandomRotateAmount*turnMultiplier,0);
			RBBirdForce.torque = torqueForce;
		}
		
	}
}
