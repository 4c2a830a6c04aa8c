/*
 * Drives a physics-moved dog that notices the player's car or a nearby "Bird"-tagged object,
 * barks, chases, attacks with an impulse, dodges and runs off. A state machine in MyState is
 * advanced by UpdateAgent every 0.3 seconds and by named coroutines (NoticeTarget, Attack,
 * SetDodging, Ignore), which write agentDestination and the state, while UpdateAgent also sets
 * agentSpeed. UpdateRBForces reads these every 0.05 seconds and turns them into ConstantForce
 * force and torque, while Update maps rigidbody speed onto the chase animation and rolling sound.
 * The timed updates are only scheduled when Start sees a loaded level index above 1, and they do
 * nothing until DelayedSetActive sets bActive one second after start or activation.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class TBNewDog : TBLivingObject
{
    /// <summary>
    /// Car the dog reacts to; when unset, Start and UpdateAgent take it from
    /// MeldaToSettings.ActiveCar().
    /// </summary>
    [HideInInspector]
    public Transform targetTransform;
    [HideInInspector]
    public Rigidbody targetRigidbody;
    /// <summary>
    /// Chosen by UpdateAgent each tick: the car, or a bird within ignoreDistance that is closer
    /// than the car; the coroutines aim at it.
    /// </summary>
    private Transform curTargetTransform;

    /// <summary>
    /// Gathered in Start and rebuilt on each doActivate; destroyed entries are skipped by the null
    /// check in UpdateAgent.
    /// </summary>
    private Transform[] chaseTargets;

    /// <summary>
    /// agentSpeed's declared value, captured in Start as the full running speed that the slowdown
    /// ramp scales down from.
    /// </summary>
    private float defaultAgentSpeed;
    /// <summary>
    /// Grace deadline, renewed while the target is within ignoreDistance; once passed with the
    /// target out of range, a chase ends in Idle.
    /// </summary>
    private float ignoreTime;
    /// <summary>
    /// Deadline after which a chase gives up through Ignore; reset to now plus chaseUntilExhausted
    /// on each entry into Chasing.
    /// </summary>
    private float chaseTime;
    /// <summary>
    /// Squared distances are cached once so every range check compares sqrMagnitude without a
    /// square root.
    /// </summary>
    private float ignoreDistanceSqr;
    private float minimumDistanceSqr;
    private float slowdownDistanceSqr;

    public float minDogSpeed;
    public float slowdownDistance;
    public float ignoreDistance;
    public float ignoreCountdown;
    public float chaseUntilExhausted;
    public float RBForceMultiplier;
    public float RBTorqueMultiplier;
    /// <summary>
    /// Added to dodgeProbability after each attack that ends without a dodge; a tenth of it is
    /// subtracted on each chasing tick.
    /// </summary>
    public float dodgeProbabilityIncrease;
    public AudioClip[] attackAudio;
    public AudioClip[] barkAudio;
    public AudioClip dogExcited;

    private Rigidbody RBDog;
    private Collider DogCollider;
    private Transform DogTransform;

    /// <summary>
    /// Start tells these apart by whether the source has a clip assigned; DogAudio plays barks,
    /// RollAudio follows speed in Update.
    /// </summary>
    private AudioSource DogAudio;
    private AudioSource RollAudio;

    private Animation AnimDog;
    /// <summary>
    /// UpdateRBForces rewrites this ConstantForce; it is how the script moves and turns the dog.
    /// </summary>
    private ConstantForce RBDogForce;

    private AnimationState idleAnim;
    private AnimationState chaseAnim;
    private AnimationState attackAnim1;
    private AnimationState attackAnim2;
    private AnimationState attackAnim3;

    /// <summary>
    /// bActive gates the timers and collision handling; bIsLevel is set once in Start.
    /// </summary>
    private bool bActive;
    private bool bIsLevel;

    private DogState MyState;
    /// <summary>
    /// Chance in Attack that the dog dodges instead of resuming the chase; set to zero after a
    /// dodge and can drop below zero while chasing.
    /// </summary>
    private float dodgeProbability;

    private float spawnTime;

    /// <summary>
    /// Barking covers the NoticeTarget delay, Attacking holds still during Attack, Ignoring runs
    /// away in Ignore. IsActive treats every state except Idle as active.
    /// </summary>
    private enum DogState
    {
        Idle,
        Barking,
        Chasing,
        Attacking,
        Dodging,
        Ignoring
    }

    public override void Start()
    {
        // Level indices 0 and 1 return right here without calling base.Start or scheduling timers;
        // Update and OnCollisionEnter also exit early then.
        bIsLevel = Application.loadedLevel > 1;

        if (!bIsLevel)
            return;

        spawnTime = Time.time;

        DogTransform = transform;

        defaultAgentSpeed = agentSpeed;

        // A stopping distance of 5 gives 25; attack, bark and force checks multiply this squared
        // value by fixed factors.
        minimumDistanceSqr = agentStoppingDistance * agentStoppingDistance;

        if (targetTransform == null)
        {
            targetTransform = MeldaToSettings.ActiveCar().transform;
            targetRigidbody = MeldaToSettings.ActiveCar().rigidbody;
        }

        curTargetTransform = targetTransform;

        GameObject[] allChaseTargets = GameObject.FindGameObjectsWithTag("Bird");

        chaseTargets = new Transform[allChaseTargets.Length];

        for (int i = 0; i < chaseTargets.Length; ++i)
        {
            chaseTargets[i] = allChaseTargets[i].transform;
        }

        RBDog = GetComponentInChildren<Rigidbody>();

        if (RBDog == null)
        {
            Debug.LogError(ToString() + " couldn't find rigidbody");
        }

        AnimDog = GetComponentInChildren<Animation>();

        if (AnimDog == null)
        {
            Debug.LogError(ToString() + " couldn't find animation");
        }

        RBDogForce = GetComponentInChildren<ConstantForce>();

        if (RBDogForce == null)
        {
            Debug.LogError(ToString() + " couldn't find constantforce component");
        }

        // With several sources of either kind, the last one found wins.
        AudioSource[] sounds = GetComponentsInChildren<AudioSource>();

        foreach (AudioSource source in sounds)
        {
            if (source.clip == null)
                DogAudio = source;

            else
                RollAudio = source;
        }

        if (DogAudio == null)
        {
            Debug.LogError(ToString() + " couldn't find audio components");
        }

        if (RollAudio == null)
        {
            Debug.LogError(ToString() + " couldn't find audio components");
        }

        if (AnimDog != null)
        {
            idleAnim = AnimDog["dogidle"];
            chaseAnim = AnimDog["dogchase"];
            attackAnim1 = AnimDog["dogattack1"];
            attackAnim2 = AnimDog["dogattack2"];
            attackAnim3 = AnimDog["dogattack3"];

            // Attack clips sit on layer 1 so their crossfades override idle and chase on layer 0;
            // the chase clip stays enabled at zero weight so Update can blend it in by speed.
            idleAnim.layer = 0;
            chaseAnim.layer = 0;
            chaseAnim.weight = 0f;
            chaseAnim.enabled = true;

            attackAnim1.layer = 1;
            attackAnim2.layer = 1;
            attackAnim3.layer = 1;
        }

        slowdownDistanceSqr = slowdownDistance * slowdownDistance;
        ignoreDistanceSqr = ignoreDistance * ignoreDistance;

        // The random first delay of up to one second keeps several dogs from running these timers
        // on the same frames.
        InvokeRepeating("UpdateAgent", Random.value, 0.3f);
        InvokeRepeating("UpdateRBForces", Random.value, 0.05f);

        // While editing, bActive stays false until doActivate starts this coroutine.
        if (!TBEditor.isEditing)
            StartCoroutine("DelayedSetActive");

        base.Start();
    }

    private void Update()
    {
        if (!bIsLevel)
            return;

        if (TBEditor.isEditing)
        {
            RollAudio.volume = 0f;

            return;
        }

        // Speed 10 gives 100/250 = 0.4; from about 15.8 up the weight clamps at 1. The same weight
        // drives chase blend, roll volume and roll pitch.
        float speedWeight = Mathf.Clamp01(RBDog.velocity.sqrMagnitude / 250f);

        chaseAnim.weight = speedWeight;

        RollAudio.volume = speedWeight;

        RollAudio.pitch = speedWeight;
    }

    public override bool IsActive()
    {
        return MyState != DogState.Idle;
    }

    public override void doDeactivate(bool editMode)
    {
        // These coroutines were started by name, so they can be stopped by name. bChaseBarking is
        // cleared by hand because a stopped ChaseBark never reaches its own reset.
        StopCoroutine("Attack");
        StopCoroutine("SetDodging");
        StopCoroutine("Ignore");
        StopCoroutine("NoticeTarget");
        StopCoroutine("AttackBark");
        StopCoroutine("ChaseBark");
        bChaseBarking = false;
        StopCoroutine("DelayedSetActive");

        if (AnimDog != null)
        {
            AnimDog.Rewind();
        }
        else
        {
            Debug.LogWarning("TBDog.AnimDog is null!");
        }

        // Targeting the current position and zeroing every ConstantForce channel leaves the dog
        // still; UpdateRBForces stops rewriting them while bActive is false, though the invoked
        // timers keep firing.
        agentDestination = DogTransform.position;

        MyState = DogState.Idle;

        bActive = false;

        if (RBDogForce != null)
        {
            RBDogForce.force = Vector3.zero;
            RBDogForce.relativeForce = Vector3.zero;
            RBDogForce.torque = Vector3.zero;
            RBDogForce.relativeTorque = Vector3.zero;
        }
        else
        {
            Debug.LogWarning("TBDog.RBDogForce is null!");
        }

        base.doDeactivate(editMode);
    }

    public override void doActivate(bool editMode)
    {
        StartCoroutine("DelayedSetActive");

        // Birds added since Start become targets and destroyed ones drop out.
        GameObject[] allChaseTargets = GameObject.FindGameObjectsWithTag("Bird");

        chaseTargets = new Transform[allChaseTargets.Length];

        for (int i = 0; i < chaseTargets.Length; ++i)
        {
            chaseTargets[i] = allChaseTargets[i].transform;
        }

        base.doActivate(editMode);
    }

    private IEnumerator DelayedSetActive()
    {
        yield return new WaitForSeconds(1f);

        bActive = true;
    }

    private IEnumerator NoticeTarget()
    {
        // UpdateAgent holds speed at 2 in this state while the dog turns toward its target.
        MyState = DogState.Barking;

        // Waits out one attack clip plus 0.35 s, then chases only if the target is still within
        // ignoreDistance; otherwise it returns to Idle and can be noticed again on a later tick.
        float waitTime = DoAttackAnimation();
        waitTime += 0.35f;

        BarkAtCar(barkAudio);

        agentDestination = curTargetTransform.position;
        
        yield return new WaitForSeconds(waitTime);

        float targetDistanceSqr = (DogTransform.position - curTargetTransform.position).sqrMagnitude;

        if (targetDistanceSqr <= ignoreDistanceSqr)
        {
            MyState = DogState.Chasing;
            chaseTime = Time.time + chaseUntilExhausted;
        }
        else
        {
            MyState = DogState.Idle;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!bActive || !bIsLevel)
            return;

        // Any collision while Idle and active starts noticing, even without line of sight.
        if (MyState == DogState.Idle)
        {
            StartCoroutine("NoticeTarget");
        }
    }

    private float BarkAtCar(AudioClip[] barksToUse)
    {
        // Integer Random.Range excludes the upper bound, so any clip can be picked; the array must
        // not be empty. Returns the clip length so callers can wait for the bark to end.
        DogAudio.clip = barksToUse[Random.Range(0, barksToUse.Length)];

        DogAudio.Play();

        return DogAudio.clip.length;
    }



    private bool bChaseBarking;

    private IEnumerator ChaseBark(float extraWaitTime)
    {
        // While set, UpdateAgent starts no second chase bark, covering the clip and its short
        // extra pause.
        bChaseBarking = true;

        yield return new WaitForSeconds(BarkAtCar(barkAudio) + extraWaitTime);

        bChaseBarking = false;
    }


    private bool TestVision()
    {
        RaycastHit hit;

        Vector3 sightPos = DogTransform.position + Vector3.up * 2f;

        bool bShouldTestSight = true;

        // With TestIfInView on, a dog whose screen position lies outside the screen cannot see the
        // car at all.
        if (TestIfInView)
        {
            // Test if we're on-screen before doing anything...
            Vector3 screenPos = Camera.main.WorldToScreenPoint(DogTransform.position);

            if (screenPos.x < 0f || screenPos.y < 0f || screenPos.x > Screen.width || screenPos.y > Screen.height)
            {
                bShouldTestSight = false;
            }
        }

        if (bShouldTestSight)
        {
            // The two 2-unit lifts cancel, so the ray runs from 2 units above the dog parallel to
            // the dog-to-car line, reaching 1.25 times ignoreDistance. Dog at origin, car at
            // (10,0,0): the ray starts at (0,2,0) heading along +x.
            if (Physics.Raycast(sightPos, (targetTransform.position - sightPos + Vector3.up * 2f).normalized, out hit, ignoreDistance * 1.25f))
            {
                bool bShouldNotice = true;

                Collider hitCollider = hit.collider;

                if (hitCollider != null)
                {
                    // Only a first hit carrying one of these two tags counts; any other collider
                    // blocks sight.
                    if (hitCollider.tag != "PlayerCollider" && hitCollider.tag != "WheelCounter")
                        bShouldNotice = false;
                }

                return bShouldNotice;
            }

            return false;
        }

        return false;
    }

    public bool TestIfInView = true;

    private IEnumerator SetDodging(float distance)
    {
        // dodgeOffset is kept so UpdateAgent can hold the same offset around a moving target while
        // Dodging.
        MyState = DogState.Dodging;

        // Normalizing puts the point exactly distance away on the horizontal circle around the
        // target, 7.5 units when called from Attack.
        dodgeOffset = Random.insideUnitCircle.normalized * distance;

        agentDestination = curTargetTransform.position + new Vector3(dodgeOffset.x, 0f, dodgeOffset.y);

        // Lasts 0.75 to 2.25 s; UpdateAgent may cut it short by stopping this coroutine when the
        // target leaves ignoreDistance.
        yield return new WaitForSeconds(0.75f + Random.value * 1.5f);

        MyState = DogState.Chasing;

        chaseTime = Time.time + chaseUntilExhausted;
        
        agentDestination = curTargetTransform.position;
    }

    private Vector2 dodgeOffset = Vector2.zero;

    private IEnumerator Ignore(float distance)
    {
        MyState = DogState.Ignoring;

        // Stands for half a second, then heads distance units straight away from the target from
        // where it stands then, runs 1.75 to 2.5 s at speed 10, stops and goes Idle.
        agentDestination = DogTransform.position;

        yield return new WaitForSeconds(0.5f);

        agentDestination = DogTransform.position + (DogTransform.position - curTargetTransform.position).normalized * distance;

        yield return new WaitForSeconds(Random.Range(1.75f, 2.5f));

        agentDestination = DogTransform.position;
        
        MyState = DogState.Idle;
    }

    private void UpdateAgent()
    {
        if (targetTransform == null)
        {
            targetTransform = MeldaToSettings.ActiveCar().transform;
            targetRigidbody = MeldaToSettings.ActiveCar().rigidbody;
        }

        if (bActive)
        {
            float targetDistanceSqr = (DogTransform.position - targetTransform.position).sqrMagnitude;
            float destinationDistanceSqr = (DogTransform.position - agentDestination).sqrMagnitude;

            // Reset to the car each tick; the loop keeps the nearest bird that is within
            // ignoreDistance and strictly closer than the car, so the car wins ties.
            curTargetTransform = targetTransform;

            // Test if bird is closer...
            foreach (Transform chaseTarget in chaseTargets)
            {
                if (chaseTarget != null)
                {
                    float newTargetDistanceSqr = (DogTransform.position - chaseTarget.position).sqrMagnitude;

                    if (newTargetDistanceSqr <= ignoreDistanceSqr && newTargetDistanceSqr < targetDistanceSqr)
                    {
                        targetDistanceSqr = newTargetDistanceSqr;
                        curTargetTransform = chaseTarget;
                    }
                }
            }

            if (MyState == DogState.Idle)
            {
                // Noticing the car also needs TestVision; a bird only needs to be within
                // ignoreDistance.
                if (curTargetTransform == targetTransform)
                {
                    if (targetDistanceSqr <= ignoreDistanceSqr && TestVision())
                    {
                        StartCoroutine("NoticeTarget");
                    }
                }
                else
                {
                    if (targetDistanceSqr <= ignoreDistanceSqr)
                    {
                        StartCoroutine("NoticeTarget");
                    }
                }
            }

            else if (MyState == DogState.Chasing)
            {
                // Long chases make a dodge after the next attack less likely.
                dodgeProbability -=  dodgeProbabilityIncrease * 0.1f; 

                // Test if we should keep chasing...
                if (Time.time >= chaseTime)
                {
                    // Chase time used up: flee 30 units through Ignore.
                    StartCoroutine("Ignore", 30f);
                }
                else if (targetDistanceSqr <= ignoreDistanceSqr)
                {
                    // Target in range renews the grace deadline; out of range, the dog keeps
                    // following until ignoreTime passes, then stops and idles.
                    ignoreTime = Time.time + ignoreCountdown;
                    agentDestination = curTargetTransform.position;
                }
                else if (Time.time >= ignoreTime)
                {
                    agentDestination = DogTransform.position;
                    MyState = DogState.Idle;
                }
                else
                {
                    agentDestination = curTargetTransform.position;
                }
            }

            else if (MyState == DogState.Dodging)
            {
                // Leaving range ends the dodge at once and stops SetDodging so its later switch to
                // Chasing does not run again.
                if (targetDistanceSqr <= ignoreDistanceSqr)
                {
                    ignoreTime = Time.time + ignoreCountdown;
                    agentDestination = curTargetTransform.position + new Vector3(dodgeOffset.x, 0f, dodgeOffset.y);
                }
                else
                {
                    agentDestination = curTargetTransform.position;
                    MyState = DogState.Chasing;
                    chaseTime = Time.time + chaseUntilExhausted;
                    StopCoroutine("SetDodging");
                }
            }

            // Change speed...
            if (MyState == DogState.Attacking)
            {
                agentSpeed = 0f;
            }

            else if (MyState == DogState.Barking)
            {
                agentSpeed = 2f;
            }

            else if (MyState == DogState.Ignoring)
            {
                agentSpeed = 10f;
            }

            else if (destinationDistanceSqr <= slowdownDistanceSqr)
            {
                // Speed ramps linearly in squared distance from the stopping distance to
                // slowdownDistance, floored at minDogSpeed. With stopping 5, slowdown 15 and the
                // destination 10 away: (100-25)/(225-25) = 0.375, so 36 becomes 13.5. Inside the
                // stopping distance the ratio is negative and minDogSpeed applies.
                float fullSpace = slowdownDistanceSqr - minimumDistanceSqr;
                float newSpace = destinationDistanceSqr - minimumDistanceSqr;

                agentSpeed = Mathf.Max(minDogSpeed, defaultAgentSpeed * (newSpace / fullSpace));
            }
            else
            {
                agentSpeed = defaultAgentSpeed;
            }

            // Chase barks need the target beyond about 2.24 stopping distances (squared factor 5)
            // and pass a 50% roll per tick; Mathf.Min caps the extra pause at 0.25 s.
            if (MyState == DogState.Chasing && !bChaseBarking && targetDistanceSqr > minimumDistanceSqr * 5f)
            {
                if (Random.value < 0.5f)
                {
                    StartCoroutine("ChaseBark", Mathf.Min(0.25f, Random.value));
                }
            }

            if (MyState == DogState.Dodging || MyState == DogState.Chasing || MyState == DogState.Attacking)
            {
                // When MeldaToSettings.CheckUpsideDown() is true, each tick has a 33% chance to
                // abandon attack or dodge and flee; the return skips the attack check below.
                if (MeldaToSettings.CheckUpsideDown())
                {
                    if (Random.value < 0.33f)
                    {
                        StopCoroutine("Attack");
                        StopCoroutine("SetDodging");
                        StartCoroutine("Ignore", 30f);
                        return;
                    }
                }
            }

            if (MyState == DogState.Chasing)
            {
                // Attacks within twice the stopping distance (squared factor 4); Attack sets
                // Attacking at once, so later ticks don't start a second one.
                if (targetDistanceSqr <= minimumDistanceSqr * 4f && !MeldaToSettings.CheckUpsideDown())
                {
                    float extraWaitTime = 0f;

                    if (curTargetTransform == targetTransform)
                    {
                        // A car slower than 10 units/s (squared 100) gets a short random delay, or
                        // with 40% chance the excited clip and a delay of its full length.
                        if (targetRigidbody.velocity.sqrMagnitude < 100f)
                        {
                            extraWaitTime = Random.Range(0f, 0.3f);

                            if (Random.value < 0.4f)
                            {
                                DogAudio.clip = dogExcited;

                                extraWaitTime = dogExcited.length;

                                DogAudio.Play();
                            }
                        }
                    }

                    StartCoroutine("Attack", extraWaitTime);
                }
            }
        }
    }

    private float DoAttackAnimation()
    {
        float animLength = 0f;

        string animToPlay = string.Empty;

        // Integer Random.Range(0, 3) yields 0, 1 or 2, so one of the three branches always runs.
        int randomAnim = Random.Range(0, 3);

        if (randomAnim == 0)
        {
            animToPlay = attackAnim1.name;

            animLength = attackAnim1.length;
        }
        else if (randomAnim == 1)
        {
            animToPlay = attackAnim2.name;

            animLength = attackAnim2.length;
        }
        else if (randomAnim == 2)
        {
            animToPlay = attackAnim3.name;

            animLength = attackAnim3.length;
        }

        AnimDog.CrossFade(animToPlay, 0.15f);

        return animLength;
    }

    private IEnumerator AttackBark()
    {
        // The first bark always plays since Random.value never exceeds 1; each round subtracts a
        // random amount, so the loop ends once the next roll exceeds what is left.
        float baseProbability = 1f;

        while (Random.value <= baseProbability)
        {
            yield return new WaitForSeconds(BarkAtCar(attackAudio) + Mathf.Min(0.33f, Random.value));

            baseProbability -= Random.value;
        }
    }

    private IEnumerator Attack(float waitTime)
    {
        // Attacking sets speed and drive force to zero while the coroutine runs.
        MyState = DogState.Attacking;

        yield return new WaitForSeconds(waitTime);

        // Measured after the delay, so a car that drove off meanwhile gets no push.
        float targetDistanceSqr = (DogTransform.position - curTargetTransform.position).sqrMagnitude;

        waitTime = DoAttackAnimation();

        StartCoroutine("AttackBark");

        if (curTargetTransform == targetTransform)
        {
            // Impulse only on the car within about 2.65 stopping distances (squared factor 7); the
            // explosion centre is 2.75 units ahead of the dog.
            if (targetDistanceSqr <= minimumDistanceSqr * 7f && targetRigidbody != null)
            {
                targetRigidbody.AddExplosionForce(17500f, DogTransform.position + DogTransform.forward * 2.75f, 50f, 0.15f, ForceMode.Impulse);
            }
        }

        // Holds Attacking for 1.25 times the clip length plus up to 0.33 s.
        yield return new WaitForSeconds(waitTime * 1.25f + Random.value * 0.33f);

        if (curTargetTransform == targetTransform)
        {
            // A slow car may trigger a 7.5-unit dodge; the coroutine ends here with SetDodging
            // owning the state.
            if (targetRigidbody.velocity.sqrMagnitude < 100f && Random.value < dodgeProbability)
            {
                StartCoroutine("SetDodging", 7.5f);

                dodgeProbability = 0f;

                yield break;
            }
        }

        MyState = DogState.Chasing;

        chaseTime = Time.time + chaseUntilExhausted;

        // Each attack without a dodge raises the next dodge chance.
        dodgeProbability += dodgeProbabilityIncrease;
    }

    private void UpdateRBForces()
    {
        if (!bActive)
            return;

        // Converts agentDestination, agentSpeed and state into ConstantForce values, with torque
        // turning the dog toward agentLookAtPoint.
        float torqueWeight = 1f;

        float targetDistanceSqr =      (DogTransform.position - curTargetTransform.position).sqrMagnitude;
        float mainTargetDistanceSqr =  (DogTransform.position - targetTransform.position).sqrMagnitude;
        float destinationDistanceSqr = (DogTransform.position - agentDestination).sqrMagnitude;

        float forcePower = agentSpeed * RBForceMultiplier;

        // No drive when Idle, Attacking, or already within stopping distance of the destination;
        // Dodging keeps pushing even there.
        if (MyState == DogState.Idle ||
            MyState == DogState.Attacking ||
            (destinationDistanceSqr < minimumDistanceSqr && MyState != DogState.Dodging))
        {
            forcePower = 0f;
        }

        if (MyState == DogState.Idle)
        {
            torqueWeight = 0f;
        }

        // A third of the drive goes along the dog's own forward axis through relativeForce, the
        // rest toward the destination: forcePower 30 gives 20 toward the destination and 10
        // forward.
        float repelPower = forcePower/3f ;

        Vector3 forceDirection = Vector3.Normalize(agentDestination - DogTransform.position);

        if (curTargetTransform != targetTransform)
        {
            // Chasing a bird with the car within about 0.59 of ignoreDistance (squared factor
            // 0.35) blends in a unit push away from the car.
            if (mainTargetDistanceSqr < ignoreDistanceSqr * 0.35f)
            {
                forceDirection += Vector3.Normalize(DogTransform.position - targetTransform.position);
            }
        }

        // Weighted 0.8, this keeps a dodging dog leaning away from its target.
        if (MyState == DogState.Dodging)
        {
            forceDirection += Vector3.Normalize(DogTransform.position - curTargetTransform.position) * 0.8f;
        }

        // Flattening y after normalizing keeps the force horizontal, so a destination above or
        // below leaves it shorter than unit length.
        forceDirection = Vector3.Normalize(forceDirection);
        forceDirection.y = 0f;

        // 500 times Physics.gravity is added to the force every tick as a steady extra pull.
        Vector3 finalForce = (forcePower - repelPower) * forceDirection + Physics.gravity * 500f;

        RBDogForce.relativeForce = new Vector3(0f, 0f, repelPower);
        RBDogForce.force = finalForce;

        float angleToTorque = 0f;

        float angleDot = 0f;

        agentLookAtPoint = agentDestination;

        if (MyState == DogState.Dodging)
        {
            // Faces the midpoint between the dodge point and the target.
            agentLookAtPoint = (agentDestination - curTargetTransform.position) * 0.5f + curTargetTransform.position;
        }

        // Vector3.Angle gives 0 to 180 degrees, negated when the look point lies to the dog's
        // left; 90 degrees to the left gives a y torque of -90 times RBTorqueMultiplier times
        // torqueWeight.
        if (MyState == DogState.Barking ||
            MyState == DogState.Attacking ||
            ((targetDistanceSqr <= minimumDistanceSqr*10f) && MyState != DogState.Ignoring))
        {
            if (MyState == DogState.Barking)
            {
                agentLookAtPoint = curTargetTransform.position;
            }

            angleToTorque = Vector3.Angle(agentLookAtPoint - DogTransform.position, DogTransform.forward);

            angleDot = Vector3.Dot(DogTransform.right, agentLookAtPoint - DogTransform.position);
            angleToTorque = angleDot < 0f ? angleToTorque * -1f : angleToTorque;

            // Near the target, Barking or Attacking turn at 0.75 strength, Barking facing the
            // target itself; Ignoring turns at 0.4; Idle gets no torque.
            torqueWeight *= 0.75f;
        }
        else
        {
            angleToTorque = Vector3.Angle(agentLookAtPoint - DogTransform.position, DogTransform.forward);

            angleDot = Vector3.Dot(DogTransform.right, agentLookAtPoint - DogTransform.position);
            angleToTorque = angleDot < 0f ? angleToTorque * -1f : angleToTorque;

            if (MyState == DogState.Ignoring)
            {
                torqueWeight *= 0.4f;
            }  
        }
        
        RBDogForce.relativeTorque = new Vector3(0f, angleToTorque * RBTorqueMultiplier * torqueWeight, 0f);
    }

    private float agentRadius = 2f; 
    /// <summary>
    /// Copied into defaultAgentSpeed in Start; afterwards UpdateAgent rewrites it every tick and
    /// UpdateRBForces multiplies it by RBForceMultiplier.
    /// </summary>
    private float agentSpeed = 36f;
    private float agentAcceleration = 1000f;
    private float agentAngularSpeed = 120f;
    /// <summary>
    /// Squared into minimumDistanceSqr in Start; the stopping, bark and attack range checks derive
    /// from it.
    /// </summary>
    private float agentStoppingDistance = 5f;
    private float agentHeight = 3f;
    private float agentBaseOffset = 0.08f;
    
    /// <summary>
    /// Written by UpdateAgent and the coroutines, read by UpdateRBForces as the point to drive
    /// toward.
    /// </summary>
    private Vector3 agentDestination = Vector3.zero;
    private Vector3 agentLookAtPoint = Vector3.zero;
}
