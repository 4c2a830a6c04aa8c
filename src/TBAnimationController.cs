/*
 * Plays an optional activate or deactivate clip on this object's Animation component when
 * triggered. Each clip is registered under its own name at Start, so the trigger callbacks can
 * blend to it by that name.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class TBAnimationController : TBTriggeredObjectBehaviour {

    public AnimationClip ActivateAnimation;
    public AnimationClip DeactivateAnimation;

    private string activateAnimationName = string.Empty;
    private string deactivateAnimationName = string.Empty;

	// Use this for initialization
	void Start () 
    {
        // An unassigned clip tests false, so a missing clip is only logged and its stored name
        // stays empty.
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

	}
	
    /// <summary>
    /// Blend fades the named clip toward full weight without stopping other playing clips. Nothing
    /// happens if no activate clip was assigned.
    /// </summary>
    public override void doActivate (bool editMode)
	{
        Debug.Log("trying to play animation");
        if (ActivateAnimation)
        {
            animation.Blend(activateAnimationName);
        }
	}
	
	public override void doDeactivate (bool editMode)
	{
        if (DeactivateAnimation)
        {
            animation.Blend(deactivateAnimationName);
        }
	}
}
