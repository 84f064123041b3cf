using UnityEngine;

/// <summary>
/// Knows the workspace the camera is in, where new windows open.
/// </summary>
public class WorkspaceController : MonoBehaviour
{
    public GameObject currentWorkspace;
    private GameManager gameManager;

    void Awake()
    {
        gameManager = GetComponent<GameManager>();
    }

    /// <summary>
    /// Saves a closing window under the given title, marked closed so it is not restored.
    /// </summary>
    public void SaveTitle(string title, WindowEntity window)
    {
        window.headerEntity.title.text = title;
        window.SetWindowSettings(window, gameManager.initHttp.workspaces[0].Id);
        gameManager.persistencyManager.queueHttpController.QueueSaveRequest(window, true, true);
    }
}
