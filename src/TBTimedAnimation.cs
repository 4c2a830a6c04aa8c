/*
 * Cycles an activate and a deactivate clip on a timer. After inactiveTime it plays the activate
 * clip, waits for it to finish, holds for activeTime, then plays the deactivate clip and repeats.
 * currentAnimation names the clip in flight, with "no" meaning none. waiting marks a hold phase,
 * and isActive tells which clip plays next.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class TBTimedAnimation : TBObjectBehaviour {

    public AnimationClip ActivateAnimation;
    public AnimationClip DeactivateAnimation;

    private string activateAnimationName = string.Empty;
    private string deactivateAnimationName = string.Empty;

    bool isActive = false;
    float phaseStartTime = 0f;
    bool waiting = true;
    string currentAnimation = "no";

    public float activeTime = 2.0f;
    public float inactiveTime = 1.0f;

	void Start () {

        if (ActivateAnimation)
        {
            activateAnimationName = ActivateAnimation.name;
            animation.AddClip(ActivateAnimation, activateAnimationName);
        }
        else
        {
            Debug.Log("TBAnimationController: no activate animation set");
        }

        if (DeactivateAnimation)
        {
            deactivateAnimationName = DeactivateAnimation.name;
            animation.AddClip(DeactivateAnimation, deactivateAnimationName);
        }
        else
        {
            Debug.Log("TBAnimationController: no deactivate animation set");
        }

        phaseStartTime = Time.time;
        currentAnimation = "no";
	}
	
	void Update () {

        // When the tracked clip stops playing, a hold phase starts now, and isActive flips
        // according to which clip ended.
        if (!animation.IsPlaying(currentAnimation) && currentAnimation != "no")
        {
            if (currentAnimation == activateAnimationName) {
                currentAnimation = "no";
                phaseStartTime = Time.time;
                isActive = true;
                waiting = true;
            }

            else if (currentAnimation == deactivateAnimationName) {
                currentAnimation = "no";
                phaseStartTime = Time.time;
                isActive = false;
                waiting = true;
            }
        }

        else if (waiting)
        {
            // Example: with inactiveTime 1, activeTime 2 and both clips lasting 0.5 s, one full
            // cycle takes about 4 s measured from Start.
            if (isActive && Time.time > phaseStartTime + activeTime)
            {
                animation.Play(deactivateAnimationName);
                currentAnimation = deactivateAnimationName;
                waiting = false;
            }
            else if (!isActive && Time.time > phaseStartTime + inactiveTime)
            {
                animation.Play(activateAnimationName);
                currentAnimation = activateAnimationName;
                waiting = false;
            }
        }
	}
}
