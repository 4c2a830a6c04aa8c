using UnityEngine;
using System.Collections;

public class TBDog : TBLivingObject
{
	[HideInInspector]
	public Transform targetTransform;		// our target: the car
	[HideInInspector]
	public Rigidbody targetRigidbody;

	// "public global vars"
	public float minAgentSpeed; // minimum speed the agent should have when chasing
	public float slowdownDistance;			// distance before target that agent starts slowing down so not to overstep free pieces of meat
	public float maxDistToWarpToRB;			// distance between agent and dog that dictates if we should warp agent's position
	public float ignoreDistance;			// distance/range before agent starts wandering again
	public float ignoreCountdown;			// time before agent starts to chill again
	public float chaseUntilExhausted;		// time before agent decides that target isn't worth it anymore
	public float RBForceMultiplier;			// constant used when updating forced applied to rb based on agent
	public float RBTorqueMultiplier;		// constant used when updating torque applied to rb based on agent
	public float dodgeProbabilityIncrease;	// number added to dodgeProbability after every attack
	public AudioClip[] attackAudio;			// List of audio files to pick from when "attacking"
	public AudioClip[] barkAudio;			// List of audio files to pick from when "barking"
	public AudioClip dogExcited;			// Audio clip to pick when "excited"

	private enum AgentState
	{
		Idle = 0,					// the dog is not paying attention to the target
		Barking,					// the dog noticed the target but is not doing anything else yet
		Chasing,					// the dog has been actively trying to find the target for a while
		Attacking,					// the dog is attacking the target
		Dodging,					// the dog is setting a random point
		Ignoring					// the dog is gonna stop chasing, not do anything
	}

	private Transform curTargetTransform;	// the current target of the agent made up of targetTransform and transforms in chaseTargets

	// array of birds in the level
	private Transform[] chaseTargets;
	
	private float agentRadius = 2f;			// distance agent is allowed to turn
	private float agentSpeed = 35f;			// speed of agent 
	private float agentAcceleration = 1000f;	// acceleration of agent
	private float agentAngularSpeed = 120f;	// in degrees per second
	private float agentStoppingDistance = 3f;	// the closs the agent can be before estimating it as being too close
	private float agentHeight = 3f;
	private float agentBaseOffset = .08f;
	
	private NavMeshAgent agent;				// agent which determines destination and path

	private float defaultAgentSpeed;		// keeps track of the maximum speed of the agent
	private float ignoreTime;				// current time + ignoreCountdown: when time reaches this, restart wandering
	private float chaseTime;				// time which the dog will last chasing after the target
	private float ignoreDistanceSqr;		// ignoreDistance squared
	private float maxDistToWarpToRBSqr;		// maximum distance between agent and dog before agent warps to dog's position
	private float minimumDistanceSqr;		// distance between which the dog considers that it should be trying to attack
	private float slowdownDistanceSqr;		// slowdownDistance squared

	private Rigidbody RBDog;				// reference to dog's rb
	private Collider DogCollider;			// dog's collider to ignore in collision test
	private Transform DogTransform;			// dog's transform used in movement
	private AudioSource DogAudio;			// dog's audiosource component
	private AudioSource RollAudio;			// dog's audiosource component for rolling
	private Animation AnimDog;				// dog's animation
	private ConstantForce RBDogForce;		// dog's constant force component
	private Transform AgentTransform;		// the transform on which the agent script sits (at .02 y)

	private AnimationState idleAnim;		// animation for idling
	private AnimationState chaseAnim;		// animation for chasing
	private AnimationState attackAnim1;		// animation for first attack
	private AnimationState attackAnim2;		// animation for second attack
	private AnimationState attackAnim3;		// animation for third attack

	private bool bIsLevel;					// false if we're in the main menu, true if not

	public bool TestIfInView = true;		// true if we should only notice the car if it's in view
	private bool bActive = true;				// set by doActivate/doDeactivate: if false, IWasPushed, UpdateAgent and UpdateRBForces do nothing

	private AgentState MyState; 			// keeps track of dog's state
	
	private float dodgeProbability;			// probability of agent deciding to "dodge"
	private bool bChaseBarking;				// bool to keep track if we're making a "chase bark" noise

	public override void Start()
    {
		bIsLevel = (Application.loadedLevel > 1);
		if(!bIsLevel) return;

		AgentTransform = transform;
		Vector3 spawnPos = AgentTransform.position; //PositionVehicle-esque
		Vector3 newPos = AgentTransform.position;
		newPos.y = 0;
		AgentTransform.position = newPos;

		//set agent parameters, given suitable names and values
		agent = gameObject.AddComponent<NavMeshAgent>();
		agent.radius = agentRadius;
		agent.speed = agentSpeed;
		agent.acceleration = agentAcceleration;
		agent.angularSpeed = agentAngularSpeed;
		agent.stoppingDistance = agentStoppingDistance;
		agent.height = agentHeight;
		agent.baseOffset = agentBaseOffset;
		
		if(agent != null)
		{
			defaultAgentSpeed = agent.speed;
			minimumDistanceSqr = agent.stoppingDistance*agent.stoppingDistance;
		}

		// default target is the active car
		if(targetTransform == null)
		{
			targetTransform = MeldaToSettings.ActiveCar().transform;
			targetRigidbody = MeldaToSettings.ActiveCar().rigidbody;
		}

		curTargetTransform = targetTransform;

		//find all birds in level by tag. Used for initiating pursuit
		GameObject[] birdObjects = GameObject.FindGameObjectsWithTag("Bird");
		chaseTargets = new Transform[birdObjects.Length];
		for (int i = 0; i < chaseTargets.Length; ++i)
			chaseTargets[i] = birdObjects[i].transform;
		
		//TBDogNotifyOnCollision is a script that notifies the dog if it got hoofed
		TBDogNotifyOnCollision collisionNotifier = gameObject.GetComponentInChildren<TBDogNotifyOnCollision>();
		if(collisionNotifier != null)
		{
			collisionNotifier.MyDogScript = this;	// notify dog of this script
		}

		// get rb
		RBDog = gameObject.GetComponentInChildren<Rigidbody>();
		if(RBDog == null)
		{
			Debug.LogError(this + " couldn't find rigidbody");
		}

		// get and set animations
		AnimDog = gameObject.GetComponentInChildren<Animation>();
		if(AnimDog == null) Debug.LogError(this + " couldn't find animation");

		RBDogForce = gameObject.GetComponentInChildren<ConstantForce>();
		if(RBDogForce == null) Debug.LogError(this + " couldn't find constantforce component");

		AudioSource[] dogAudioArr = gameObject.GetComponentsInChildren<AudioSource>();
		foreach(AudioSource audioSource in dogAudioArr)
		{
			if(audioSource.clip == null) DogAudio = audioSource;
			else RollAudio = audioSource;
		}
		if(DogAudio == null) Debug.LogError(this + " couldn't find audio components");
		if(RollAudio == null) Debug.LogError(this + " couldn't find audio components");

		if(AnimDog != null)
		{
			idleAnim = AnimDog["dogidle"];
			chaseAnim = AnimDog["dogchase"];
			attackAnim1 = AnimDog["dogattack1"];
			attackAnim2 = AnimDog["dogattack2"];
			attackAnim3 = AnimDog["dogattack3"];

			idleAnim.layer = 0;
			chaseAnim.layer = 0;
			chaseAnim.weight = 0f;
			chaseAnim.enabled = true;
			attackAnim1.layer = 1;
			attackAnim2.layer = 1;
			attackAnim3.layer = 1;
		}

		// switch parent for the rigidbodyhelper from inside this agent to at TBTheLevel
		if(RBDog != null)
		{
			DogTransform = RBDog.transform;
			Transform TBTheLevelTransform = DogTransform.parent.parent; 
			DogTransform.parent = TBTheLevelTransform;

			DogTransform.position = spawnPos;
		}

		// variables for movement
		slowdownDistanceSqr = slowdownDistance*slowdownDistance;
		maxDistToWarpToRBSqr = maxDistToWarpToRB*maxDistToWarpToRB;
		ignoreDistanceSqr = ignoreDistance*ignoreDistance;

		// update the agent and the forces at fixed intervals instead of every frame, which is cheaper
		InvokeRepeating("UpdateAgent", Random.value, 0.3f);
		InvokeRepeating("UpdateRBForces", Random.value, 0.05f);

		base.Start();
	}

	void Update()
	{
		if(!bIsLevel) return;
		if(RBDog == null)
		{
			Destroy(gameObject);
			return;
		}

		//update animation to show rolling ball depending on speed
		float weight = Mathf.Clamp01(RBDog.velocity.sqrMagnitude/250f);
		chaseAnim.weight = weight;
		weight = Mathf.Max (0.1f, weight);
		RollAudio.volume = weight;
		RollAudio.pitch = weight;
	}

	// return true if the dog's state isn't idle
	public override bool IsActive()
	{
		return MyState!=AgentState.Idle;
	}

	public override void doDeactivate(bool editMode)
	{
		print ("deactivate dog");
		// dog won't do anything when deactivated
		StopCoroutine("Attack");
		StopCoroutine("SetDodging");
		StopCoroutine("Ignore");
		StopCoroutine("NoticeTarget");
		StopCoroutine("AttackBark");
		StopCoroutine("ChaseBark");
		bChaseBarking = false;

		// sit the dog on down
		if(AnimDog != null)
		{
			AnimDog.Rewind();
		}else{
			Debug.LogWarning("TBDog.AnimDog is null!");
		}

		MyState = AgentState.Idle;
		bActive = false;

		// if there's a force component on this object, make sure it doesn't get applied anymore
		if(RBDogForce != null)
		{
			RBDogForce.force = Vector3.zero;
			RBDogForce.relativeForce = Vector3.zero;
			RBDogForce.torque = Vector3.zero;
			RBDogForce.relativeTorque = Vector3.zero;
		}else{
			Debug.LogWarning("TBDog.RBDogForce is null!");
		}

		base.doDeactivate(editMode);
	}

	public override void doActivate(bool editMode)
	{
		bActive = true;	// update active condition
		base.doActivate(editMode);
	}

	// after a given waitTime, see if the transform we're chasing is still close enough, if yes, transition to the "chase" state
	// otherwise transition to "idle" state
	IEnumerator NoticeTarget()
	{
		MyState = AgentState.Barking;	// update state
		float waitTime = DoAttackAnimation()+.35f;	// start attack animation and add extra wait time
		BarkAtCar(barkAudio);	// bark at car

		yield return new WaitForSeconds(waitTime);

		float targetDistanceSqr = (AgentTransform.position - curTargetTransform.position).sqrMagnitude;	// recheck our distance
		if(targetDistanceSqr <= ignoreDistanceSqr)
		{
			MyState = AgentState.Chasing;	// if close enough, transition to chase state
			chaseTime = Time.time + chaseUntilExhausted;	// reset chase time
		}else{
			MyState = AgentState.Idle;	// otherwise transition to idle state
		}
	}

	// called by notifyOnCollision
	public void IWasPushed()
	{
		if(!bActive) return;	// ignore if not active
		if(MyState == AgentState.Idle)	// consider collision only if in idle state
		{
			StartCoroutine("NoticeTarget");	// start chase procedure
		}
	}

	// picks random bark from barksToUse list
	// returns the clip's length for use in various coroutine waiting
	float BarkAtCar(AudioClip[] barksToUse)
	{
		DogAudio.clip = barksToUse[Random.Range(0, barksToUse.Length)];
		DogAudio.Play();

		return DogAudio.clip.length;
	}

	// bark, then after the bark and the given extra wait time allow chase barking again
	IEnumerator ChaseBark(float extraWaitTime)
	{
		bChaseBarking = true;
		yield return new WaitForSeconds(BarkAtCar(barkAudio)+extraWaitTime);
		bChaseBarking = false;
	}

	// raycasts from dog to the target to see if there's anything in the way
	// returns true if the car is visible
	bool TestVision()
	{
		RaycastHit hit; 
		Vector3 Origin = AgentTransform.position + Vector3.up*2;
		bool inView = true;

		// If we only want the dog to notice the car if it's in the camera's view
		if(TestIfInView)
		{
			Vector3 screenPos = Camera.main.WorldToScreenPoint(DogTransform.position);
			if(screenPos.x < 0 || 
			   screenPos.y < 0 ||
			   screenPos.x > Screen.width || 
			   screenPos.y > Screen.height)
			{
				inView = false; // out of bounds
			}
		}

		if(inView)
		{
			if(Physics.Raycast(Origin, (targetTransform.position-Origin + Vector3.up*2).normalized, out hit, ignoreDistance*1.25f))
			{
				// shoot a line from dog's head in the direction of target
				bool visionClear = true;
				Collider hitCollider = hit.collider;
				if(hitCollider != null)
				{
					if(hitCollider.tag != "PlayerCollider" && 		// see vehicle root colliders
					   hitCollider.tag != "WheelCounter")			// and wheel colliders
					{
						visionClear = false;	// something else is in the way
						print (hitCollider.gameObject);
					}
				}
				return visionClear;
			}
			else
			{
				return false;
			}
		}else{
			// the camera can't see the object
			return false;
		}
	}

	// calculate a random "dodge" position around the target and wait a couple seconds before switching back to "chase" state
	IEnumerator SetDodging(float distance)
	{
		MyState = AgentState.Dodging;	// update state

		Vector2 randPos = Random.insideUnitCircle.normalized*distance;
		agent.destination = curTargetTransform.position + new Vector3(randPos.x, 0, randPos.y);	// update destination

		yield return new WaitForSeconds(.75f + Random.value*1.5f);

		MyState = AgentState.Chasing;
		chaseTime = Time.time + chaseUntilExhausted;	// restart time
		agent.destination = curTargetTransform.position;
	}

	// stop chasing for a bit, wait a second before starting to wander, then switch back to "idle" state
	IEnumerator Ignore(float distance)
	{
		MyState = AgentState.Ignoring;

		agent.destination = AgentTransform.position;
		yield return new WaitForSeconds(.5f);

		agent.destination = AgentTransform.position + (AgentTransform.position-curTargetTransform.position).normalized*distance;
		yield return new WaitForSeconds(Random.Range(1.5f, 2.5f));

		agent.destination = AgentTransform.position;	// stop chasing
		MyState = AgentState.Idle;
	}

	// update the agent's destination
	void UpdateAgent()
	{
		// just in case
		if(targetTransform == null)
		{
			targetTransform = MeldaToSettings.ActiveCar().transform;
			targetRigidbody = MeldaToSettings.ActiveCar().rigidbody;
		}

		if(bActive && agent != null)
		{
			//find the sqr distance between the dog and the targets
			float curTargetDistanceSqr = (AgentTransform.position-targetTransform.position).sqrMagnitude;
			float dogDistanceSqr = (AgentTransform.position-DogTransform.position).sqrMagnitude;
			curTargetTransform = targetTransform;

			// cycle through the birds: a bird within range becomes the target
			foreach(Transform bird in chaseTargets)
			{
				float birdDistanceSqr = (AgentTransform.position-bird.position).sqrMagnitude;
				if(birdDistanceSqr <= ignoreDistanceSqr)
				{
					curTargetDistanceSqr = birdDistanceSqr;
					curTargetTransform = bird;
				}
			}
			
			// if the state is idle, test for chase condition
			if(MyState == AgentState.Idle)
			{
				if(curTargetTransform == targetTransform)
				{ 
					// if the target is the car, we need to do a test to see if it's visible or not
					if(curTargetDistanceSqr <= ignoreDistanceSqr && TestVision())
					{ // if close and visible, start "notice target" sequence
						StartCoroutine("NoticeTarget");
					}
				}else{
					// we're only chasing birds, so don't bother testing for visible distance, just go
					if(curTargetDistanceSqr <= ignoreDistanceSqr)
					{
						StartCoroutine("NoticeTarget");
					}
				}
			}
			else if(MyState == AgentState.Chasing)
			{
				// decrement dodgeProbability only if we're in the "chasing" state
				dodgeProbability -= dodgeProbabilityIncrease*.1f;

				if(Time.time >= chaseTime)
				{
					// if the dog has been chasing for too long, ignore the car
					StartCoroutine("Ignore", 30f);
				}
				else if(curTargetDistanceSqr <= ignoreDistanceSqr)
				{
					// reset chase condition for "I quit" mode
					ignoreTime = Time.time + ignoreCountdown;	// reset time
					agent.destination = curTargetTransform.position; // stay after the target
				}
				else if(Time.time >= ignoreTime)
				{
					// if target is far enough, stop chasing after a while
					agent.destination = AgentTransform.position;
					MyState = AgentState.Idle;
				}
				else
				{
					agent.destination = curTargetTransform.position;
				}
			}else if(MyState == AgentState.Dodging)
			{
				if(curTargetDistanceSqr <= ignoreDistanceSqr)
				{
					ignoreTime = Time.time + ignoreCountdown;	// reset time and don't do anything
				}
				else
				{
					// immediately transition back to "chasing" state
					agent.destination = curTargetTransform.position;
					MyState = AgentState.Chasing;
					chaseTime = Time.time + chaseUntilExhausted;	// reset chase time
					StopCoroutine("SetDodging");
				}
			}

			//
			// slowdown and/or warping check
			//
			if(MyState == AgentState.Attacking)
			{
				agent.speed = 0;
			}
			else if(MyState == AgentState.Barking)
			{
				agent.speed = 5;
			}
			else if(MyState == AgentState.Ignoring)
			{
				agent.speed = 10;
			}
			else if(maxDistToWarpToRBSqr < dogDistanceSqr)
			{
				// if the dog is too far behind the agent, move the agent back to the dog
				// this occurs a lot when making u-turns at high speeds, sometimes the agent gets far behind
				// and sometimes it tries to go back/escape some obstacle
				agent.Warp(DogTransform.position);
			}
			else if(curTargetDistanceSqr <= slowdownDistanceSqr)
			{
				// the reason we do this math stuff is that we want the dog to stop slowing down at a certain distance,
				// but we also want there to be a maximum speed when the dog is further away
				// below is the calculation:
				float distanceToStart = slowdownDistanceSqr - minimumDistanceSqr;
				float curDistance = curTargetDistanceSqr - minimumDistanceSqr;
				agent.speed = Mathf.Max(minAgentSpeed, defaultAgentSpeed*(curDistance/distanceToStart));   // keep the min
			}
			else
			{
				agent.speed = defaultAgentSpeed;
			}

			// make a "chasing" dog bark sometimes
			if(MyState == AgentState.Chasing && !bChaseBarking
			   && curTargetDistanceSqr>minimumDistanceSqr*5f && Random.value < .5f)
			{
				StartCoroutine("ChaseBark", Mathf.Min(.25f, Random.value));
			}

			// while dodging, chasing or attacking, sometimes give up if the car is flipped
			if(MyState == AgentState.Dodging || MyState == AgentState.Chasing || MyState == AgentState.Attacking)
			{
				// stop dog from chasing the car if flipped upside-down
				if(MeldaToSettings.CheckUpsideDown() && Random.value < .33f)
				{
					StopCoroutine("Attack");
					StopCoroutine("SetDodging");
					StartCoroutine("Ignore", 30f);	// ignore for a bit
					return;
				}
			}
			
			if(MyState == AgentState.Chasing && curTargetDistanceSqr<=minimumDistanceSqr*5 && !MeldaToSettings.CheckUpsideDown())
			{ // attack if in close range while not flipped

				float waitTime = 0f;
				if(curTargetTransform == targetTransform)
				{
					if(targetRigidbody.velocity.sqrMagnitude<10f*10f)
					{
						waitTime = Random.Range(0f, .3f);
						if(Random.value < .4f)
						{
							DogAudio.clip = dogExcited;
							waitTime = dogExcited.length;
							DogAudio.Play();
						}
					}
				}
				StartCoroutine("Attack", waitTime);
			}
		}
	}

	// start dog animation and returns clip length
	float DoAttackAnimation()
	{ 	// returns the animation time
		float animTime = 0;
		string animName = string.Empty;

		// select random animation from list
		int animSelector = Random.Range(0, 3);
		if(animSelector == 0)
		{
			animName = attackAnim1.name;
			animTime = attackAnim1.length;
		}
		else if(animSelector == 1)
		{
			animName = attackAnim2.name;
			animTime = attackAnim2.length;
		}
		else if(animSelector == 2)
		{
			animName = attackAnim3.name;
			animTime = attackAnim3.length;
		}

		AnimDog.CrossFade(animName, .15f);
		return animTime;
	}

	// keeps barking while a decreasing probability check passes, waiting for each bark plus a random amount of sec
	IEnumerator AttackBark()
	{
		float baseProbability = 1;
		while(Random.value <= baseProbability)
		{
			yield return new WaitForSeconds(BarkAtCar(attackAudio)+Mathf.Min(.33f, Random.value));
			baseProbability -= Random.value;
		}
	}

	// attack the nearest target after given waitTime
	IEnumerator Attack(float waitTime)
	{
		MyState = AgentState.Attacking;

		yield return new WaitForSeconds(waitTime);

		// do a final check to see if we're actually close enough, and if so get distance
		float targetDistanceSqr = (DogTransform.position - curTargetTransform.position).sqrMagnitude;
		waitTime = DoAttackAnimation();	// start animation and get its length
		StartCoroutine("AttackBark");
		if(curTargetTransform == targetTransform && 
		   targetDistanceSqr <= minimumDistanceSqr*7 &&
		   targetRigidbody != null)
		{
			targetRigidbody.AddExplosionForce(17500f, DogTransform.position + DogTransform.forward*2.75f, 50f, .15f, ForceMode.Impulse);	// move car out of the way
		}

		yield return new WaitForSeconds(waitTime*1.25f + Random.value*.33f);

		// if the target is still close, transition back to chase state
		// but only after we test to see it it's time to leave intead
		if(curTargetTransform == targetTransform)
		{
			if( targetRigidbody.velocity.sqrMagnitude<10f*10f && // only dodge if the target isn't moving
			    Random.value < dodgeProbability)
			{ // check dodgeProbability every time (resets every time it's used that test passes)
				StartCoroutine("SetDodging", 7.5f);	// dodge around target
				dodgeProbability = 0f;
				yield break;
			}
			
		}
		
		MyState = AgentState.Chasing;
		chaseTime = Time.time + chaseUntilExhausted;	// reset chase time
		
		dodgeProbability += dodgeProbabilityIncrease;
	}

	//
	// modifying forces applied to the rb to move it towards agent and turn in agent's direction
	//
	// Transforms forae applied to RB are multiplied inline based on RBForceMultiplier and RBTorqueMutliplier
	//
	void UpdateRBForces()
	{
		if(!bActive) return;

		// get distance between target and dog's transform
		float targetDistanceSqr = (DogTransform.position-curTargetTransform.position).sqrMagnitude;

		Vector3 forceToApply = ((AgentTransform.position-DogTransform.position))*RBForceMultiplier;

		//
		// set the constant force component on the dog's rb
		//
		if(RBDogForce == null)
		{
			Destroy(gameObject);
			return;
		}
		RBDogForce.force = forceToApply;

		//
		// Calculate turning amount and direction for the dog's rb
		//
		float angle = 0f;		// angle the dog should turn
		float dir = 0f;	// used to make the dog turn to the left or right
		float lrModifier = 1;	// modifier for turning
		if(MyState == AgentState.Barking || MyState == AgentState.Attacking || 
		   (targetDistanceSqr <= minimumDistanceSqr*10f && MyState != AgentState.Ignoring))
		{
			angle = Vector3.Angle(curTargetTransform.position - DogTransform.position, DogTransform.forward);
			dir = Vector3.Dot(DogTransform.right, curTargetTransform.position - DogTransform.position);
			angle = (dir<0) ? angle * -1 : angle; 
			lrModifier = .5f;
			AgentTransform.rotation = DogTransform.rotation;	// lock agent to dog
		}
		else
		{
			angle = Quaternion.Angle(AgentTransform.rotation,DogTransform.rotation);
			dir = Vector3.Dot(AgentTransform.right, DogTransform.forward);
			angle = (dir>0) ? angle * -1 : angle; 

		}
		Vector3 torqueToApply = new Vector3(0,angle,0);

		RBDogForce.torque = torqueToApply*RBTorqueMultiplier*lrModifier;
	}
}
