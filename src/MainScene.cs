/*
 * Build adds one hierarchy beside whatever scene has loaded. It lays out the two workspaces first,
 * then the player with its camera, the GameManager object with the controllers that read it, the
 * AppStore and Persistency objects, the container app bar, and last the portal. The references
 * below are all set while the root is still inactive, so they are in place before any Awake reads
 * them, and only the final line wakes everything. Child places every object; the other helpers
 * each build one part.
 */
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;

/// <summary>
/// The start: builds the scene in code with the names, tags, layers and references the scripts
/// look up, two workspaces joined by a portal, and the window prefab. Sprites and cursor textures
/// are blank placeholders.
/// </summary>
public static class MainScene
{
    /// <summary>
    /// With no load type given, Unity calls this after the first scene has loaded.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Build()
    {
        // Everything is built under one inactive root and woken together, as a loaded scene is,
        // since the scripts' Awake methods look each other up.
        var scene = new GameObject("Scene");
        scene.SetActive(false);

        GameObject workspace = CreateWorkspace(scene, "Workspace 1", Vector3.zero);
        // Workspace 2 sits 3000 units along x, and each floor reaches 500 to either side of its
        // workspace. The floors therefore span -500 to 500 and 2500 to 3500 and never touch.
        GameObject linkedWorkspace = CreateWorkspace(scene, "Workspace 2", new Vector3(3000, 0, 0));

        // The camera is a child at zero offset, so it stands where the player stands, 20 up and 40
        // back from Workspace 1's origin.
        GameObject player = Child(scene, "Player", new Vector3(0, 20, -40));
        player.tag = "Player";
        player.AddComponent<Rigidbody>();
        player.AddComponent<BoxCollider>();
        player.AddComponent<CameraController>();
        GameObject mainCamera = Child(player, "Main Camera", Vector3.zero);
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();

        // ContainerAppsController and LoadWindowController find this object by the GameManager
        // tag. InstantiateWindowController, WorkspaceController and WindowResizing reach
        // GameManager through GetComponent, so they must sit on this same object.
        GameObject gameManagerObject = Child(scene, "GameManager", Vector3.zero);
        gameManagerObject.tag = "GameManager";
        GameManager gameManager = gameManagerObject.AddComponent<GameManager>();
        gameManagerObject.AddComponent<InstantiateWindowController>().windowPrefab = CreateWindowPrefab(scene);
        gameManagerObject.AddComponent<WorkspaceController>().currentWorkspace = workspace;
        gameManagerObject.AddComponent<WindowResizing>();
        CursorController cursorController = gameManagerObject.AddComponent<CursorController>();
        // 0 is the system cursor, 1 to 8 the borders, 9 the move cursor.
        cursorController.cursorImages = new Texture2D[10];
        // WindowResizing passes the hovered Border cast to int, so Border.TopLeft, value 5, shows
        // cursorImages[5], and the default cursor is index 0.
        for (int i = 0; i < cursorController.cursorImages.Length; i++)
        {
            cursorController.cursorImages[i] = new Texture2D(32, 32);
        }
        gameManagerObject.AddComponent<TrackpadWindowRules>();
        gameManagerObject.AddComponent<MouseWindowRules>();
        gameManagerObject.AddComponent<ControlHeaderState>();

        GameObject appStore = Child(scene, "AppStore", Vector3.zero);
        // QueueHttpController finds HttpRequestNode with FindFirstObjectByType, so the node need
        // not share its object.
        appStore.AddComponent<HttpRequestNode>();
        WebSocketClient webSocketClient = appStore.AddComponent<WebSocketClient>();
        webSocketClient.gameManager = gameManager;
        appStore.AddComponent<InitHttp>()._webSocketClient = webSocketClient;
        appStore.AddComponent<CleanupManager>();

        GameObject persistency = Child(scene, "Persistency", Vector3.zero);
        // PersistencyManager fetches its two partners with GetComponent in Awake, so all three
        // must share this object. The order they are added in does not matter, since Awake runs
        // only at activation.
        persistency.AddComponent<PersistencyManager>();
        persistency.AddComponent<LoadWindowController>();
        persistency.AddComponent<QueueHttpController>();

        // SetButtons parents each app button to this object.
        Child(scene, "ContainerApps", Vector3.zero).AddComponent<ContainerAppsController>();

        CreatePortal(workspace, linkedWorkspace);
        // Activation wakes every active descendant; the window prefab stays asleep because its own
        // active flag was cleared.
        scene.SetActive(true);
    }

    /// <summary>
    /// SetParent with false keeps local values, so localPosition is relative to the parent. For
    /// example, the Portal at (0, 20, 300) under Workspace 1 ends up at world (0, 20, 300).
    /// </summary>
    static GameObject Child(GameObject parent, string name, Vector3 localPosition)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>
    /// The floor gets a 1000 by 1 by 1000 collider but no mesh or renderer.
    /// </summary>
    static GameObject CreateWorkspace(GameObject scene, string name, Vector3 position)
    {
        GameObject workspace = Child(scene, name, position);
        workspace.tag = "Workspace";
        GameObject floor = Child(workspace, "Floor", Vector3.zero);
        floor.tag = "Ground";
        floor.AddComponent<BoxCollider>().size = new Vector3(1000, 1, 1000);
        workspace.AddComponent<WorkspaceEntity>().floor = floor;
        return workspace;
    }

    /// <summary>
    /// Zooming in through the enter collider lands at the linked workspace's receiver; zooming out
    /// through the exit collider there comes back in front of the portal.
    /// </summary>
    static void CreatePortal(GameObject workspace, GameObject linkedWorkspace)
    {
        // The portal stands 300 ahead of Workspace 1's origin at the player's height of 20. The
        // receiver puts the camera at world (3000, 20, 0), the same height in Workspace 2.
        GameObject portal = Child(workspace, "Portal", new Vector3(0, 20, 300));
        PortalEntity portalEntity = portal.AddComponent<PortalEntity>();
        portalEntity.portalWorkspace = linkedWorkspace;
        portalEntity.previousWorkspace = workspace;
        portalEntity.portalRenderer = Child(portal, "Surface", Vector3.zero).AddComponent<MeshRenderer>();
        GameObject receiver = Child(linkedWorkspace, "Receiver", new Vector3(0, 20, 0));
        GameObject returnPoint = Child(workspace, "Return", new Vector3(0, 20, 250));

        // The portal camera starts at the receiver. If PortalCamera had no private instance field
        // named portalEntity, GetField would return null and the SetValue call below would throw.
        GameObject portalCameraObject = Child(linkedWorkspace, "Portal Camera", new Vector3(0, 20, 0));
        portalEntity.portalCamera = portalCameraObject.AddComponent<Camera>();
        PortalCamera portalCamera = portalCameraObject.AddComponent<PortalCamera>();
        portalCamera.portal = receiver.transform;
        portalCamera.otherPortal = portal.transform;
        // A private serialized field, which in the editor the inspector sets.
        typeof(PortalCamera).GetField("portalEntity", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(portalCamera, portalEntity);

        // The up axis points back along the crossing, so the crossing side gives a negative dot.
        portalEntity.portalEnterCollider = CreatePortalCollider(portal, "Enter", Vector3.zero, Quaternion.Euler(-90, 0, 0), portalEntity, receiver);
        // The exit is turned the other way, with its up axis along +z, so moving back toward -z
        // through it gives the negative dot. It sits 20 behind the receiver and leads to the
        // return point at z 250 in Workspace 1.
        portalEntity.portalExitCollider = CreatePortalCollider(linkedWorkspace, "Exit", new Vector3(0, 20, -20), Quaternion.Euler(90, 0, 0), portalEntity, returnPoint);
        portal.AddComponent<PortalTextureSetup>();
    }

    /// <summary>
    /// Physics.Raycast with the default mask skips the Ignore Raycast layer. Because triggers are
    /// hit by default, this layer keeps these large boxes from blocking the border hover in
    /// WindowResizing. The rotation is set in world space, which equals local here because no
    /// parent is rotated.
    /// </summary>
    static GameObject CreatePortalCollider(GameObject parent, string name, Vector3 localPosition, Quaternion rotation, PortalEntity portalEntity, GameObject receiver)
    {
        GameObject portalCollider = Child(parent, name, localPosition);
        portalCollider.transform.rotation = rotation;
        portalCollider.layer = LayerMask.NameToLayer("Ignore Raycast");
        BoxCollider box = portalCollider.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(200, 200, 10);
        PortalTeleporter teleporter = portalCollider.AddComponent<PortalTeleporter>();
        teleporter.portalEntity = portalEntity;
        teleporter.reciever = receiver.transform;
        return portalCollider;
    }

    /// <summary>
    /// The window prefab, kept inactive so that only its copies wake: a 16 by 9 body with the web
    /// view, the header above it with the title and the three control buttons, eight borders
    /// around both, and a canvas.
    /// </summary>
    static GameObject CreateWindowPrefab(GameObject scene)
    {
        GameObject window = Child(scene, "Window", Vector3.zero);
        // The flag is cleared before any component is added, so WindowEntity and the others never
        // wake on the prefab itself; only the copies that InstantiateWindowController activates
        // do.
        window.SetActive(false);
        window.tag = "Window";
        window.AddComponent<Rigidbody>();
        BoxCollider body = window.AddComponent<BoxCollider>();
        // The body box spans z 0 to 0.1, just behind the front plane, and its 16 by 9 matches the
        // web view's scale.
        body.center = new Vector3(0, 0, 0.05f);
        body.size = new Vector3(16, 9, 0.1f);
        WindowEntity windowEntity = window.AddComponent<WindowEntity>();

        // At y 5 the 1-unit header spans 4.5 to 5.5, resting on the body's top edge at 4.5.
        GameObject header = Child(window, "Header", new Vector3(0, 5, 0));
        header.tag = "Header";
        header.layer = LayerMask.NameToLayer("Header");
        windowEntity.headerCollider = header.AddComponent<BoxCollider>();
        windowEntity.headerCollider.size = new Vector3(16, 1, 0.1f);
        windowEntity.headerEntity = header.AddComponent<HeaderEntity>();
        windowEntity.headerEntity.title = Child(header, "Title", new Vector3(-2, 0, 0)).AddComponent<TMP_InputField>();

        // The 3-wide control strip spans x 5 to 8, the right end of the 16-wide header, and sits
        // 0.05 toward -z, the side the camera starts on.
        GameObject controls = Child(header, "Controls", new Vector3(6.5f, 0, -0.05f));
        controls.layer = LayerMask.NameToLayer("ControlWindow");
        controls.AddComponent<BoxCollider>().size = new Vector3(3, 1, 0.1f);
        ControlWindow controlWindow = controls.AddComponent<ControlWindow>();
        ControlWindowUi controlWindowUi = controls.AddComponent<ControlWindowUi>();
        controlWindowUi.defaultIcon = BlankSprite();
        controlWindowUi.hoveredIcons = new List<Sprite>();
        controlWindowUi.selectedIcons = new List<Sprite>();
        // One button is made per ActionButton value, at header x 5.5, 6.5 and 7.5. The icons for
        // button i are added in the same pass, so hoveredIcons[i] and selectedIcons[i] line up
        // with it.
        for (int i = 0; i < 3; i++)
        {
            GameObject button = Child(controls, ((ActionButton)i).ToString(), new Vector3(i - 1, 0, 0));
            button.AddComponent<Image>().sprite = controlWindowUi.defaultIcon;
            button.AddComponent<Button>();
            controlWindowUi.hoveredIcons.Add(BlankSprite());
            controlWindowUi.selectedIcons.Add(BlankSprite());
        }
        // These cross-links are set once on the prefab; Instantiate remaps them to each copy's own
        // objects.
        controlWindow.windowEntity = windowEntity;
        windowEntity.controlWindow = controlWindow;
        windowEntity.headerEntity.controlWindow = controlWindow;

        windowEntity.bodyPanel = Child(window, "Body", Vector3.zero);
        GameObject webView = Child(windowEntity.bodyPanel, "WebView", Vector3.zero);
        webView.layer = LayerMask.NameToLayer("Webview");
        webView.transform.localScale = new Vector3(16, 9, 1);
        webView.AddComponent<WebViewPrefab>();
        windowEntity.webviewController = webView.AddComponent<WebviewController>();
        windowEntity.canvas = Child(window, "Canvas", Vector3.zero).AddComponent<Canvas>();

        // Each border sits just outside the body and header, on the side its direction names.
        windowEntity.borders = new GameObject[BorderHelper.sideDirections.Count];
        // Borders sit at x ±8.25, half the body's 16 plus half the 0.5 border. Their y is 5.75
        // above the header top at 5.5, -4.75 below the body bottom at -4.5, or 0.5, the middle of
        // the 10 units the side borders cover. WindowResizing takes the hit collider's parent as
        // the window and passes the collider's name to BorderHelper.GetBorder, so each border must
        // be a direct child named after its Border.
        int index = 0;
        foreach (var (border, direction) in BorderHelper.sideDirections)
        {
            float y = direction.y > 0 ? 5.75f : direction.y < 0 ? -4.75f : 0.5f;
            GameObject borderObject = Child(window, border.ToString(), new Vector3(direction.x * 8.25f, y, 0));
            borderObject.AddComponent<BoxCollider>().size = new Vector3(direction.x == 0 ? 16 : 0.5f, direction.y == 0 ? 10 : 0.5f, 0.1f);
            windowEntity.borders[index++] = borderObject;
        }
        return window;
    }

    static Sprite BlankSprite()
    {
        // Each call makes its own 32 by 32 texture; at Sprite.Create's default of 100 pixels per
        // unit, the sprite is 0.32 units wide.
        return Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
    }
}
