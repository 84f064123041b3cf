/*
 * Gives the portal camera a new render texture the size of the main display, with a 24-bit depth
 * buffer. It releases any texture the camera already had and shows the new one on the first
 * material of the portal's renderer.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PortalTextureSetup : MonoBehaviour
{
    private PortalEntity portalEntity;
    private Camera portalCamera;
    private MeshRenderer rendererPlane;

    void Awake()
    {
        portalEntity = GetComponent<PortalEntity>();
        portalCamera = portalEntity.portalCamera;
        rendererPlane = portalEntity.portalRenderer.GetComponent<MeshRenderer>();
    }

    void Start()
    {
        if (portalCamera.targetTexture != null)
        {
            portalCamera.targetTexture.Release();
        }
        portalCamera.targetTexture = new RenderTexture(Display.main.systemWidth, Display.main.systemHeight, 24);
        rendererPlane.materials[0].mainTexture = portalCamera.targetTexture;
    }
}
