/*
 * Central lookup that other scripts, such as InitHttp, use to reach the window, input, camera,
 * HTTP and persistence components. Awake fills the fields from three places. The window and input
 * controllers come from this same object, the camera from the object tagged Player, and InitHttp,
 * PersistencyManager and ContainerAppsController from the first instance found in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public InstantiateWindowController instantiateWindowController;
    public WorkspaceController workspaceController;
    public WindowResizing windowResizing;
    public CursorController cursorController;
    public TrackpadWindowRules trackpadWindowRules;
    public MouseWindowRules mouseWindowRules;
    public ControlHeaderState controlHeaderState;
    public CameraController cameraController;
    /// <summary>
    /// Awake does not set this field.
    /// </summary>
    public WindowEntity activeWindow;
    public InitHttp initHttp;
    public PersistencyManager persistencyManager;
    public ContainerAppsController containerAppsController;

    private void Awake()
    {
        // Awake overwrites any Inspector-assigned values; each field is null when its component is
        // missing from this object.
        instantiateWindowController = GetComponent<InstantiateWindowController>();
        workspaceController = GetComponent<WorkspaceController>();
        windowResizing = GetComponent<WindowResizing>();
        cursorController = GetComponent<CursorController>();
        trackpadWindowRules = GetComponent<TrackpadWindowRules>();
        mouseWindowRules = GetComponent<MouseWindowRules>();
        controlHeaderState = GetComponent<ControlHeaderState>();
        // GetComponent is called on FindWithTag's result, so a scene with no active Player-tagged
        // object throws here.
        cameraController = GameObject
            .FindWithTag("Player")
            .GetComponent<CameraController>();
        initHttp = FindFirstObjectByType<InitHttp>();
        persistencyManager = FindFirstObjectByType<PersistencyManager>();
        containerAppsController = FindFirstObjectByType<ContainerAppsController>();
    }
}
