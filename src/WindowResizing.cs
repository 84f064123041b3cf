using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Owns the border cursors: over a window border the cursor shows that border, a left drag on it
/// resizes the window, and away from borders with no drag going on the default cursor comes back.
/// </summary>
public class WindowResizing : MonoBehaviour
{
    private GameManager gameManager;
    private WindowEntity window;
    private Border border;
    private Vector3 lastMouseWorld;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
    }

    void Update()
    {
        Camera mainCamera = gameManager.cameraController.mainCamera;
        if (window != null)
        {
            if (Mouse.current.leftButton.isPressed)
            {
                Resize(WindowHelper.GetMouseWorldOnPlane(window.transform.position.z, mainCamera));
                return;
            }
            window.SetWindowSettings(window, gameManager.initHttp.workspaces[0].Id);
            gameManager.persistencyManager.queueHttpController.QueueSaveRequest(window, true, false, "");
            window = null;
        }

        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
        Border hovered = Physics.Raycast(ray, out RaycastHit hit) ? BorderHelper.GetBorder(hit.collider.name) : Border.None;
        if (hovered != Border.None && !gameManager.mouseWindowRules.isDragging)
        {
            gameManager.cursorController.SetCursorImage((int)hovered);
            if (Mouse.current.leftButton.wasPressedThisFrame)
            {
                window = hit.collider.transform.parent.GetComponent<WindowEntity>();
                border = hovered;
                lastMouseWorld = WindowHelper.GetMouseWorldOnPlane(window.transform.position.z, mainCamera);
            }
        }
        else if (!gameManager.cursorController.isDefaultCursor && !gameManager.mouseWindowRules.isDragging)
        {
            gameManager.cursorController.SetCursorImage(0);
        }
    }

    /// <summary>
    /// Moves the dragged edge with the pointer along the border's directions; the opposite edge
    /// stays where it was.
    /// </summary>
    private void Resize(Vector3 mouseWorld)
    {
        Vector2 direction = BorderHelper.sideDirections[border];
        Vector3 delta = mouseWorld - lastMouseWorld;
        lastMouseWorld = mouseWorld;
        Vector3 size = window.boxCollider.bounds.size;
        Vector3 scale = window.transform.localScale;
        window.transform.localScale = new Vector3(scale.x * (size.x + direction.x * delta.x) / size.x,
                                                  scale.y * (size.y + direction.y * delta.y) / size.y,
                                                  scale.z);
        window.transform.position += new Vector3(Mathf.Abs(direction.x) * delta.x / 2, Mathf.Abs(direction.y) * delta.y / 2, 0);
        window.targetPosition = window.transform.position;
    }
}
