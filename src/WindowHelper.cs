/*
 * Projects the mouse onto a plane facing along world z at depth zValue and returns that world
 * point. It returns the zero vector when the ray misses the plane, for example when it runs
 * parallel to it.
 */
using UnityEngine;

public class WindowHelper : MonoBehaviour
{
    public static Vector3 GetMouseWorldOnPlane(float zValue, Camera mainCamera)
    {
        Plane plane = new Plane(Vector3.forward, new Vector3(0, 0, zValue));
        Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

        if (plane.Raycast(ray, out float enter))
        {
            return ray.GetPoint(enter);
        }

        return Vector3.zero; // Fallback if no hit
    }
}
