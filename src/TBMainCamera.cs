/*
 * Drives the main car camera in two driving styles plus an editor view, and adds a child GUI
 * camera that copies its field of view. TBCameraSettings bundles one preset; Start builds the
 * normal, follow and editor presets and selects the normal one. FixedUpdate blends toward a target
 * pose each physics step using the shared factor t: with chosenPOV 2 outside editing it chases
 * behind the car and hides occluders, otherwise it places the camera at a speed-zoomed offset plus
 * pan, clamps it to marker-derived bounds and recomputes the clip planes. EnterEditMode,
 * SwitchToDrivingCamera and the pinch logic swap presets and recompute the bounds that FixedUpdate
 * and AddToPanOffset clamp to.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// One camera preset. The overhead view multiplies offset by a speed-based zoom factor and shifts
/// the camera ahead by a share of the velocity; the velocity fields set how far each effect can go.
/// </summary>
public class TBCameraSettings {

    public float fieldOfView;
    public float velocityZoomMultiplier = 0.1f;
    public float maximumZoomLevel = 5.0f;
    public float velocityShiftOffsetMultiplier = 0.45f;
    public Quaternion rotation;
    public Vector3 offset;
    public float maximumVelocityShiftMagnitude = 32f;

    /// <summary>
    /// This is the only constructor and it sets every field, so the initializers above never
    /// survive construction.
    /// </summary>
    public TBCameraSettings(float fov, float vzm, float mzl, float vsom, Quaternion r, Vector3 o, float mvsm) {
        fieldOfView = fov;
        velocityZoomMultiplier = vzm;
        maximumZoomLevel = mzl;
        velocityShiftOffsetMultiplier = vsom;
        rotation = r;
        offset = o;
        maximumVelocityShiftMagnitude = mvsm;
    }

}

/// <summary>
/// Needs a Camera on the same object, because bounds, clip planes and field of view are all read or
/// written through gameObject.camera.
/// </summary>
public class TBMainCamera : MonoBehaviour {

    const float fieldOfViewChangeDuration = 0.2f; // in Seconds

    /// <summary>
    /// The car being filmed. FixedUpdate reads its transform and rigidbody velocity every step, so
    /// it must carry a Rigidbody.
    /// </summary>
    public GameObject follow;

    TBCameraSettings normalCameraSettings;
    TBCameraSettings editorCameraSettings;
    TBCameraSettings followCameraSettings;


    /// <summary>
    /// Points at one of the three presets above; the mode methods swap the reference and never copy
    /// the preset.
    /// </summary>
    TBCameraSettings currentCameraSettings;

    /// <summary>
    /// World-space offset added to the overhead target. AddToPanOffset keeps car plus pan inside
    /// the position bounds, and SwitchToDrivingCamera resets it.
    /// </summary>
    Vector3 panOffset;

    /// <summary>
    /// A per-second rate; multiplied by fixedDeltaTime it gives the blend factor, e.g. 8 × 0.02 s =
    /// 0.16 per step.
    /// </summary>
    public float smoothing;
    CarSound carSound;

    /// <summary>
    /// The chase view's last heading, so each step lerps from it toward the new target direction
    /// instead of jumping.
    /// </summary>
    Vector3 oldCameraDirection;
    /// <summary>
    /// Renderers hidden this step because they blocked the car; FixedUpdate re-enables and clears
    /// them at the start of the next step.
    /// </summary>
    ArrayList invisibles;
    
    // generate a GUI camera aligned with 2D and 3D camera
    Camera newGuiCam;

    // for clamping the camera's movement
    public GameObject rightEdgeMarker;
    public GameObject lefttEdgeMarker;

    [HideInInspector]
    public float pinchDelta = 0;
    public TBGUIController guiCamera;

    /// <summary>
    /// Blend factor shared by the position, rotation and field-of-view lerps. It persists between
    /// steps, so while driving it ramps up and down gradually.
    /// </summary>
    float t;

    [HideInInspector]
    public float worldLeftEdge = -100000f;
    [HideInInspector]
    public float worldRightEdge = 100000f;
    [HideInInspector]
    public float worldTopEdge = -100000f;
    [HideInInspector]
    public float worldBottomEdge = 100000f;

    // Use -inf and inf so as to avoid any clamping on first frame
    private float minPositionX = -10000000f;
    private float maxPositionX =  10000000f;
    private float minPositionZ = -10000000f;
    private float maxPositionZ =  10000000f;

    // These should help the camera be positioned properly and hence closer to the edges
    public float minRightEdgeOffset = 19.4f;
    public float minLeftEdgeOffset = 19.4f;
    /// <summary>
    /// This one is negative, so minPositionZ lies below worldBottomEdge; the driving X insets are
    /// multiplied by the aspect ratio, the Z insets are not.
    /// </summary>
    public float minBottomEdgeOffset = -53.1f;
    public float minTopEdgeOffset = 102.2f;
    
    /// <summary>
    /// Edit-mode insets; CalculatePositionBounds multiplies all four by pinchLevel and the X pair
    /// also by the aspect ratio.
    /// </summary>
    public float minEditorLeftEdgeOffset = 19.4f;
    public float minEditorRightEdgeOffset = 19.4f;
    public float minEditorBottomEdgeOffset = 19.4f;
    public float minEditorTopEdgeOffset = 19.4f;

    /// <summary>
    /// EnterEditMode copies the first into smoothing, SwitchToDrivingCamera the second.
    /// </summary>
    public float editTransitionSmoothing = 10f;
    public float driveCameraSmoothing = 8.0f;

    // Scaling for editor mode
    bool useCarY = true;
    /// <summary>
    /// Negative, so positive pinchDelta lowers pinchLevel: a delta of 100 subtracts 0.2.
    /// </summary>
    float pinchAdjustmentFactor = -0.002f;
    public float minPinchLevel = 0.5f;
    public float defaultEditorPinchLevel = 0.7f;
    public float maxPinchLevel = 1.0f;
    
    [HideInInspector]
    public float pinchLevel = 0.5f;
    /// <summary>
    /// Lower clamp of the speed zoom factor, so a stopped car still gets the preset offset at scale
    /// 1.
    /// </summary>
    public float minimumZoomLevel = 1.0f;

    /// <summary>
    /// While true, FixedUpdate snaps position, rotation and field of view instead of lerping; it is
    /// cleared at the end of every step.
    /// </summary>
    bool firstFrame = true;
    /// <summary>
    /// A value of 2 selects the chase view in FixedUpdate; every other value uses the overhead
    /// placement.
    /// </summary>
    public int chosenPOV = 1;

    // Ignore the Car's Y coordinate in computing camera Z
    public void ignoreCarY() { useCarY = false; }
    public void followCarY() { useCarY = true; }

    /// <summary>
    /// Returns defaultValue whatever keyName is, so each preset below takes the literal numbers
    /// written next to its key.
    /// </summary>
    private float GetFloat(string keyName, float defaultValue) {
        return defaultValue;
    }
    
    void Start () {

        GameObject car = MeldaToSettings.ActiveCar();
        // Read only by the chase view, which treats currentGear -1 as reverse.
        carSound = car.GetComponent("CarSound") as CarSound;
	
        panOffset = new Vector3(0,0,0);

        // Offsets hold only y and z: the overhead view scales the whole vector by the zoom factor,
        // while the chase view uses z as the distance along its heading and y as an absolute
        // height.
        Vector3 normalCameraOffset = new Vector3 (
            0f,
            GetFloat("yCam1", 23f),
            GetFloat("zCam1", -29.23f)
        );

        Vector3 followCameraOffset = new Vector3 (
            0f,
            GetFloat("yCam2", 10.26f),
            GetFloat("zCam2", -11.9f)
        );

        Vector3 editCameraOffset = new Vector3 (
            0f,
            GetFloat("yCamEdit", 63f),
            GetFloat("zCamEdit", 0f)
        );

        // Pitch only; with yaw and roll at zero, the overhead camera always faces world +z, tilted
        // down.
        Quaternion normalCameraRotation = Quaternion.Euler(GetFloat("angleCam1", 37.62f), 0f, 0f);
        Quaternion followCameraRotation = Quaternion.Euler(GetFloat("angleCam2", 24.81f), 0f, 0f);
        Quaternion editCameraRotation = Quaternion.Euler(GetFloat("angleCamEdit", 83f), 0f, 0f);

        normalCameraSettings = new TBCameraSettings(
            GetFloat("fovCam1", 26.65f),
            GetFloat("vzmCam1", 0.09f),
            GetFloat("mzlCam1", 2.82f),
            GetFloat("vsomCam1", 0.5f),
            normalCameraRotation,
            normalCameraOffset,
            GetFloat("mzvmCam1", 32f)
        );

        followCameraSettings = new TBCameraSettings(
            GetFloat("fovCam2", 61.65f),
            GetFloat("vzmCam2", 0.10f),
            GetFloat("mzlCam2", 4f),
            GetFloat("vsomCam2", 0f),
            followCameraRotation,
            followCameraOffset,
            GetFloat("mzvmCam2", 32f)
        );

        editorCameraSettings = new TBCameraSettings(
            GetFloat("fovCamEdit", 40f),
            GetFloat("vzmCamEdit", 0.1f),
            GetFloat("mzlCamEdit", 2.82f),
            GetFloat("vsomCam2Edit", 0.45f),
            editCameraRotation,
            editCameraOffset,
            GetFloat("mzvmCamEdit", 32f)
        );

        currentCameraSettings = normalCameraSettings;


        smoothing = driveCameraSmoothing;
        // Seeds the chase heading with the car's forward direction so the first chase step does
        // not swing in from an arbitrary direction.
        oldCameraDirection = follow.transform.rotation * Vector3.forward;

        invisibles = new ArrayList();
        // Set up the bounds on the camera position
        // These are the edges of the world
        if(rightEdgeMarker && lefttEdgeMarker) {
            // Without both markers the position limits keep their ±10000000 defaults, so no
            // position clamping occurs.
            CalculatePositionBounds();
        }
        else {
            Debug.LogWarning("make sure both rightEdgeMarker and leftEdgeMarker are attached!");
        }
        // generate a GUI camera aligned with 2D and 3D camera
        GameObject canvasCam = new GameObject("GUIObjectCam");
        canvasCam.AddComponent<Camera>();
        newGuiCam = canvasCam.camera;
        // make the camera a child of the existing camera
        canvasCam.transform.parent = this.transform;
        // position it properly
        canvasCam.transform.localPosition = Vector3.zero;
        canvasCam.transform.localRotation = Quaternion.identity;
        // set up which layer to display
        newGuiCam.cullingMask = (1 << LayerMask.NameToLayer("GUI Secondary"));
        // get rid of the background so that it doesn't draw a (skybox) backround on existing camera
        newGuiCam.clearFlags = CameraClearFlags.Depth;
        // A depth above the main camera's makes this camera render after it, drawing GUI Secondary
        // objects over the scene without clearing it.
        newGuiCam.depth = 2.0f;
        firstFrame = true;

    }

    /// <summary>
    /// Sets the camera's x and z limits by insetting the marker edges. In driving mode with a right
    /// edge at 100 and aspect 1.5, maxPositionX = 100 − 19.4 × 1.5 = 70.9. The X insets grow with
    /// aspect so a wider view stays clear of the side edges.
    /// </summary>
    public void CalculatePositionBounds() {
        worldLeftEdge = lefttEdgeMarker.transform.position.x;
        worldRightEdge = rightEdgeMarker.transform.position.x;
        worldTopEdge = lefttEdgeMarker.transform.position.z;
        worldBottomEdge = rightEdgeMarker.transform.position.z;

        // The branch depends on TBEditor.isEditing at call time, so callers must set the editor
        // state before recalculating.
        if(TBEditor.isEditing) {
            maxPositionX = worldRightEdge - 
                minEditorRightEdgeOffset * (gameObject.camera.aspect) * pinchLevel;
            minPositionX = worldLeftEdge + 
                minEditorLeftEdgeOffset * (gameObject.camera.aspect) * pinchLevel;
            maxPositionZ = worldTopEdge - 
                minEditorTopEdgeOffset * pinchLevel;
            minPositionZ = worldBottomEdge + 
                minEditorBottomEdgeOffset * pinchLevel;
        }
        else {
            maxPositionX = 
                worldRightEdge - minRightEdgeOffset * (gameObject.camera.aspect);
            minPositionX = 
                worldLeftEdge + minLeftEdgeOffset * (gameObject.camera.aspect);
            maxPositionZ = worldTopEdge - minTopEdgeOffset;
            minPositionZ = worldBottomEdge + minBottomEdgeOffset;
        }
			
    }

    // Fixed Update: used for moving objects
    void FixedUpdate () {

        // Each physics step updates t, restores renderers hidden last step, places the camera by
        // the chase or overhead rules, then eases the field of view. startPosition is the overhead
        // lerp origin.
        Vector3 startPosition = gameObject.transform.position;
        float timeStep = Time.fixedDeltaTime;
        float baseLerpFactor = (timeStep*smoothing);

        // In the editor t is the full base factor, with no speed-dependent ramp.
        if(TBEditor.isEditing) {
            t = baseLerpFactor;
        }
        else {
            Vector3 v = follow.rigidbody.velocity;
            
            // Above 5 units/s t rises by 1% of the rate per step up to the base factor; slower, it
            // falls by 5% per step to a floor of 15%. With smoothing 8 and a 0.02 s step: base
            // 0.16, steps of +0.0016 or −0.008, floor 0.024.
            if(v.magnitude > 5.0f) {
                t = Mathf.Min(t + timeStep*smoothing*0.01f, baseLerpFactor);
            }
            else {
                t = Mathf.Max(baseLerpFactor*0.15f, t - timeStep*smoothing*0.05f);
            }
        }

        // make objects that were blocked to appear to be blocked last frame
        if(invisibles != null) {
            foreach(Renderer r in invisibles) {
                r.enabled = true;
            }
            invisibles.Clear();
        }

        if (chosenPOV == 2 && !TBEditor.isEditing){
        	
            // Keeps the preset's pitch; only the yaw comes from the chase heading.
            float cameraAngle = currentCameraSettings.rotation.eulerAngles.x;

            bool isCarInReverse = carSound.currentGear == -1;
            if(isCarInReverse) {
                // This changes the stored t, so the doubled value feeds the next step's ramp as
                // well.
                t *= 2.0f;
            }

            Quaternion carDirection = follow.transform.rotation;

            // Speed divided by 42 and angular speed divided by 4 give the slerp weight. Slerp
            // clamps it to 1, so at 42 units/s or more the target is the pure velocity heading.
            float velocityMagnitude = follow.rigidbody.velocity.magnitude/42.0f;
            float angularVelocityMagnitude = follow.rigidbody.angularVelocity.magnitude/4.0f;
            float maxVelocityAngularVelocity = Mathf.Max(velocityMagnitude, angularVelocityMagnitude);

            Quaternion targetRotation;
            if(!isCarInReverse) {
                // Below 0.01 the velocity is too small to define a direction, so the car's own
                // heading is used.
                if(follow.rigidbody.velocity.magnitude > (0.01)) {
                    Quaternion velocityRotation = Quaternion.LookRotation(follow.rigidbody.velocity);
                    targetRotation = Quaternion.Slerp(carDirection, velocityRotation,maxVelocityAngularVelocity);
                }
                else {
                    targetRotation = carDirection;
                }
            }
            else {
                targetRotation = carDirection;
            }
            // The lerped vector can be shorter than unit length; it is normalized before it scales
            // the offset.
            Vector3 cameraDirection = Vector3.Lerp(
                oldCameraDirection, 
                targetRotation* Vector3.forward, 
                t
            );

            Vector3 newCameraPosition; 

            newCameraPosition = follow.transform.position;
            newCameraPosition += cameraDirection.normalized * currentCameraSettings.offset.z;
            // Height is set absolutely from the preset, not relative to the car.
            newCameraPosition.y = currentCameraSettings.offset.y;
            Quaternion newQ = Quaternion.LookRotation(cameraDirection);
            
            // Rebuilds the rotation with preset pitch, chase yaw and zero roll, so the camera
            // never tilts sideways.
            Vector3 eulerAngles = newQ.eulerAngles;
            eulerAngles.x = cameraAngle;
            eulerAngles.z = 0;
            newQ = Quaternion.Euler(eulerAngles);
            gameObject.transform.position = newCameraPosition;
            gameObject.transform.rotation = newQ;
            oldCameraDirection = cameraDirection;

            // Renderers disabled here stay hidden only until the next FixedUpdate re-enables them.
            HideObjectsBlockingView();
        } /* end if (chosenPOV == 2 ...) */
        else {
            CalculatePinchLevel();
            Vector3 v = follow.rigidbody.velocity;
            // Only horizontal speed drives zoom and lead. In the editor speed is zero, so the zoom
            // factor clamps to minimumZoomLevel.
            v.y = 0;
            if(TBEditor.isEditing) {
                v = Vector3.zero;
            }
            // Example with the normal preset: at 20 units/s, 20 × 0.09 = 1.8 lies in [1, 2.82], so
            // the offset (0, 23, −29.23) becomes (0, 41.4, −52.61).
            float tempZoomFactor = Mathf.Clamp(v.magnitude*currentCameraSettings.velocityZoomMultiplier, 
                minimumZoomLevel, currentCameraSettings.maximumZoomLevel);
            Vector3 newCameraPosition = follow.transform.position + currentCameraSettings.offset*tempZoomFactor;

            // Ignore Car's Y
            if(!useCarY) {
                // Removes the car's height so the camera height depends only on the preset offset.
                newCameraPosition.y -= follow.transform.position.y;
            }

            if(TBEditor.isEditing) {
                // Scales the whole y, the car's height included; with the editor offset of 63, a
                // zoom of 1 and pinch 0.7, the offset part becomes 44.1.
                newCameraPosition.y *= pinchLevel;
            }
            // Leads the car: at 20 units/s with multiplier 0.5 the shift is 10 units, and its
            // length never exceeds maximumVelocityShiftMagnitude.
            Vector3 cameraVelocityShiftOffset = v*currentCameraSettings.velocityShiftOffsetMultiplier;

            cameraVelocityShiftOffset = Vector3.ClampMagnitude(
                cameraVelocityShiftOffset, 
                currentCameraSettings.maximumVelocityShiftMagnitude
            );
            newCameraPosition = newCameraPosition + cameraVelocityShiftOffset;
            newCameraPosition = newCameraPosition + panOffset;
            // Clamping comes after the pan and lead are added, so neither can push the camera past
            // the bounds.
            newCameraPosition.x = Mathf.Clamp(newCameraPosition.x, minPositionX, maxPositionX);
            newCameraPosition.z = Mathf.Clamp(newCameraPosition.z, minPositionZ, maxPositionZ);

            // The first step snaps the camera so it does not glide in from wherever it started.
            if(firstFrame) {
                gameObject.transform.position = newCameraPosition;
                gameObject.transform.rotation = currentCameraSettings.rotation;
            }
            else {
                gameObject.transform.position = Vector3.Lerp(startPosition, newCameraPosition, t);
                gameObject.transform.rotation = Quaternion.Lerp(gameObject.transform.rotation, currentCameraSettings.rotation, t);
            }

            // adjusting clipping planes
            float groundPointDistance = 1000.0f;
            // groundPointDistance keeps 1000 when only the layer-15 ray hits; the far-plane path
            // below caps the near plane then.
            float cut_off_distance = 150.0f;
            Ray topRay = Camera.mainCamera.ViewportPointToRay(new Vector3(0.5F,1,0));
            Ray bottomRay = Camera.mainCamera.ViewportPointToRay(new Vector3(0.5F,0,0));
            // Mask for layer 15; its hit is used only for the height below the camera when the top
            // ray misses the ground layer.
            LayerMask maskActualGround = (1 << 15);
            LayerMask maskVisibleGround = (1 << (int)TBConstants.Layers.Ground);
            RaycastHit[] visibleGroundHits = Physics.RaycastAll(topRay,1000,maskVisibleGround);
            RaycastHit[] actualGroundHits = Physics.RaycastAll(bottomRay,1000,maskActualGround);
            float depthDistance;
            float heightDistance;
            // Depth and height are the legs of a right triangle whose hypotenuse becomes the far
            // plane; depth falls back to the left marker's z when the top ray finds no ground.
            if(visibleGroundHits.Length > 0) {
                RaycastHit rhit = visibleGroundHits[0];
                depthDistance = rhit.point.z - this.gameObject.transform.position.z;
                heightDistance = this.gameObject.transform.position.y;
                groundPointDistance = NearestVisibleGroundPointDistance();
            }
            else if(actualGroundHits.Length > 0) {
                RaycastHit rhit = actualGroundHits[0];
                depthDistance = lefttEdgeMarker.transform.position.z - this.gameObject.transform.position.z;
                heightDistance = this.gameObject.transform.position.y - rhit.point.y;
            }
            else {
                depthDistance = lefttEdgeMarker.transform.position.z - this.gameObject.transform.position.z;
                heightDistance = this.gameObject.transform.position.y;
                groundPointDistance = NearestVisibleGroundPointDistance();
            }

            float z_dist = Vector3.Distance(gameObject.transform.position, follow.transform.position) - 10;

            // Example: depth 120 and height 50 give a hypotenuse of 130, so far = 135.
            gameObject.camera.far = 5.0f + Mathf.Sqrt(Mathf.Pow(depthDistance,2) + Mathf.Pow(heightDistance,2));

            // compute distance from the hump
            float z_dist2 = Mathf.Max(gameObject.camera.far - cut_off_distance,10);
            // The near plane starts at far − 150 but never below 10 (far 135 gives 10), is kept at
            // most the camera-to-car distance minus 10, and is further limited near the edges.
            z_dist2 = Mathf.Min(z_dist2,z_dist);
            // Within 40 units in x of either side marker the near plane is capped at 80.
            if( (Mathf.Abs(gameObject.transform.position.x - rightEdgeMarker.transform.position.x) < 40.0f) ||
                (Mathf.Abs(gameObject.transform.position.x - lefttEdgeMarker.transform.position.x) < 40.0f))
            {
                z_dist2 = Mathf.Min(z_dist2,80.0f);
            }
            // The near plane never goes past the nearest visible ground point.
            gameObject.camera.near = Mathf.Min(z_dist2,groundPointDistance);
        }

        Camera camera = transform.gameObject.camera;
        // Skipped once the values match exactly; otherwise the lerp moves a fraction t of the
        // remaining gap each step.
        if (camera.fieldOfView != currentCameraSettings.fieldOfView) {
            if(firstFrame) {
                camera.fieldOfView = currentCameraSettings.fieldOfView;
            }
            else {
                camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, currentCameraSettings.fieldOfView, t);
            }
            // The GUI camera copies the field of view so that its overlay objects line up with the
            // scene.
            newGuiCam.fieldOfView = camera.fieldOfView;
        }
        firstFrame = false;
    }

    // Helper functions for Debugging

    float NearestVisibleGroundPointDistance() {

        // Returns the distance from this camera to the first ground-layer hit along the main
        // camera's bottom-centre ray within 1000 units, or 1000 when nothing is hit.
        LayerMask maskVisibleGround = (1 << (int)TBConstants.Layers.Ground);

        Ray bottomRay = Camera.mainCamera.ViewportPointToRay(new Vector3(0.5F, 0,0));

		RaycastHit[] groundHits = Physics.RaycastAll(bottomRay,1000,maskVisibleGround);
        if(groundHits.Length > 0) {
            RaycastHit rhit = groundHits[0];
			return Vector3.Distance(gameObject.transform.position, rhit.point);
        }
        return 1000.0f;
    }

    /// <summary>
    /// Draws the main camera's top-centre ray in red and bottom-centre ray in black, plus a line
    /// between their origins, for scene-view inspection.
    /// </summary>
    void OnDrawGizmos() {

        Ray topRay = Camera.mainCamera.ViewportPointToRay(new Vector3(0.5F, 1,0));
        Ray bottomRay = Camera.mainCamera.ViewportPointToRay(new Vector3(0.5F, 0,0));
        Debug.DrawRay(topRay.origin,topRay.direction*500,Color.red);
        Debug.DrawRay(bottomRay.origin,bottomRay.direction*500,Color.black);
        Debug.DrawLine(topRay.origin,bottomRay.origin,Color.black);
    }


    /// <summary>
    /// Stores only the part of diff that keeps car plus pan inside the bounds: with the car at x
    /// 50, pan 0, diff 30 and maxPositionX 70.9, the pan becomes 20.9.
    /// </summary>
    public void AddToPanOffset(Vector3 diff) {
        Vector3 followPosition = follow.transform.position;
     
        Vector3 newOffset = panOffset+diff;

        Vector3 newCameraPosition = followPosition + newOffset;
        newCameraPosition.x = Mathf.Clamp(newCameraPosition.x, minPositionX, maxPositionX);
        newCameraPosition.z = Mathf.Clamp(newCameraPosition.z, minPositionZ, maxPositionZ);
        panOffset = newCameraPosition-followPosition;
    }

    // For objects that are blocking the view
    void HideObjectsBlockingView() {
        // Casts a ray from the camera to the car, a reverse ray from the car toward the camera,
        // and four rays from the camera aimed along the lines from the view's near-plane corners
        // to the car. Each hit hands its collider to DisableRenderersForObjectWithCollider.
        RaycastHit[] hits;

        // front side
        float maxDistance = Vector3.Distance(gameObject.transform.position, follow.transform.position);
        Vector3 direction = follow.transform.position - this.gameObject.transform.position;
        hits = Physics.RaycastAll(gameObject.transform.position, direction, maxDistance);

        foreach(RaycastHit hit in hits) {
            DisableRenderersForObjectWithCollider(hit.collider );
        }

        // back side
        hits = Physics.RaycastAll(follow.transform.position, direction*(-1.0f), maxDistance);

        // The reverse ray starts at the car and runs the same length, hitting the same span from
        // the other end.
        foreach(RaycastHit hit in hits) {
            DisableRenderersForObjectWithCollider(hit.collider);
        }


        // V1: bottom-left of screen
        Vector3 v1 = camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.nearClipPlane));
        // Rays from the four corners still start at the camera position; only their direction
        // comes from the corner point, and all use the camera-to-car distance as their length.
        direction = follow.transform.position - v1;
        hits = Physics.RaycastAll(gameObject.transform.position, direction, maxDistance);

        foreach(RaycastHit hit in hits) {
            DisableRenderersForObjectWithCollider(hit.collider);
        }

        // V2: top-left of screen
        v1 = camera.ViewportToWorldPoint(new Vector3(0f, 1f, camera.nearClipPlane));
        direction = follow.transform.position - v1;
        hits = Physics.RaycastAll(gameObject.transform.position, direction, maxDistance);

        foreach(RaycastHit hit in hits) {
            DisableRenderersForObjectWithCollider(hit.collider);
        }

        // V3: top-right of screen
        v1 = camera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.nearClipPlane));
        direction = follow.transform.position - v1;
        hits = Physics.RaycastAll(gameObject.transform.position, direction, maxDistance);

        foreach(RaycastHit hit in hits) {
            DisableRenderersForObjectWithCollider(hit.collider);
        }

        // V4: bottom-right of screen
        v1 = camera.ViewportToWorldPoint(new Vector3(1f, 0f, camera.nearClipPlane));
        direction = follow.transform.position - v1;
        hits = Physics.RaycastAll(gameObject.transform.position, direction, maxDistance);

        foreach(RaycastHit hit in hits) {
            DisableRenderersForObjectWithCollider(hit.collider);
        }
    }

    /// <summary>
    /// Walks up from the collider's object. A "Player" or "NoHiding" tag on the way leaves
    /// everything visible; otherwise the walk stops at the root or at a direct child of a
    /// "TopLevelContainer", and that object with all its children is hidden.
    /// </summary>
    void DisableRenderersForObjectWithCollider(Collider c) {

        GameObject g = c.gameObject;

        bool reachedTop = false;

        // find the ending parent
        while(!reachedTop)  {
            // The tag check comes before the top check, so a tagged object protects itself even
            // when it is the top.
            if(g.CompareTag("Player") || g.CompareTag("NoHiding")) {
                break;
            }
            else if(g.transform.parent == null || g.transform.parent.CompareTag("TopLevelContainer")) {
                reachedTop = true;
            }
            else {
                g = g.transform.parent.gameObject;
            }
        }

        if(reachedTop) {
            

            // iterative disable renderers of its master and all its children
            Renderer[] rs = g.GetComponentsInChildren< Renderer >();

            foreach(Renderer r in rs) {
                // Only renderers that were on are disabled and recorded, so re-enabling later
                // restores no renderer that was already off and adds none twice.
                if(r && r.enabled) {
                    r.enabled = false;
                    invisibles.Add(r);
                }
            } 
        
        }// otherwise skip as it's a player or Tree or dynamic object

    }

    /// <summary>
    /// Applies pending pinch to pinchLevel in the editor; for example a delta of 50 from level 0.7
    /// gives 0.6, clamped to [0.5, 1].
    /// </summary>
    void CalculatePinchLevel() {
        if(TBEditor.isEditing) {

            // In delete mode pinch input is discarded and the zoom is held at the default editor
            // level.
            if(TBEditor.deleteMode) {
                pinchDelta = 0;
                pinchLevel = defaultEditorPinchLevel;
            }

            pinchLevel += pinchDelta * pinchAdjustmentFactor;

            pinchLevel = Mathf.Clamp(pinchLevel, minPinchLevel, maxPinchLevel);

            // The bounds depend on pinchLevel in edit mode, so they are recomputed after each
            // change.
            CalculatePositionBounds();
        }
        // Runs in every mode, so pinch input that arrives outside the editor is dropped.
        pinchDelta = 0f;
    }

    /// <summary>
    /// Swaps only the preset and the pinch level; physics, smoothing and bounds are left unchanged.
    /// </summary>
    public void SwitchToEditCameraSettings() {
        currentCameraSettings = editorCameraSettings;
        pinchLevel = defaultEditorPinchLevel;
    }

    /// <summary>
    /// Freezes the car's physics and uses the slower transition smoothing. The bounds get edit
    /// insets only if TBEditor.isEditing is already true.
    /// </summary>
    public void EnterEditMode() {
        follow.rigidbody.isKinematic = true;
        currentCameraSettings = editorCameraSettings;
        smoothing = editTransitionSmoothing;
        pinchLevel = defaultEditorPinchLevel;
        CalculatePositionBounds();
    }

    /// <summary>
    /// Unfreezes the car, records the view style, clears any editor pan and recomputes the driving
    /// bounds.
    /// </summary>
    public void SwitchToDrivingCamera(int which) {
        follow.rigidbody.isKinematic = false;
        chosenPOV = which;
        // Values other than 1 or 2 leave the current preset in place, though chosenPOV still
        // changes.
        if (which == 1)
            currentCameraSettings = normalCameraSettings;
        else if (which == 2)
            currentCameraSettings = followCameraSettings;
       
        smoothing = driveCameraSmoothing;
        panOffset = new Vector3(0,0,0);
        CalculatePositionBounds();
    }

    /// <summary>
    /// Pulls the car at least 4 units inside the world edges, then snaps the camera to its resting
    /// pose for that spot.
    /// </summary>
    public void AdjustLoadedCar() {
        // Adjust car's position
        Vector3 followPosition = follow.transform.position;
        followPosition.x = Mathf.Clamp(followPosition.x, worldLeftEdge+4, worldRightEdge-4);
        followPosition.z = Mathf.Clamp(followPosition.z, worldBottomEdge+4, worldTopEdge-4);
        follow.transform.position = followPosition;

        // Uses the minimum zoom with no speed lead or pan, clamped like FixedUpdate, so the first
        // step after loading starts from a settled position.
        Vector3 newCameraPosition = follow.transform.position + currentCameraSettings.offset * minimumZoomLevel;
        newCameraPosition.x = Mathf.Clamp(newCameraPosition.x, minPositionX, maxPositionX);
        newCameraPosition.z = Mathf.Clamp(newCameraPosition.z, minPositionZ, maxPositionZ);
        gameObject.transform.position = newCameraPosition;
        gameObject.transform.rotation = currentCameraSettings.rotation;
    }
}
