/*
 * Moves a Rigidbody camera rig through a workspace from three inputs: pinch and pan gestures from
 * a native trackpad plugin, the mouse wheel, and right-button mouse drags. Update reads these each
 * frame, works with the game manager's trackpad and mouse window rules, and writes targetPosition.
 * FixedUpdate then eases the Rigidbody toward that target, or pans it directly while a drag or its
 * inertia is active. Moves pass through GetFloorClamp and zoom moves through GetMaxZDistance, so
 * colliders in the path limit the result. Nothing runs while the header reports full screen.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.InputSystem;
using Vuplex.WebView;

public class CameraController : MonoBehaviour
{
    private Ray ray; //ray for raycasting the webview of each window
    int webviewMask; //stores the webview layer
    GameManager gameManager; //access the gamemanager class for scripts
    PlayerInputAction inputActions; //the new input system
    [HideInInspector]
    public Camera mainCamera;
    [HideInInspector] public Rigidbody rb;

    private Collider playerCollider;
    [HideInInspector]
    public Vector3 targetPosition;
    /// <summary>
    /// Becomes Mouse when a wheel scroll is detected, and Trackpad again on a pinch or a trackpad
    /// pan.
    /// </summary>
    public InputState inputState = InputState.Trackpad;

    // Private variable to track drag state
    private bool isDragging = false;

    //Panning variables
    public float panSpeed = 2f; // Unified pan speed variable
    /// <summary>
    /// Holds a velocity in world units per second that is set when a right-button drag ends.
    /// FixedUpdate decays it, and OnCollisionStay clears it.
    /// </summary>
    private Vector3 panInertia; // Stores the inertia direction and magnitude
    /// <summary>
    /// Compared against the drag's average speed (totalDragDelta / totalDragTime), not a per-frame
    /// delta. For example, a drag that covers 3 units in 1 second gives 3, which is above 1.5, so
    /// the rig keeps coasting.
    /// </summary>
    public float panInertiaThreshold = 1.5f; // threshold for the minimum drag detlta for inertia to occur 
    private Vector2 lastMousePos; // Stores the last mouse position for calculating delta movement
    private Vector3 totalDragDelta = Vector3.zero; // Accumulate the delta of all movements during the drag
    private float totalDragTime = 0f; // Accumulate the total time of the drag

    //Zooming variables

    public float trackpadZoomSpeed = 2f; // Speed of zooming with trackpad
    /// <summary>
    /// Awake overwrites this with trackpadZoomSpeed * 50, so the default of 2 gives 100.
    /// </summary>
    public float mouseWheelSpeed = 100f; // Speed of zooming with mouse wheel
    /// <summary>
    /// Only the y component drives forward or backward motion along the camera's view.
    /// </summary>
    public Vector2 scrollVelocity = Vector2.zero; // Velocity of scroll input
    /// <summary>
    /// Used as k in the factor 1 - exp(-k*dt), for zoom velocity, pan inertia and the target
    /// approach alike. With k = 10 and dt = 0.02 the factor is about 0.18, so each step closes
    /// about 18% of the remaining gap.
    /// </summary>
    public float scrollDecay = 10f; // Rate at which velocity decays
    /// <summary>
    /// A pinch is handled only when the reading differs from this value. A return to 0 after a
    /// pinch therefore runs the branch once and sets the zoom state to idle.
    /// </summary>
    private float lastZoom = 0f;
    public bool isMouseScroll = false;
    public ZoomState zoomState = ZoomState.ZoomIdle;
    
    //Trackpad Gestures
    [DllImport("UnityTrackpadPlugin", EntryPoint = "StartTrackpadPlugin")]
    static extern void StartTrackpadPlugin();
    [DllImport("UnityTrackpadPlugin", EntryPoint = "StopTrackpadPlugin")]
    static extern void StopTrackpadPlugin();

    [DllImport("UnityTrackpadPlugin", EntryPoint = "GetMagnificationDelta")]
    static extern float GetMagnificationDelta();

    [DllImport("UnityTrackpadPlugin", EntryPoint = "GetPanDeltaX")]
    public static extern float GetPanDeltaX();
    [DllImport("UnityTrackpadPlugin", EntryPoint = "GetPanDeltaY")]
    public static extern float GetPanDeltaY();
    [DllImport("UnityTrackpadPlugin", EntryPoint = "GetMouseScrollDeltaY")]
    static extern float GetMouseScrollDeltaY();

    /// <summary>
    /// Starts as true because Awake starts the plugin. It lets SetTrackpadPluginRunningState call
    /// the plugin only when the state really changes.
    /// </summary>
    private bool isRunning = true; // Track plugin state internally
    public float panDeltaX;
    public float panDeltaY;

    /// <summary>
    /// Awake creates inputActions, and Unity runs Awake before OnEnable on the same component, so
    /// the field is set by the time this runs.
    /// </summary>
    private void OnEnable()
    {
        inputActions.Enable();
    }

    private void OnDisable()
    {
        inputActions.Disable();
    }

    void Awake()
    {
        // Needs a scene object named GameManager that carries a GameManager component; otherwise a
        // null reference is thrown here.
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        inputActions = new PlayerInputAction();

        mouseWheelSpeed = trackpadZoomSpeed * 50;

        rb = GetComponent<Rigidbody>();
        playerCollider = GetComponent<BoxCollider>();
        // No gravity and frozen rotation keep the rig floating and level. Continuous detection
        // lowers the chance of fast zoom steps passing through thin colliders.
        rb.useGravity = false;
        rb.freezeRotation = true; // Prevent physical rotation from collisions
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        rb.interpolation = RigidbodyInterpolation.Interpolate; // Smooth movement and rotation

        // Use the main camera if no camera reference is assigned
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }

        // Initialize target position to current position
        targetPosition = transform.position;

        //Webview mask initialization
        webviewMask = LayerMask.GetMask("Webview");

        //Start trackpad plugin
        StartTrackpadPlugin();
    }

    /// <summary>
    /// Maps the sign of the value to a state: positive gives ZoomIn, negative gives ZoomOut, zero
    /// gives ZoomIdle. For 0, the first line sets ZoomOut and the zero check then sets ZoomIdle.
    /// </summary>
    public void SetZoomState(float scrollValue)
    {
        zoomState = scrollValue > 0 ? ZoomState.ZoomIn : ZoomState.ZoomOut;

        if (scrollValue == 0 && zoomState != ZoomState.ZoomIdle)
            zoomState = ZoomState.ZoomIdle;
        if (scrollValue > 0 && zoomState != ZoomState.ZoomIn)
            zoomState = ZoomState.ZoomIn;
        if (scrollValue < 0 && zoomState != ZoomState.ZoomOut)
            zoomState = ZoomState.ZoomOut;
    }

    /// <summary>
    /// Because this method awaits the window rules' reset tasks, the steps after each await run
    /// only once that task completes.
    /// </summary>
    async void Update()
    {
        if (!gameManager.controlHeaderState.isFullScreen)
        {
            ray = mainCamera.ScreenPointToRay(Input.mousePosition);

            // Only the Webview layer is tested. The plugin is stopped only when the pointer is
            // over the active window's webview and one of the two rule sets has an active window;
            // in every other case it runs.
            if (Physics.Raycast(ray, out RaycastHit hit, float.PositiveInfinity, webviewMask) &&
                gameManager.activeWindow != null &&
                (gameManager.trackpadWindowRules.activeWindow != null ||
                 gameManager.mouseWindowRules.activeWindow != null))
            {
                // Assumes the hit collider's grandparent carries the WebviewController.
                if (hit.collider.transform.parent.parent.GetComponent<WebviewController>().windowEntity ==
                    gameManager.activeWindow)
                {
                    gameManager.activeWindow.webviewController.SetWebviewActive(true);
                    SetTrackpadPluginRunningState(false);
                }
                else
                {
                    SetTrackpadPluginRunningState(true);
                }
            }
            else
            {
                SetTrackpadPluginRunningState(true);
            }

            panDeltaY = GetPanDeltaY();
            panDeltaX = GetPanDeltaX();

            Vector2 scroll = inputActions.Player.MouseWheel.ReadValue<Vector2>(); // Vector2 for scroll input

            // The plugin's scroll reading chooses the mouse path, while the amount moved comes
            // from the Input System wheel value read above.
            isMouseScroll = Mathf.Abs(GetMouseScrollDeltaY()) > 0.0001f;

            //trackpad zoom input
            float zoom = GetMagnificationDelta();

            if (lastZoom != zoom)
            {
                gameManager.trackpadWindowRules.SetWorkspaceParent();
                await gameManager.mouseWindowRules.ResetMouseWindow();
                inputState = InputState.Trackpad;
                scrollVelocity = Vector2.zero;
                // Each new pinch reading replaces the velocity. For example, a zoom of 0.02 gives
                // y = 20; with trackpadZoomSpeed 2 and deltaTime 0.016, the target moves 0.64
                // units forward.
                scrollVelocity += zoom * Vector2.up * 1000;
                Vector3 zoomMovement = mainCamera.transform.forward *
                                       scrollVelocity.y *
                                       trackpadZoomSpeed *
                                       Time.deltaTime;

                targetPosition += zoomMovement;
                // GetMaxZDistance can also overwrite targetPosition itself with the rig's current
                // x and y when a non-ground collider is in the way.
                targetPosition = new Vector3(targetPosition.x, targetPosition.y, GetMaxZDistance(rb.position, targetPosition));
                lastZoom = zoom;
                SetZoomState(lastZoom);

                // Zooming out re-enables the collider that OnCollisionStay may have turned off.
                if (lastZoom < 0 && playerCollider.enabled == false) 
                    playerCollider.enabled = true;
            }

            scrollVelocity = Vector2.Lerp(scrollVelocity,
                Vector2.zero,
                1f - Mathf.Exp(-scrollDecay * Time.deltaTime));

            //mouse zoom input
            if (isMouseScroll)
            {
                await gameManager.trackpadWindowRules.ResetTrackpadWindow();
                inputState = InputState.Mouse;
                if (Mathf.Abs(scroll.y) > 0.01f) // Input threshold
                {
                    // Wheel input is added to the existing velocity, so quick repeated ticks build
                    // up speed.
                    scrollVelocity += scroll;
                    // A positive wheel scroll moves the camera forward, so it counts as a zoom in.
                    SetZoomState(scroll.y);

                    if (scroll.y < 0 && playerCollider.enabled == false) 
                        playerCollider.enabled = true;
                }

                // Apply zoom movement if velocity is significant
                if (scrollVelocity.sqrMagnitude > 0.001f)
                {
                    // This is the same forward move as the pinch path. The decay below runs in
                    // addition to the one above, so mouse zoom velocity decays twice per frame.
                    Vector3 zoomMovement = mainCamera.transform.forward *
                                           scrollVelocity.y *
                                           trackpadZoomSpeed *
                                           Time.deltaTime;

                    targetPosition += zoomMovement;
                    targetPosition = new Vector3(targetPosition.x, targetPosition.y, GetMaxZDistance(rb.position, targetPosition));
                    scrollVelocity = Vector2.Lerp(scrollVelocity,
                        Vector2.zero,
                        1f - Mathf.Exp(-scrollDecay * Time.deltaTime));
                }

                if (!gameManager.mouseWindowRules.isDoubleClick)
                    await gameManager.mouseWindowRules.ResetMouseWindow();
            }
            else
            {
                // The collider comes back on a scroll down or any trackpad pan above 0.01.
                if (playerCollider.enabled == false)
                {
                    if (scroll.y < 0 || Mathf.Abs(panDeltaX) > 0.01f || Mathf.Abs(panDeltaY) > 0.01f)
                    {
                        playerCollider.enabled = true;
                    }
                }

                //trackpad panning
                if (Mathf.Abs(panDeltaX) > 1f || Mathf.Abs(panDeltaY) > 1f)
                {
                    // Only deltas above 1 count as a pan; smaller values fall to the escape branch
                    // below.
                    await gameManager.mouseWindowRules.ResetMouseWindow();
                    inputState = InputState.Trackpad;
                    gameManager.trackpadWindowRules.SetCameraParent();

                    if (Keyboard.current.escapeKey.wasPressedThisFrame && gameManager.trackpadWindowRules.activeWindow != null)
                        gameManager.trackpadWindowRules.escPressed = true;
                    // Nothing in this class clears escPressed, so once it is set, every later
                    // trackpad pan returns here without moving.
                    if (gameManager.trackpadWindowRules.escPressed) return;

                    // For example, panDeltaY 20 with panSpeed 2 gives 4 units.
                    float defaultPanSpeed = (panDeltaY / 10) * panSpeed;
                    Vector3 newPosition = Vector3.one;

                    // Normally the X delta moves the rig opposite to its sign along the camera's
                    // right axis, and Y moves it along the up axis. During a double tap, Y instead
                    // moves the rig along the forward axis.
                    if (!gameManager.trackpadWindowRules.isDoubleTap)
                    {
                        newPosition = rb.position +
                                      (-panDeltaX / 10) * panSpeed * mainCamera.transform.right +
                                      defaultPanSpeed * mainCamera.transform.up;
                    }
                    else
                    {
                        newPosition = rb.position +
                                      -defaultPanSpeed * mainCamera.transform.forward;

                        gameManager.trackpadWindowRules.SetPositionZ();
                    }

                    // Only the target is set here; FixedUpdate performs the actual move.
                    targetPosition =
                        GetFloorClamp(rb.position,
                            newPosition);
                }
                else if (Mathf.Abs(panDeltaX) < 1f && Mathf.Abs(panDeltaY) < 1f)
                {
                    // With no active pan, escape resets the camera and then the trackpad window,
                    // but only if a trackpad window is active.
                    if (gameManager.trackpadWindowRules.escPressed ||
                        Keyboard.current.escapeKey.wasPressedThisFrame)
                    {
                        if (gameManager.trackpadWindowRules.activeWindow != null)
                        {
                            ResetCamera();
                            await gameManager.trackpadWindowRules.ResetTrackpadWindow();
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Handles three cases in order: a right-button drag, then coasting on inertia, then easing
    /// toward targetPosition. While inertia is coasting, the return skips the easing step.
    /// </summary>
    private void FixedUpdate()
    {
        if (!gameManager.controlHeaderState.isFullScreen)
        {

        // Right-drag panning is skipped while the mouse window rules report their own drag.
        if (Mouse.current.rightButton.isPressed && gameManager.mouseWindowRules.isDragging == false)
        {
            Vector2 mousePos = Mouse.current.position.ReadValue();
            if (playerCollider.enabled == false) playerCollider.enabled = true;


            if (!isDragging)
            {
                // The first step of a drag only records the pointer, so movement starts on the
                // next physics step.
                isDragging = true;
                lastMousePos = mousePos;
                panInertia = Vector3.zero;
                totalDragDelta = Vector3.zero; // Reset the total drag delta at the start of the drag
                totalDragTime = 0f; // Reset the total drag time
            }
            else
            {
                // The delta is in screen pixels. For example, dx = 10 with panSpeed 2 and
                // fixedDeltaTime 0.02 moves the rig 0.4 units left.
                Vector2 delta = mousePos - lastMousePos;
                lastMousePos = mousePos;

                Vector3 right = mainCamera.transform.right;
                Vector3 up = mainCamera.transform.up;

                // Calculate the pan movement
                Vector3 move = (-right * delta.x - up * delta.y) * panSpeed * Time.fixedDeltaTime;
                Vector3 newPosition = rb.position + move;
                rb.MovePosition(GetFloorClamp(rb.position, newPosition));
                // The target follows the drag so that the easing step does not pull the rig back
                // after release.
                targetPosition = GetFloorClamp(rb.position, newPosition);

                // Accumulate the total drag delta and time
                totalDragDelta += move;
                totalDragTime += Time.fixedDeltaTime;
            }
        }
        else if (isDragging)
        {
            isDragging = false;
            // Calculate the average inertia direction and magnitude
            Vector3 dragInertia = totalDragDelta / Mathf.Max(totalDragTime, 0.0001f); // Avoid division by zero
            if (dragInertia.magnitude > panInertiaThreshold) // modify for lowerr or higher threshold
            {
                panInertia = dragInertia;
            }
            else
            {
                panInertia = Vector3.zero; // Set inertia to zero if average drag delta is below threshold
            }
        }

        // Inertia stops once its squared magnitude falls to 0.001 or below, which is a speed of
        // about 0.03.
        if (!isDragging && panInertia.sqrMagnitude > 0.001f)
        {
            Vector3 newPosition = rb.position + panInertia * Time.fixedDeltaTime;
            rb.MovePosition(GetFloorClamp(rb.position, newPosition));
            targetPosition = GetFloorClamp(rb.position, newPosition);
            panInertia = Vector3.Lerp(panInertia, Vector3.zero, 1f - Mathf.Exp(-scrollDecay * Time.fixedDeltaTime));
            return;
        }

        if (targetPosition != rb.position)
        {
            // Calculate the new position using Lerp for smooth interpolation
            Vector3 newPosition = Vector3.Lerp(rb.position,
                targetPosition,
                1f - Mathf.Exp(-scrollDecay * Time.fixedDeltaTime));
            rb.MovePosition(GetFloorClamp(rb.position, newPosition));
            transform.position = GetFloorClamp(transform.position, newPosition);
        }
        }
    }

    /// <summary>
    /// Calls into the plugin only on a change between running and stopped.
    /// </summary>
    public void SetTrackpadPluginRunningState(bool isRunning)
    {
        if (!this.isRunning && isRunning)
        {
            StartTrackpadPlugin();
            this.isRunning = true;
        }
        else if (this.isRunning && !isRunning)
        {
            StopTrackpadPlugin();
            this.isRunning = false;
        }
    }

    /// <summary>
    /// Drops any pending target so FixedUpdate stops easing, and aligns the Rigidbody with the
    /// transform.
    /// </summary>
    public void ResetCamera()
    {
        targetPosition = transform.position;
        rb.position = transform.position;
    }

    /// <summary>
    /// Linecasts from the current position to the proposed one on all layers. A Ground hit returns
    /// the hit point, and any other hit returns the proposal unchanged. With no hit, y is clamped
    /// to at least the current workspace floor's y + 10; for example, floor 0 and proposed y 4 give
    /// y 10.
    /// </summary>
    public Vector3 GetFloorClamp(Vector3 rbPosition, Vector3 newPosition)
    {
        if (Physics.Linecast(rbPosition, newPosition, out RaycastHit hit))
        {
            if (hit.collider.CompareTag("Ground"))
            {
                return hit.point;
            }

        }
        else
        {
            float yMin = gameManager.workspaceController.currentWorkspace.GetComponent<WorkspaceEntity>().floor.transform.position
                .y + 10f;
            return new Vector3(newPosition.x, Mathf.Clamp(newPosition.y, yMin, float.PositiveInfinity), newPosition.z);
        }

        return newPosition; // Fallback in case nothing was hit
    }

    /// <summary>
    /// On a non-ground hit, returns the collider's bounds centre z minus its local scale z (centre
    /// 50 and scale 2 give 48), and also sets targetPosition. Otherwise it returns the proposed z.
    /// </summary>
    public float GetMaxZDistance(Vector3 rbPosition, Vector3 newPosition)
    {
        if (Physics.Linecast(rbPosition, newPosition, out RaycastHit hit))
        {
            Collider hitObject = hit.collider;
            if (!hit.collider.CompareTag("Ground"))
            {
                targetPosition = new Vector3(rb.position.x, rb.position.y, hitObject.bounds.center.z - hitObject.transform.localScale.z);
                return hitObject.bounds.center.z - hitObject.transform.localScale.z;
            }
        }
        else
        {
            return newPosition.z;
        }

        return newPosition.z;
    }

    /// <summary>
    /// Setting both the target and the Rigidbody position skips the easing step entirely.
    /// </summary>
    public void TeleportTo(Vector3 position)
    {
        targetPosition = position;
        rb.position = position;
    }
    
    // Stop inertia on collision and let the camera pass through objects it is moving away from
    private void OnCollisionStay(Collision collision)
    {
        // Any contact stops coasting. The collider is disabled when a contact normal points along
        // the camera's forward axis, so the rig can pass through. Scroll-down and pan input in
        // Update turn the collider back on.
        panInertia = Vector3.zero;
        
        foreach (var collisionContact in collision.contacts)
        {
            Vector3 normal = collisionContact.normal;

            if (Vector3.Dot(transform.forward, normal) > 0)
            {
                playerCollider.enabled = false;
            }
        }
    }
}
