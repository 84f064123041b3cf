using UnityEngine;

public class PortalCamera : MonoBehaviour
{
    private Transform playerCamera;  // Found as the first child of the player at start.
    public Transform portal;  // Portal object of this portal
    public Transform otherPortal; //Other portal object
    [SerializeField] private PortalEntity portalEntity;

    void Start()
    {
        Transform playerTransform = GameObject.FindGameObjectWithTag("Player").transform;
        // The player camera is expected to be the first child of the object tagged Player.
        playerCamera = playerTransform.GetChild(0).transform;
    }

    void Update()
    {
        // Moves this camera with the player, shifted by the offset saved for the linked workspace,
        // so the portal view lines up with where the player will arrive.
        Vector3 playerOffsetFromPortal = (playerCamera.position
            - otherPortal.position
            - portalEntity.portalWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition);
        transform.position = portal.position + playerOffsetFromPortal;
    }

    private Vector3 test = new Vector3(0, 1500, 0);
}
