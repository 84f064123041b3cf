using UnityEngine;

/// <summary>
/// One workspace of the desktop: its floor, and the camera offset saved when the camera last left
/// it through a portal.
/// </summary>
public class WorkspaceEntity : MonoBehaviour
{
    public GameObject floor;
    public Vector3 lastCameraPosition;
}
