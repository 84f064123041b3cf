using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The bar of started container apps: one button per app, which opens that app's window.
/// </summary>
public class ContainerAppsController : MonoBehaviour
{
    private GameManager gameManager;

    void Awake()
    {
        gameManager = GameObject.FindWithTag("GameManager").GetComponent<GameManager>();
    }

    /// <summary>
    /// Adds a button named after the app; its click opens a window on url in the current
    /// workspace and saves it.
    /// </summary>
    public void SetButtons(string id, string name, string url)
    {
        var buttonObject = new GameObject(name);
        buttonObject.transform.SetParent(transform, false);
        buttonObject.AddComponent<Image>();
        Button button = buttonObject.AddComponent<Button>();
        button.onClick.AddListener(async () =>
        {
            WindowEntity window = gameManager.instantiateWindowController.InstantiateWindow(gameManager.initHttp.workspaces[0].Id, id, url);
            await gameManager.persistencyManager.queueHttpController.QueueSaveRequest(window);
        });
    }
}
