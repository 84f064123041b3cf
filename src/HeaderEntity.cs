/*
 * For windows tagged Window, saves a renamed title once editing ends and the text differs from the
 * stored title.
 */
using UnityEngine;
using TMPro;

public class HeaderEntity : MonoBehaviour
{

    public TMP_InputField title;
    public ControlWindow controlWindow;

    async public void Start()
    {
        if (controlWindow.windowEntity.CompareTag("Window")) {
            title.onEndEdit.AddListener(async (string input) =>
                {
                if (input != controlWindow.windowEntity.windowSettings.title)
                    {
                        // SetWindowSettings reads the title from this input field and keeps the
                        // stored guid and url for the empty arguments; the first workspace's id is
                        // always written.
                        controlWindow.windowEntity.SetWindowSettings(controlWindow.windowEntity, 
                                                                     controlWindow.windowEntity.gameManager.initHttp.workspaces[0].Id, 
                                                                     "", "", null, "");
                        await controlWindow.windowEntity.gameManager.persistencyManager.queueHttpController.QueueSaveRequest(controlWindow.windowEntity);
                    }
                }
            );
        }
    }
}
