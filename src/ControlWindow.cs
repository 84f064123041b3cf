/*
 * Wires a window's header buttons to full-screen and close actions, and moves the window in and
 * out of full screen. Awake gathers the child buttons, finds the GameManager by tag and its
 * ControlHeaderState, then binds listeners by button position. Full-screen state is the single
 * isFullScreen flag on ControlHeaderState. Entering full screen snapshots the transforms in
 * SetWindowTransform before placing the window, and leaving restores those snapshots. SetUiScale
 * runs last, so it reads the flag already updated.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using TMPro;


public class ControlWindow : MonoBehaviour
{

    Vector3 fullScreenPosition = new Vector3(0, -0.25f, 9.3f);
    public WindowEntity windowEntity;
    public ControlWindowUi controlWindowUi;
    public List<Button> buttons;
    private GameManager gameManager;
    private ControlHeaderState controlHeaderState;
    private Vector3 previousWindowPosition;
    private Vector3 previousWindowScale;
    private Vector3 previousUiScale;
    private Vector3 previousHeaderPanelScale;

    void Awake()
    {
        controlWindowUi = GetComponent<ControlWindowUi>();
        // Buttons come in hierarchy order, and SetControlActionButtons treats each index as an
        // ActionButton value, so reordering the child buttons changes which action each one runs.
        buttons = new List<Button>(GetComponentsInChildren<Button>());
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        controlHeaderState = gameManager.GetComponent<ControlHeaderState>();
        SetControlActionButtons();
    }

    public async Task SetFullScreenStatus()
    {
        if (!controlHeaderState.isFullScreen)
        {
            gameManager.cameraController.SetTrackpadPluginRunningState(false);
            windowEntity.webviewController.SetWebviewActive(true);
            windowEntity.boxCollider.enabled = false;
            windowEntity.controlWindow.controlWindowUi.SetSelectedButtons();
            if (gameManager.cameraController.inputState == InputState.Trackpad)
            {
                // The window is made active through whichever rules object matches the camera's
                // current input mode.
                await gameManager.trackpadWindowRules.SetActiveWindow(null, windowEntity);
            }
            else
            {
                await gameManager.mouseWindowRules.SetActiveWindow(null, windowEntity);
            }
            SetWindowTransform();
            controlHeaderState.isFullScreen = !controlHeaderState.isFullScreen;
            gameManager.cursorController.SetCursorImage(0);
        }
        else
        {
            await gameManager.trackpadWindowRules.ResetTrackpadWindow();
            await gameManager.mouseWindowRules.ResetMouseWindow();
            windowEntity.webviewController.SetWebviewActive(false);
            windowEntity.controlWindow.controlWindowUi.SetDefaultButtons();
            windowEntity.transform.localScale = previousWindowScale;
            windowEntity.transform.position = previousWindowPosition;
            controlHeaderState.isFullScreen = false;
        }
        // Runs after the flag is set on entry and cleared on exit, so it picks one-scale on entry
        // and the snapshots on exit.
        SetUiScale();
    }

    public void CloseWindow()
    {
        // Saves a title built from the type and a one-based id before destroying the window; for
        // example, windowType App with id 0 gives "App 1".
        gameManager.workspaceController.SaveTitle($"{windowEntity.windowType} {windowEntity.id + 1}", windowEntity);
        Destroy(windowEntity.gameObject);
    }

    public void SetControlActionButtons()
    {
        for (var i = 0; i < buttons.Count; i++)
        {
            switch ((ActionButton)i)
            {
                // TrueToSize gets no listener, and an index that matches no case is left unbound.
                case ActionButton.TrueToSize:
                    break;
                case ActionButton.FullScreen:
                    buttons[i].onClick.AddListener(async () => await SetFullScreenStatus());
                    break;
                case ActionButton.Close:
                    buttons[i].onClick.AddListener(() => CloseWindow());
                    break;
            }
        }
    }

    void SetWindowTransform()
    {
        previousWindowPosition = windowEntity.transform.position;
        previousWindowScale = windowEntity.transform.localScale;
        // The UI scale is read from this component's own transform, although SetUiScale later
        // applies it to the header's children.
        previousUiScale = windowEntity.controlWindow.transform.localScale;
        previousHeaderPanelScale = windowEntity.headerEntity.transform.localScale;
        windowEntity.transform.localScale = Vector3.one;
        // Both values are local, so where full screen lands depends on the window's parent
        // transform.
        windowEntity.transform.localPosition = fullScreenPosition;
    }

    void SetUiScale()
    {
        // With the flag set, both scales become one; with it cleared, they return to the values
        // captured when full screen was entered.
        var uiScale = gameManager.controlHeaderState.isFullScreen ? Vector3.one : previousUiScale;
        var headerScale = gameManager.controlHeaderState.isFullScreen ? Vector3.one : previousHeaderPanelScale;
        windowEntity.headerEntity.transform.localScale = headerScale;
        foreach (Transform child in windowEntity.headerEntity.transform)
        {
            child.localScale = uiScale;
        }
    }
}
