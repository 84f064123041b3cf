/*
 * Handles window selection for trackpad input. A click on a header makes that window active and
 * parents it to the camera so it moves with the view, and each frame OverlappedWindow pushes it in
 * front of any window behind it. There is no drag here; SetWorkspaceParent, SetCameraParent and
 * SetPositionZ let other code move the held window between parents. ResetTrackpadWindow puts the
 * window back in its workspace, restores its depth through a coroutine, turns the colliders back
 * on and queues a save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;

public class TrackpadWindowRules : MonoBehaviour
{
    private CameraController cameraController;
    private GameManager gameManager;
    float timeThreshold = 0.5f;
    float lastTapTime = 0f;
    private Ray ray;
    private int headerBorderMask;
    public WindowEntity activeWindow;
    public bool isDoubleTap, escPressed;
    /// <summary>
    /// World z of the window, recorded while it is under its workspace and pushed back by
    /// WaitForOldPosition.
    /// </summary>
    private float positionZ;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        headerBorderMask = LayerMask.GetMask("Header");
    }

    async void Update()
    {        
        if (gameManager.controlHeaderState.isFullScreen == false)
        {
            ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);
            if (Mouse.current.leftButton.wasPressedThisFrame
                && cameraController.inputState == InputState.Trackpad
                && gameManager.cursorController.isDefaultCursor
                && Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, headerBorderMask)
                && hit.collider.CompareTag("Header"))
            {
                await SetActiveWindow(hit);
            }

            OverlappedWindow();
        }
    }

    /// <summary>
    /// Follows the same selection flow as the mouse version, but it also switches off the held
    /// window's colliders and does not record a drag.
    /// </summary>
    public async Task SetActiveWindow(RaycastHit? hit = null, WindowEntity windowEntity = null) {
        WindowEntity newActiveWindow = windowEntity;

        if (hit != null) {
            newActiveWindow = hit?.collider.transform.parent.gameObject.GetComponent<WindowEntity>();
        }

        if (activeWindow != newActiveWindow)
        {
            if (activeWindow != null)
            {
                await ResetTrackpadWindow();
            }
            
            activeWindow = newActiveWindow;
            gameManager.activeWindow = activeWindow;
        }

        // With status false the coroutine never yields, so the colliders turn off during this
        // call.
        StartCoroutine(SetCollider(activeWindow, false));

        if (Mouse.current.leftButton.wasPressedThisFrame && activeWindow != null && !isDoubleTap) {
            SetDoubleTap();
        }

        if (isDoubleTap)
        {
            return;
        }

        // Depth is taken only while the window still sits under its workspace.
        if (activeWindow.transform.parent.CompareTag(activeWindow.workspaceEntity.tag) && !isDoubleTap) {
            positionZ = activeWindow.transform.position.z;
        }

        activeWindow.transform.SetParent(cameraController.transform, true);
        activeWindow.controlWindow.controlWindowUi.SetSelectedButtons();
    }

    public void SetWorkspaceParent()
    {
        if (activeWindow != null) {
            activeWindow.transform.SetParent(activeWindow.workspaceEntity.transform, true);
        }
    }

    /// <summary>
    /// Does nothing while isOverlapped is set, which OverlappedWindow sets after moving the window
    /// in front of another.
    /// </summary>
    public void SetCameraParent()
    {
        if (activeWindow != null && !isOverlapped)
        {
            activeWindow.transform.SetParent(cameraController.transform, true);
        }
    }

    public void SetPositionZ()
    {
        if (activeWindow != null)
        {
            positionZ = activeWindow.transform.position.z;
        }
    }

    /// <summary>
    /// Does nothing unless the input state is Trackpad. Zeroing lastTapTime makes the next click be
    /// timed against zero rather than against the last tap.
    /// </summary>
    public async Task ResetTrackpadWindow()
    {
        if (cameraController.inputState == InputState.Trackpad
            && activeWindow != null)
        {
            activeWindow.transform.SetParent(activeWindow.workspaceEntity.transform, true);

            lastTapTime = 0f;
            
            // Depth is restored over several frames, and the colliders come back after 0.25 s.
            StartCoroutine(WaitForOldPosition(activeWindow, positionZ));
            StartCoroutine(SetCollider(activeWindow, true));

            activeWindow.controlWindow.controlWindowUi.SetDefaultButtons();
            gameManager.controlHeaderState.isFullScreen = false;
            
            activeWindow.webviewController.SetWebviewActive(false);
            cameraController.SetTrackpadPluginRunningState(true);

            activeWindow.SetWindowSettings(activeWindow, gameManager.initHttp.workspaces[0].Id, "", "", null, "", false);
            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(activeWindow, true, false, "");

            isDoubleTap = false;
            escPressed = false;

            activeWindow = null;
            gameManager.activeWindow = null;
            isOverlapped = false;
        }
        
    }

    /// <summary>
    /// Checks the depth every 0.1 s and sets z back to oldPositionZ until the check passes, so a
    /// window already at that depth is left unchanged.
    /// </summary>
    private IEnumerator WaitForOldPosition(WindowEntity window, float oldPositionZ) {
        while (window != null)
        {
            // Flooring means any depth in the same whole unit as oldPositionZ ends the loop; the
            // loop also ends if the window is destroyed.
            if (Mathf.FloorToInt(window.transform.position.z) == Mathf.FloorToInt(oldPositionZ))
            {
                break;
            }

            window.transform.position = new Vector3(window.transform.position.x, window.transform.position.y, oldPositionZ);
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Turning the colliders on waits 0.25 s, but turning them off is immediate. It covers the
    /// window's box collider and the BoxCollider on each border object.
    /// </summary>
    private IEnumerator SetCollider(WindowEntity activeWindow, bool status) {
        if (status) {
            yield return new WaitForSeconds(0.25f);
        }
        
        activeWindow.boxCollider.enabled = status;

        foreach (var border in activeWindow.borders)
        {
            border.GetComponent<BoxCollider>().enabled = status;
        }
    }

    /// <summary>
    /// Gives the same timing as the mouse version: two clicks 0.3 s apart count as a double tap,
    /// while 0.6 s apart do not.
    /// </summary>
    private void SetDoubleTap()
    {
        float gapTimeBetweenTaps = Time.time - lastTapTime;
        isDoubleTap = gapTimeBetweenTaps <= timeThreshold;
        lastTapTime = Time.time;
    }

    /// <summary>
    /// Set once the held window has been moved in front of another, so the move happens once per
    /// overlap. It is cleared when the ray stops hitting a window, or on reset.
    /// </summary>
    public bool isOverlapped = false;

    private void OverlappedWindow()
    {
        // Runs only for a held window whose parent is tagged Player and that was not double
        // tapped.
        if (activeWindow != null 
            && !isDoubleTap 
            && activeWindow.transform.parent.CompareTag("Player"))
        {
            Vector3 rayOrigin = activeWindow.transform.position;
            // The ray runs along the window's back direction for up to 100 units.
            Vector3 rayDirection = -activeWindow.transform.forward;
            Debug.DrawRay(rayOrigin, rayDirection * 100, Color.red);
            if (Physics.Raycast(rayOrigin, rayDirection, out RaycastHit hit, 100) 
                && hit.collider.CompareTag("Window") 
                && hit.collider.gameObject != activeWindow.gameObject)
            {
                if (!isOverlapped)
                {
                    // For example, a window behind at z 30 gives zValue 20. With the camera at z
                    // -10, 10 - 20 = -10 is under 15, so zValue becomes -10 + 10 = 0.
                    float zValue = hit.transform.position.z - 10;
                    
                    if (Mathf.Abs(cameraController.transform.position.z) - Mathf.Abs(zValue) < 15) {
                        zValue = cameraController.transform.position.z + 10;
                    }

                    activeWindow.transform.position = new Vector3(activeWindow.transform.position.x, activeWindow.transform.position.y, zValue);

                    // The other window is pushed 2 units further along z.
                    hit.transform.position = new Vector3(hit.transform.position.x, hit.transform.position.y, hit.transform.position.z + 2);
                    isOverlapped = true;
                }
            }
            else if (isOverlapped)
            {
                isOverlapped = false;
            }
        }
    }
}
