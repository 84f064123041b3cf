using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static World;

public class CameraTests
{
    [Fact]
    public void PinchZoomsAlongForwardSetsZoomStateAndStopsBeforeFirstCollider()
    {
        GameManager gameManager = Start();
        CameraController camera = gameManager.cameraController;
        WindowEntity window = OpenWindow();
        float startZ = camera.targetPosition.z;

        SetMagnificationDelta(0.1f);
        Frames(1);
        Assert.Equal(ZoomState.ZoomIn, camera.zoomState);
        // 0.1 × 1000 × 2 / 60 ≈ 3.333 units forward in one frame, checked to three decimals.
        Assert.Equal(startZ + 0.1f * 1000 * 2 / 60, camera.targetPosition.z, 3);

        SetMagnificationDelta(1f);
        Frames(1);
        // A pinch of 1 would move the target about 33.3 units in a frame, so it is held one unit
        // in front of the window, the first collider ahead.
        Assert.Equal(window.transform.position.z - 1, camera.targetPosition.z, 3);

        SetMagnificationDelta(-0.1f);
        Frames(1);
        Assert.Equal(ZoomState.ZoomOut, camera.zoomState);
    }

    [Fact]
    public void MouseWheelSwitchesToMouseModeZoomsWithDecayAndCrossesPortal()
    {
        GameManager gameManager = Start();
        CameraController camera = gameManager.cameraController;
        float startZ = camera.targetPosition.z;

        Scroll(120);
        Assert.Equal(InputState.Mouse, camera.inputState);
        // 120 wheel units give 120 × 2 / 60 = 4 units forward. The remaining scroll velocity must
        // have decayed below 120 without falling under 1.
        Assert.Equal(startZ + 120 * 2 / 60f, camera.targetPosition.z, 3);
        Assert.InRange(camera.scrollVelocity.y, 1, 119);

        // Run under the frame context, so any await inside TeleportTo resumes in a later frame's
        // drain.
        Host.OnFrameThread(() => camera.TeleportTo(new Vector3(0, 20, 285)));
        // Keeps scrolling, up to 20 rounds of five frames each, until x passes 2900, which the
        // test takes as having come out in Workspace 2.
        for (int i = 0; i < 20 && camera.transform.position.x < 2900; i++)
        {
            Scroll(120);
            Frames(5);
        }
        Assert.True(camera.transform.position.x > 2900);
        Assert.Equal("Workspace 2", gameManager.workspaceController.currentWorkspace.name);
    }

    [Fact]
    public void TrackpadPanMovesRightAndUpAndDuringDoubleTapMovesForwardAndBack()
    {
        GameManager gameManager = Start();
        CameraController camera = gameManager.cameraController;
        Vector3 start = camera.rb.position;

        SetPanDelta(-20, 10);
        Frames(1);
        // A pan of (-20, 10) moves the target by (4, 2, 0): x is reversed and both axes are scaled
        // by 0.2.
        AssertNear(start + new Vector3(4, 2, 0), camera.targetPosition);
        SetPanDelta(0, 0);
        Frames(60);

        WindowEntity window = OpenWindow();
        Select(window);
        Frames(5);
        // A second selection five frames after the first makes a double tap.
        Select(window);
        Assert.True(gameManager.trackpadWindowRules.isDoubleTap);
        Vector3 before = camera.rb.position;
        SetPanDelta(0, 10);
        Frames(1);
        // During the double tap the same 0.2 scale goes to depth instead: a pan of 10 in y pulls
        // the target back 2 in z from the body's position.
        AssertNear(before - new Vector3(0, 0, 2), camera.targetPosition);
    }

    [Fact]
    public void RightDragPansAgainstTheDragAndAFastDragLeavesDecayingInertia()
    {
        GameManager gameManager = Start();
        Transform player = gameManager.cameraController.transform;
        float startX = player.position.x;

        Mouse.current.position.Set(new Vector2(900, 500));
        Mouse.current.rightButton.Set(true);
        // The pointer moves right 40 pixels in each of ten frames with the right button held, and
        // the camera must move left, against the drag.
        for (int i = 1; i <= 10; i++)
        {
            Mouse.current.position.Set(new Vector2(900 + i * 40, 500));
            Frames(1);
        }
        Mouse.current.rightButton.Set(false);
        Frames(2);
        float released = player.position.x;
        Assert.True(released < startX);

        Frames(3);
        float early = player.position.x;
        Frames(60);
        float later = player.position.x;
        Frames(1);
        // Inertia keeps the camera moving left after release while slowing down: the three frames
        // just after release cover more distance than a single frame about 60 frames later.
        Assert.True(early < released && later < early);
        Assert.True(released - early > later - player.position.x);
    }

    [Fact]
    public void CameraStaysTenAboveFloorAndAMoveAcrossTheGroundStopsOnIt()
    {
        GameManager gameManager = Start();
        CameraController camera = gameManager.cameraController;

        SetPanDelta(0, -100);
        Frames(1);
        // A downward pan of 100 runs into the ground, so the target stops at y 0.5. After 120
        // frames the body still rests 10 up, to one decimal.
        Assert.Equal(0.5f, camera.targetPosition.y, 3);
        Frames(120);
        SetPanDelta(0, 0);
        Assert.Equal(10f, camera.transform.position.y, 1);
    }

    [Fact]
    public void TouchingWhileMovingAwayLetsCameraThroughAndZoomingOutTurnsColliderBackOn()
    {
        GameManager gameManager = Start();
        CameraController camera = gameManager.cameraController;
        WindowEntity window = OpenWindow();
        var collider = camera.GetComponent<BoxCollider>();

        // Placed half a unit past the window's z, the camera's box touches the window, and within
        // two frames its own collider is off so it can pass through.
        Host.OnFrameThread(() => camera.TeleportTo(window.transform.position + new Vector3(0, 0, 0.5f)));
        Frames(2);
        Assert.False(collider.enabled);

        SetMagnificationDelta(-0.1f);
        Frames(1);
        Assert.True(collider.enabled);
    }

    [Fact]
    public void PortalTakesCameraToLinkedWorkspaceAndBackSavingOffsetAndPortalViewFollows()
    {
        GameManager gameManager = Start();
        CameraController camera = gameManager.cameraController;
        PortalEntity portal = Object.FindFirstObjectByType<PortalEntity>();
        Transform receiver = GameObject.Find("Scene/Workspace 2/Receiver").transform;
        Host.OnFrameThread(() => camera.TeleportTo(new Vector3(0, 20, 285)));

        // Pinches in until the current workspace is the portal's and x passes 2900, then the
        // camera must be within 8 of Workspace 2's receiver.
        Pinch(0.5f, () => gameManager.workspaceController.currentWorkspace == portal.portalWorkspace && camera.transform.position.x > 2900);
        AssertNear(receiver.position, camera.transform.position, 8);

        // Pinching out comes back to within 1 of Workspace 1's Return point, and the portal
        // workspace keeps the offset it saved, with y -20.
        Pinch(-0.5f, () => gameManager.workspaceController.currentWorkspace == portal.previousWorkspace && camera.transform.position.x < 100);
        AssertNear(GameObject.Find("Scene/Workspace 1/Return").transform.position, camera.transform.position, 1);
        Vector3 offset = portal.portalWorkspace.GetComponent<WorkspaceEntity>().lastCameraPosition;
        Assert.Equal(-20, offset.y, 1);

        Frames(1);
        // The portal camera takes the main camera's position relative to the portal, moved to the
        // receiver and less the saved offset.
        AssertNear(receiver.position + Camera.main.transform.position - portal.transform.position - offset, portal.portalCamera.transform.position);
        // The portal renders into the texture its renderer shows, sized like the 1920 by 1080
        // display.
        Assert.Same(portal.portalCamera.targetTexture, portal.portalRenderer.materials[0].mainTexture);
        Assert.Equal((1920, 1080), (portal.portalCamera.targetTexture.width, portal.portalCamera.targetTexture.height));
    }

    /// <summary>Pinches on in one direction, a new value a few frames apart, until done.</summary>
    static void Pinch(float step, System.Func<bool> done)
    {
        for (int i = 1; i <= 20 && !done(); i++)
        {
            // Odd rounds use 1.1 times the step, so for 0.5 the values alternate 0.55, 0.5, 0.55
            // and consecutive deltas differ. There are at most 20 rounds of five frames.
            SetMagnificationDelta(step * (1 + i % 2 * 0.1f));
            Frames(5);
        }
        Assert.True(done());
    }

    [Fact]
    public void ExampleWheelSpinsWithArrowKeysAndDrivesMotionAmountToItsClamp()
    {
        Start(waitForStartup: false);
        var wheel = new GameObject("Wheel");
        var body = wheel.AddComponent<Rigidbody>();
        var renderer = wheel.AddComponent<MeshRenderer>();
        var controller = wheel.AddComponent<ExampleWheelController>();
        controller.acceleration = 1;
        controller.motionVectorRenderer = renderer;
        // PropertyToID gives one id per name, so this reads the float stored under "_MotionAmount"
        // on the renderer's material.
        int motionAmount = Shader.PropertyToID("_MotionAmount");

        Keyboard.current.Key(KeyCode.UpArrow).Set(true);
        // Forty frames make about 33 fixed steps of 0.02 s. The spin on x must pass -25 and the
        // motion amount sits at its 0.25 clamp; 80 frames of down arrow then drive it to -0.25.
        Frames(40);
        Assert.True(body.angularVelocity.x < -25);
        Assert.Equal(0.25f, renderer.material.GetFloat(motionAmount));
        Keyboard.current.Key(KeyCode.UpArrow).Set(false);
        Keyboard.current.Key(KeyCode.DownArrow).Set(true);
        Frames(80);
        Assert.Equal(-0.25f, renderer.material.GetFloat(motionAmount));
    }

    [Fact]
    public void PointerOnActiveWindowsPageStopsTrackpadPluginAndOnAnotherWindowsPageStartsIt()
    {
        Start();
        WindowEntity other = OpenWindow();
        WindowEntity active = OpenWindow();
        Select(active);

        // The active window's centre counts as on its page and stops the trackpad plugin. The
        // point offset by (-7.5, 4) from the other window is taken as on that window's page and
        // starts it.
        PointAt(active.transform.position);
        Frames(1);
        Assert.False(IsTrackpadPluginRunning());
        PointAt(other.transform.position + new Vector3(-7.5f, 4, 0));
        Frames(1);
        Assert.True(IsTrackpadPluginRunning());
    }

    [Fact]
    public void TrackpadGesturesLogsAChangedPinchOnceAndThePanEveryFrame()
    {
        GameManager gameManager = Start(waitForStartup: false);
        gameManager.cameraController.gameObject.AddComponent<TrackpadGestures>();

        SetMagnificationDelta(0.2f);
        SetPanDelta(3, 4);
        Frames(3);
        SetPanDelta(0, 0);

        // The pinch stays at 0.2 for all three frames and is logged once, while the pan is logged
        // in each of the three frames.
        Assert.Single(Logs, l => l == "Pinch Zoom: 0.2");
        Assert.Equal(3, Logs.Count(l => l == "Pan Gesture: (3, 4)"));
    }
}
