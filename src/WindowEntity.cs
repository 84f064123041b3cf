/*
 * Holds one window's scene references and its persisted WindowSettings. Awake finds the
 * GameManager by tag, caches the Rigidbody and BoxCollider, seeds targetPosition from the body,
 * and gives the canvas the player's camera. Start then links a non-action window to the
 * WorkspaceEntity on its parent.
 */
using System.Collections.Generic;
using UnityEngine;
using Vuplex.WebView;


public class WindowEntity : MonoBehaviour
{

    public WindowType windowType = WindowType.App;
    public GameManager gameManager;
    public WebviewController webviewController;
    public HeaderEntity headerEntity;
    public GameObject bodyPanel;
    public BoxCollider headerCollider;
    public GameObject[] borders;
    public Rigidbody rb;
    public BoxCollider boxCollider;
    public Vector3 targetPosition;
    public WorkspaceEntity workspaceEntity;
    public ControlWindow controlWindow;
    public List<WindowEntity> actionWindows = new List<WindowEntity>();
    public WindowSettings windowSettings = new WindowSettings();
    public Canvas canvas;
    public bool isPortfolio;
    public WindowEntity parentPortfolio;
    public int id;
    public string websocketId;
    public bool isActionWindow;

    void Awake()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
        rb = GetComponent<Rigidbody>();
        boxCollider = GetComponent<BoxCollider>();
        // Seeded from the body's position at Awake, before any caller sets it.
        targetPosition = rb.position;
        canvas.worldCamera = GameObject.FindWithTag("Player").GetComponent<CameraController>().mainCamera;
    }

    void Start() {
        if (!isActionWindow) {
            // Action windows skip this lookup; any other window needs a parent, and
            // workspaceEntity is null when that parent has no WorkspaceEntity.
            workspaceEntity = transform.parent.gameObject.GetComponent<WorkspaceEntity>();
        }
    }

    /// <summary>
    /// Builds a fresh settings object from the current transform and title. Empty id or url keeps
    /// the stored one; appId is only set while none is stored; a null resolution keeps the stored
    /// one, or is 1920x1080 when none is stored.
    /// </summary>
    public void SetWindowSettings(WindowEntity windowEntity, string workspaceId = "", string appId = "", string id = "", int[] contentResolution = null, string url = "", bool isLoaded = false)
    {
        // workspaceId has no fallback, so omitting it writes an empty string over the stored
        // value. For appId, a stored "" with argument "a" gives "a", while a stored "b" stays "b"
        // whatever is passed. Position is in world space, while scale is local.
        var windowSettings = new WindowSettings
        {
            workspaceId = workspaceId,
            appId = windowEntity.windowSettings.appId == "" ? appId : windowEntity.windowSettings.appId,
            guid = id == "" ? windowEntity.windowSettings.guid : id,
            position = new float[] { windowEntity.transform.position.x, windowEntity.transform.position.y, windowEntity.transform.position.z },
            scale = new float[] { windowEntity.transform.localScale.x, windowEntity.transform.localScale.y, windowEntity.transform.localScale.z },
            contentResolution = contentResolution ?? windowEntity.windowSettings.contentResolution ?? new int[] { 1920, 1080 },
            url = url == "" ? windowEntity.windowSettings.url : url,
            title = windowEntity.headerEntity.title.text
        };
        windowEntity.windowSettings = windowSettings;
    }

}
