/*
 * Holds the scene references for one portal, which other portal components read.
 */
using UnityEngine;

public class PortalEntity : MonoBehaviour
{
    public Camera portalCamera;
    public MeshRenderer portalRenderer;
    public GameObject portalEnterCollider;
    public GameObject portalExitCollider;
    public GameObject portalWorkspace;
    public GameObject previousWorkspace;
}
