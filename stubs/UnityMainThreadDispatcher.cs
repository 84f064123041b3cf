// Replacement of the third-party main-thread dispatcher script: actions queued from any thread run
// in the dispatcher's next Update, on the frame thread.
using System;
using System.Collections.Concurrent;
using UnityEngine;

public class UnityMainThreadDispatcher : MonoBehaviour
{
    static UnityMainThreadDispatcher instance;
    readonly ConcurrentQueue<Action> queue = new();

    /// <summary>Makes the one dispatcher object if there is none.</summary>
    public static UnityMainThreadDispatcher Instance()
    {
        if (instance == null)
            instance = new GameObject("UnityMainThreadDispatcher").AddComponent<UnityMainThreadDispatcher>();
        return instance;
    }

    public void Enqueue(Action action) => queue.Enqueue(action);

    void Update()
    {
        while (queue.TryDequeue(out Action action)) action();
    }
}
