/*
 * Lets the user pick up a window by clicking its header and drag it with the mouse while the
 * camera follows. Each frame Update casts a ray from the cursor. A left click on a Header collider
 * goes through SetActiveWindow, which parents the window to the camera and records the drag and
 * camera offsets. A click elsewhere goes through ResetMouseWindow, which puts the window back in
 * its workspace, restores its depth and queues a save. The drag block reads those offsets every
 * frame until the button is released.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

public class MouseWindowRules : MonoBehaviour
{
    private CameraController cameraController;
    private GameManager gameManager;
    private Ray ray;
    private int headerBorderMask;
    /// <summary>
    /// Longest gap in seconds between two clicks that SetDoubleTap counts as a double click.
    /// </summary>
    private float timeThreshold = 0.5f;
    private float lastTapTime;
    /// <summary>
    /// Local z of the window inside its workspace, recorded when it is picked up and applied again
    /// by ResetMouseWindow.
    /// </summary>
    private float positionZ;
    public WindowEntity activeWindow;
    public bool isDragging, isDoubleClick;
    /// <summary>
    /// Offset from the mouse point to the window position at grab time, so the window does not jump
    /// to the cursor.
    /// </summary>
    private Vector3 dragOffset;
    /// <summary>
    /// Rate of the camera smoothing in Update; larger values make the camera catch up faster.
    /// </summary>
    private float decay = 3f;
    /// <summary>
    /// Offset from the mouse point on the window plane to the camera, fixed when the drag starts.
    /// </summary>
    private Vector3 cameraDistance;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        headerBorderMask = LayerMask.GetMask("Header");
    }

    async void Update()
    {
        ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);

        if (gameManager.controlHeaderState.isFullScreen == false && cameraController.inputState == InputState.Mouse)
        {
            if (Mouse.current.leftButton.wasPressedThisFrame && gameManager.cursorController.isDefaultCursor)
            {
                // Only colliders on the Header layer are tested, and the tag must also match. The
                // early return means the drag block does not run on the click frame itself.
                if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, headerBorderMask) && hit.collider.CompareTag("Header"))
                {
                    await SetActiveWindow(hit);
                    return;
                }
                else
                {
                    // A click anywhere but a header drops the current window back into its
                    // workspace.
                    await ResetMouseWindow();
                }
            }

            // Dragging
            if (isDragging && Mouse.current.leftButton.isPressed && activeWindow != null)
            {
                gameManager.cursorController.SetCursorImage(9);
                Vector3 mouseWorld = WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
                activeWindow.transform.position = mouseWorld + dragOffset;

                activeWindow.targetPosition = activeWindow.transform.position;

                Vector3 pos = cameraDistance + WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
                // Only x and y follow the mouse; the camera keeps its own target depth.
                Vector3 targetPos = new Vector3(pos.x, pos.y, cameraController.targetPosition.z);

                // Using 1 - exp(-decay*dt) makes the smoothing independent of frame rate. With
                // decay 3 and dt 0.016, the camera covers about 4.7% of the remaining distance
                // this frame.
                cameraController.targetPosition = Vector3.Lerp(cameraController.targetPosition, targetPos, 1f - Mathf.Exp(-decay * Time.deltaTime));
            }

            // End dragging
            if (Mouse.current.leftButton.wasReleasedThisFrame)
            {
                // Releasing the button ends the drag, but the window stays active and parented to
                // the camera until the next click resets it.
                isDragging = false;
            }
        }
    }

    /// <summary>
    /// Accepts either a raycast hit on a header, whose parent holds the WindowEntity, or a window
    /// passed in directly; a hit replaces the passed window. Switching to a different window resets
    /// the previous one first.
    /// </summary>
    public async Task SetActiveWindow(RaycastHit? hit = null, WindowEntity windowEntity = null)
    {
        WindowEntity newActiveWindow = windowEntity;

        if (hit != null)
        {
            newActiveWindow = hit?.collider.transform.parent.gameObject.GetComponent<WindowEntity>();
        }

        if (activeWindow != newActiveWindow)
        {
            if (activeWindow != null)
            {
                await ResetMouseWindow();
            }
            activeWindow = newActiveWindow;
            gameManager.activeWindow = activeWindow;
        }

        // Once isDoubleClick is set it is not timed again, and it stays set until ResetMouseWindow
        // clears it.
        if (Mouse.current.leftButton.wasPressedThisFrame && activeWindow != null && !isDoubleClick)
        {
            SetDoubleTap();
        }

        // A double click selects the window without lifting it or starting a drag.
        if (isDoubleClick)
        {
            return;
        }
        // Depth is recorded only while the window still sits under its workspace, so grabbing it
        // again while it is under the camera keeps the first depth.
        if (activeWindow.transform.parent.CompareTag(activeWindow.workspaceEntity.tag))
        {
            positionZ = activeWindow.transform.localPosition.z;
        }

        // Passing true keeps the window's world position as it becomes a child of the camera.
        activeWindow.transform.SetParent(cameraController.transform, true);

        activeWindow.controlWindow.controlWindowUi.SetSelectedButtons();

        Vector3 mouseWorld = WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);
        dragOffset = activeWindow.transform.position - mouseWorld;

        cameraDistance = cameraController.transform.position - WindowHelper.GetMouseWorldOnPlane(activeWindow.transform.position.z, cameraController.mainCamera);

        isDragging = true;
    }

    /// <summary>
    /// Puts the active window back under its workspace, restores the default buttons, turns off web
    /// view input and queues a save. It then clears the active window. After a double click, the
    /// recorded depth is not applied.
    /// </summary>
    public async Task ResetMouseWindow()
    {
        if (activeWindow == null)
        {
            return;
        }

        activeWindow.transform.SetParent(activeWindow.workspaceEntity.transform, true);

        if (!isDoubleClick)
        {
            activeWindow.transform.localPosition = new Vector3(activeWindow.transform.localPosition.x, activeWindow.transform.localPosition.y, positionZ);
        }

        activeWindow.targetPosition = activeWindow.transform.position;

        activeWindow.boxCollider.enabled = true;

        activeWindow.controlWindow.controlWindowUi.SetDefaultButtons();

        gameManager.controlHeaderState.isFullScreen = false;
        activeWindow.webviewController.SetWebviewActive(false);
        cameraController.SetTrackpadPluginRunningState(true);

        activeWindow.SetWindowSettings(activeWindow, gameManager.initHttp.workspaces[0].Id, "", "", null, "", false);
        await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(activeWindow, true, false, "");


        isDoubleClick = false;

        activeWindow = null;
        gameManager.activeWindow = null;
    }

    /// <summary>
    /// For example, clicks at 10.0 s and 10.3 s are 0.3 s apart, which is within 0.5, so
    /// isDoubleClick becomes true. Every call moves lastTapTime to the latest click.
    /// </summary>
    private void SetDoubleTap()
    {
        float gapTimeBetweenTaps = Time.time - lastTapTime;
        isDoubleClick = gapTimeBetweenTaps <= timeThreshold;
        lastTapTime = Time.time;
    }
}
