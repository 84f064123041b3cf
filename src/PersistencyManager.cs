using UnityEngine;

/// <summary>
/// Holds the two persistence parts that sit beside it: loading saved windows and queueing saves.
/// </summary>
public class PersistencyManager : MonoBehaviour
{
    public LoadWindowController loadWindowController;
    public QueueHttpController queueHttpController;

    void Awake()
    {
        loadWindowController = GetComponent<LoadWindowController>();
        queueHttpController = GetComponent<QueueHttpController>();
    }
}
