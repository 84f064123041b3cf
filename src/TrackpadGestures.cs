/*
 * Starts the native trackpad plugin and logs its readings every frame: pinch magnification when it
 * is significant and changed, and pan deltas always.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class TrackpadGestures : MonoBehaviour
{
    [DllImport("UnityTrackpadPlugin", EntryPoint = "StartTrackpadPlugin")]
    private static extern void StartTrackpadPlugin();

    [DllImport("UnityTrackpadPlugin", EntryPoint = "GetMagnificationDelta")]
    private static extern float GetMagnificationDelta();

    [DllImport("UnityTrackpadPlugin", EntryPoint = "GetPanDeltaX")]
    private static extern float GetPanDeltaX();
    [DllImport("UnityTrackpadPlugin", EntryPoint = "GetPanDeltaY")]
    private static extern float GetPanDeltaY();


    /// <summary>
    /// Updated only when a pinch is logged.
    /// </summary>
    float lastZoom = 0;
    private CameraController cameraController;

    void Start()
    {
        StartTrackpadPlugin();
        Debug.Log("Started Trackpad Plugin");
        cameraController = GetComponent<CameraController>();
    }

    void Update()
    {
        float zoom = GetMagnificationDelta();
        float panX = GetPanDeltaX();
        float panY = GetPanDeltaY();

        // Readings at or below 0.001 in size, or equal to the last logged one, are not logged; for
        // example, 0.0005 is skipped.
        if (Mathf.Abs(zoom) > 0.001f && zoom != lastZoom)
        {
            lastZoom = zoom;
            Debug.Log("Pinch Zoom: " + zoom);
        }

        // Logs every frame, even when both deltas are zero.
        Debug.Log("Pan Gesture: (" + panX + ", " + panY + ")");
    }
}
