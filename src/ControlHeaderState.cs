/*
 * Each frame, casts a ray from the mouse through the player's camera against the ControlWindow
 * layer to track which window header the pointer is over, and swaps that header's button icons
 * through its ControlWindowUi. currentWindowEntity holds the header last hovered. Leaving a header
 * gives it selected icons when it is GameManager's active window and default icons otherwise. When
 * the pointer moves off all headers, the selected case also needs a rules object with an active
 * window. isFullScreen is not used here; ControlWindow reads and toggles it.
 */
using UnityEngine;

public class ControlHeaderState : MonoBehaviour
{
    private CameraController cameraController;
    private GameManager gameManager;
    private Ray ray;
    private int controlBorderMask;
    public WindowEntity currentWindowEntity;
    public bool isFullScreen;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
        cameraController = GameObject.FindWithTag("Player").GetComponent<CameraController>();
        // The raycast only hits colliders on the ControlWindow layer, so other scene geometry in
        // front of a header does not block it.
        controlBorderMask = LayerMask.GetMask("ControlWindow");
    }

    void Update()
    {
        ray = cameraController.mainCamera.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, controlBorderMask))
        {
            ControlWindow controlWindow = hit.collider.GetComponent<ControlWindow>();
            if (currentWindowEntity != controlWindow.windowEntity)
            {
                // A header left straight for another one gets the icons that leaving it gives.
                if (currentWindowEntity != null)
                {
                    if (currentWindowEntity == gameManager.activeWindow) currentWindowEntity.controlWindow.controlWindowUi.SetSelectedButtons();
                    else currentWindowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
                }
                currentWindowEntity = controlWindow.windowEntity;
            }
            // The state check keeps hover sprites from being reassigned on every frame the pointer
            // rests on the header.
            if (controlWindow != null && controlWindow.controlWindowUi.controlWindowState != ControlWindowState.Hovered)
            {
                controlWindow.controlWindowUi.SetHoverButtons();
            }
        }
        else if (currentWindowEntity != null)
        {
            // When the window left is active for either input mode, leaving keeps selected icons and
            // also keeps currentWindowEntity, so this branch runs each frame.
            if (gameManager.activeWindow == currentWindowEntity) 
            {
                if (gameManager.trackpadWindowRules.activeWindow != null || 
                    gameManager.mouseWindowRules.activeWindow != null
                    ) {
                        currentWindowEntity.controlWindow.controlWindowUi.SetSelectedButtons();
                        return;
                }
            }
            currentWindowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
            currentWindowEntity = null;
        }
    }
}
