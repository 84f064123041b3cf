/*
 * Moves the player and camera between a workspace and the portal's inner workspace when the player
 * passes through one of the portal's trigger colliders. Trigger enter and exit mark the overlap
 * and update the current workspace. Update then waits until the player is on the negative side of
 * the collider's up axis and teleports them to reciever. The camera zoom state, together with
 * whether this object is the enter or the exit collider, decides which move happens. The inner
 * workspace's lastCameraPosition carries the camera offset from one visit to the next.
 */
using UnityEngine;

public class PortalTeleporter : MonoBehaviour
{
    public PortalEntity portalEntity;  // Drag the attached portal
    private WorkspaceController workspaceController;
    private Transform player;
    public Transform reciever;
    private bool playerIsOverlapping = false;
    private CameraController cameraController;

    void Awake()
    {
        workspaceController = GameObject.FindFirstObjectByType<WorkspaceController>();
        player = GameObject.FindGameObjectWithTag("Player").transform;
        cameraController = player.GetComponent<CameraController>();
    }

    void Update()
    {
        if (!playerIsOverlapping) return;

        Vector3 portalToPlayer = player.position - transform.position;
        // A negative dot means the player is behind the collider's up direction. For example, with
        // up (0,1,0) and the player 2 units below, the dot is -2.
        float dotProduct = Vector3.Dot(transform.up, portalToPlayer);

        if (dotProduct < 0)
        {
            if (cameraController.zoomState == ZoomState.ZoomOut
                && gameObject == portalEntity.portalExitCollider)
            {
                HandleZoomOut();
            }
            else if (cameraController.zoomState == ZoomState.ZoomIn
                && gameObject == portalEntity.portalEnterCollider)
            {
                HandleZoomIn(portalToPlayer);
            }

            // Overlap is cleared after the crossing even when neither case matches, so one pass
            // teleports at most once until the player enters again.
            playerIsOverlapping = false;
        }
    }

    /// <summary>
    /// Stores the camera's x,y offset from the inner workspace on the current workspace before
    /// currentWorkspace switches. For example, a workspace at (100, 50) and a camera target at (90,
    /// 55) store (10, -5).
    /// </summary>
    private void HandleZoomOut()
    {
        // Save player position
        workspaceController.currentWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition
            = new Vector3(portalEntity.portalWorkspace.transform.position.x - cameraController.targetPosition.x,
                          portalEntity.portalWorkspace.transform.position.y - cameraController.targetPosition.y,
                          0);
        workspaceController.currentWorkspace = portalEntity.previousWorkspace;

        // The camera and the player transform are both moved to the receiver.
        cameraController.TeleportTo(reciever.position);

        player.position = reciever.position;
    }

    /// <summary>
    /// Subtracting the stored offset puts the camera back where it was relative to the inner
    /// workspace, and a NaN offset counts as zero. For example, a receiver at (0,0,-10),
    /// portalToPlayer (1,-2,0) and an offset of (10,-5) give (-9, 3, -10).
    /// </summary>
    private void HandleZoomIn(Vector3 portalToPlayer)
    {
        Vector3 lastCameraPosition
            = portalEntity.portalWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition;

        if (float.IsNaN(lastCameraPosition.x) || float.IsNaN(lastCameraPosition.y))
        {
            lastCameraPosition = Vector3.zero;
        }

        workspaceController.currentWorkspace = portalEntity.portalWorkspace;

        Vector3 newPosition = reciever.position + portalToPlayer - new Vector3(lastCameraPosition.x, lastCameraPosition.y, 0);
        cameraController.TeleportTo(newPosition);
        player.position = newPosition;
    }

    void OnTriggerEnter(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            playerIsOverlapping = true;

            if (cameraController.zoomState == ZoomState.ZoomIn)
            {
                // Entering while zoomed in makes the inner workspace current even before the
                // player crosses.
                workspaceController.currentWorkspace = portalEntity.portalWorkspace;
            }
        }
    }

    void OnTriggerExit(Collider collider)
    {
        if (collider.CompareTag("Player"))
        {
            playerIsOverlapping = false;

            if (cameraController.zoomState == ZoomState.ZoomOut)
            {
                // Leaving while zoomed out makes the previous workspace current again.
                workspaceController.currentWorkspace = portalEntity.previousWorkspace;
            }
        }
    }
}
