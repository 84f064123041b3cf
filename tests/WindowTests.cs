/*
 * Window tests that open windows through the app button, drive the pointer, keyboard, wheel and
 * trackpad through World's helpers, and check both the scene and what was saved to the workspace
 * state in the store. Saves finish in the background, so saved values are polled through
 * SavedSettings, which returns the last stored entry with the window's guid. Several tests call
 * Start again with resetStore false to check what a fresh scene restores from that saved state.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static World;

public class WindowTests
{
    /// <summary>
    /// The address every window opened from the app button is expected to load.
    /// </summary>
    const string AppUrl = "http://localhost:5710/apps/portfolio-tracker";

    [Fact]
    public void AppButtonOpensNumberedWindowsInCurrentWorkspaceOnAppUrlAndSavesThem()
    {
        GameManager gameManager = Start();
        WindowEntity first = OpenWindow();
        WindowEntity second = OpenWindow();

        // Titles are numbered in opening order, starting at 1.
        Assert.Equal("App 1", first.headerEntity.title.text);
        Assert.Equal("App 2", second.headerEntity.title.text);
        // New windows are parented to the current workspace object.
        Assert.Same(gameManager.workspaceController.currentWorkspace, first.transform.parent.gameObject);
        Assert.Equal(AppUrl, first.webviewController.webViewPrefab.WebView.Url);
        Assert.NotEqual(first.windowSettings.guid, second.windowSettings.guid);
        // The second window's save is awaited by its title.
        RunUntil(() => SavedSettings(gameManager, second)?.GetProperty("title").GetString() == "App 2");
    }

    [Fact]
    public void MousePressOnHeaderDragsWindowKeepingGrabOffsetAndPressElsewhereResetsAndSaves()
    {
        GameManager gameManager = Start();
        WindowEntity window = OpenWindow();
        CameraController camera = gameManager.cameraController;
        // The local z is recorded to check it survives being moved under the Player and back.
        float localZ = window.transform.localPosition.z;
        // One wheel step switches the camera to Mouse input, which the header press below relies
        // on.
        Scroll(1);
        Assert.Equal(InputState.Mouse, camera.inputState);

        // An off-centre grab point, four units left of the header's centre.
        Vector3 grab = window.headerEntity.transform.position + new Vector3(-4, 0, 0);
        PointAt(grab);
        Left(true);
        Assert.Same(window, gameManager.mouseWindowRules.activeWindow);
        Assert.True(window.transform.parent.CompareTag("Player"));
        Assert.Equal(ControlWindowState.Selected, window.controlWindow.controlWindowUi.controlWindowState);
        // The window's offset from the pointer on its own plane, which must stay the same while
        // the pointer moves.
        Vector3 offset = window.transform.position - WindowHelper.GetMouseWorldOnPlane(window.transform.position.z, camera.mainCamera);
        Vector3 cameraTarget = camera.targetPosition;
        float startX = window.transform.position.x;

        // Moving the pointer 3 right and 1 up: after two frames the offset holds, the window has
        // moved over 2 units in x and the camera target has followed to the right.
        PointAt(grab + new Vector3(3, 1, 0));
        Frames(2);
        AssertNear(offset, window.transform.position - WindowHelper.GetMouseWorldOnPlane(window.transform.position.z, camera.mainCamera));
        Assert.True(window.transform.position.x > startX + 2);
        // While dragging, the cursor is the image at index 9.
        Assert.Same(gameManager.cursorController.cursorImages[9], Cursor.current);
        Assert.True(camera.targetPosition.x > cameraTarget.x);
        Left(false);
        Assert.False(gameManager.mouseWindowRules.isDragging);

        // Screen pixel (5, 5) hits no window here, which gives the default cursor.
        Mouse.current.position.Set(new Vector2(5, 5));
        Frames(1);
        Assert.True(gameManager.cursorController.isDefaultCursor);
        Left(true);
        // The press away from the window releases it, and the release is polled because it
        // completes over frames.
        RunUntil(() => gameManager.mouseWindowRules.activeWindow == null);
        Left(false);
        Assert.Same(gameManager.workspaceController.currentWorkspace, window.transform.parent.gameObject);
        // Back in the workspace, the local z matches the value before the drag to 4 decimals.
        Assert.Equal(localZ, window.transform.localPosition.z, 4);
        Assert.Equal(ControlWindowState.Default, window.controlWindow.controlWindowUi.controlWindowState);
        Assert.False(window.webviewController.webViewPrefab.ClickingEnabled);
        // The saved x must equal the final position exactly.
        RunUntil(() => SavedSettings(gameManager, window)?.GetProperty("position")[0].GetSingle() == window.transform.position.x);
    }

    [Fact]
    public void MouseDoubleClickOnHeaderStartsNoDrag()
    {
        GameManager gameManager = Start();
        WindowEntity window = OpenWindow();
        Scroll(1);
        PointAt(window.headerEntity.transform.position + new Vector3(-4, 0, 0));
        Left(true);
        Left(false);
        // Five frames between the two presses are short enough to count as a double click.
        Frames(5);
        Left(true);

        Assert.True(gameManager.mouseWindowRules.isDoubleClick);
        Assert.False(gameManager.mouseWindowRules.isDragging);
    }

    [Fact]
    public void TrackpadPressSelectsWindowBringsItInFrontOfCoveringWindowAndEscapeResetsAndSaves()
    {
        GameManager gameManager = Start();
        WindowEntity back = OpenWindow();
        WindowEntity front = OpenWindow();
        // Both depths are recorded before selection so the offsets below can be checked.
        float backZ = back.transform.position.z, frontZ = front.transform.position.z;

        Select(back);
        Frames(1);
        Assert.Same(back, gameManager.trackpadWindowRules.activeWindow);
        Assert.True(back.transform.parent.CompareTag("Player"));
        Assert.False(back.boxCollider.enabled);
        // If the front window starts at z F, selection moves it to F + 2 and the back window to F
        // - 10.
        Assert.Equal(frontZ + 2, front.transform.position.z, 4);
        // With the back window 12 units in front of the other, its collider is disabled while it
        // is selected.
        Assert.Equal(frontZ - 10, back.transform.position.z, 4);

        // Key holds Escape for one frame and then releases it.
        Key(KeyCode.Escape);
        RunUntil(() => gameManager.trackpadWindowRules.activeWindow == null);
        Assert.Same(gameManager.workspaceController.currentWorkspace, back.transform.parent.gameObject);
        // The collider and the original depth come back only after a delay, so both are polled
        // together.
        RunUntil(() => back.boxCollider.enabled && Mathf.Abs(back.transform.position.z - backZ) < 1e-3f);
        // The saved z equals the depth from before the selection.
        RunUntil(() => SavedSettings(gameManager, back)?.GetProperty("position")[2].GetSingle() == backZ);
    }

    [Fact]
    public void SelectingAnotherWindowPutsTheReleasedWindowBackAtItsOwnDepth()
    {
        Start();
        WindowEntity back = OpenWindow();
        WindowEntity front = OpenWindow();
        float backZ = back.transform.position.z;
        Select(back);
        Frames(1);

        // Between the release's second depth step (0.1 s) and the colliders coming back (0.25 s).
        Select(front);
        Frames(8);
        // The released window must return to its own depth, not to one relative to the newly
        // selected window.
        Assert.Equal(backZ, back.transform.position.z, 3);
    }

    [Fact]
    public void HeaderIconsShowHoverThenDefaultOrSelectedWhileTheWindowIsActive()
    {
        Start();
        WindowEntity window = OpenWindow();
        ControlWindowUi ui = window.controlWindow.controlWindowUi;

        PointAt(window.controlWindow.transform.position);
        Frames(1);
        // Hovering the header shows the hovered sprite; the button at index 1 serves as a sample.
        Assert.Equal(ui.hoveredIcons[1], ui.buttons[1].image.sprite);
        Mouse.current.position.Set(new Vector2(5, 5));
        Frames(1);
        Assert.Equal(ControlWindowState.Default, ui.controlWindowState);
        // Leaving an inactive window's header returns every button to the one default sprite.
        Assert.All(ui.buttons, b => Assert.Same(ui.defaultIcon, b.image.sprite));

        Select(window);
        PointAt(window.controlWindow.transform.position);
        Frames(1);
        // While the window is active, hovering its header still gives the Hovered state.
        Assert.Equal(ControlWindowState.Hovered, ui.controlWindowState);
        Mouse.current.position.Set(new Vector2(5, 5));
        Frames(1);
        // Leaving the active window's header gives selected sprites instead of the default one.
        Assert.Equal(ui.selectedIcons[2], ui.buttons[2].image.sprite);

        // Another window's header, hovered straight after this one and then left, ends with default icons
        // while this one, still active, gets its selected icons back.
        WindowEntity other = OpenWindow();
        ControlWindowUi otherUi = other.controlWindow.controlWindowUi;
        PointAt(window.controlWindow.transform.position);
        Frames(1);
        PointAt(other.controlWindow.transform.position);
        Frames(1);
        // Moving from the active header to the other one makes the other Hovered and puts the
        // active one back to Selected.
        Assert.Equal(ControlWindowState.Hovered, otherUi.controlWindowState);
        Assert.Equal(ControlWindowState.Selected, ui.controlWindowState);
        Mouse.current.position.Set(new Vector2(5, 5));
        Frames(1);
        Assert.Equal(ControlWindowState.Default, otherUi.controlWindowState);
        PointAt(other.controlWindow.transform.position);
        Frames(1);
        PointAt(window.controlWindow.transform.position);
        Frames(1);
        // Hovering the other header again and moving back to the active one leaves the other with
        // default icons.
        Assert.Equal(ControlWindowState.Default, otherUi.controlWindowState);
    }

    [Fact]
    public void FullScreenPutsWindowInFrontOfCameraWhichIgnoresInputAndSecondClickRestores()
    {
        GameManager gameManager = Start();
        WindowEntity window = OpenWindow();
        Vector3 position = window.transform.position;
        Transform player = gameManager.cameraController.transform;
        // The ActionButton value, cast to int, indexes the header's buttons.
        GameObject fullScreen = window.controlWindow.buttons[(int)ActionButton.FullScreen].gameObject;

        Click(fullScreen);
        RunUntil(() => gameManager.controlHeaderState.isFullScreen);
        // Full screen places the window 0.25 below and 9.3 ahead of the camera object, at unit
        // scale, with clicks passed to the web view.
        AssertNear(player.position + new Vector3(0, -0.25f, 9.3f), window.transform.position);
        Assert.Equal(Vector3.one, window.transform.localScale);
        Assert.True(window.webviewController.webViewPrefab.ClickingEnabled);

        Vector3 cameraPosition = player.position;
        // A pan gesture held for five frames must leave the camera exactly where it was.
        SetPanDelta(-50, 0);
        Frames(5);
        SetPanDelta(0, 0);
        Assert.Equal(cameraPosition, player.position);

        Click(fullScreen);
        // Restoring completes over frames, so both the flag and the exact original position are
        // polled.
        RunUntil(() => !gameManager.controlHeaderState.isFullScreen && window.transform.position == position);
        Assert.False(window.webviewController.webViewPrefab.ClickingEnabled);

        // A wheel turn releases the selected window with a save; full screen is entered before that save returns.
        Select(window);
        Scroll(1);
        Click(fullScreen);
        // Thirty frames let the wheel's save return while in full screen; leaving full screen must
        // still work after that.
        Frames(30);
        Click(fullScreen);
        RunUntil(() => !gameManager.controlHeaderState.isFullScreen);
    }

    [Fact]
    public void CloseRemovesWindowSavedClosedUnderDefaultTitleSoNextStartDoesNotRestoreIt()
    {
        GameManager gameManager = Start();
        WindowEntity window = OpenWindow();
        // The window is renamed, yet the assertion below expects its closed entry under the
        // default title App 1.
        EndEdit(window, "Research");

        Click(window.controlWindow.buttons[(int)ActionButton.Close].gameObject);
        Frames(1);
        // The destroyed window compares equal to null.
        Assert.True(window == null);
        RunUntil(() => SavedSettings(gameManager, window) is { } s && !s.GetProperty("isLoaded").GetBoolean());
        Assert.Equal("App 1", SavedSettings(gameManager, window)?.GetProperty("title").GetString());

        // A second start from the same stored state must not recreate a window saved with isLoaded
        // false.
        gameManager = Start(resetStore: false);
        Frames(30);
        Assert.Empty(gameManager.instantiateWindowController.windows);
    }

    [Fact]
    public void RenameSavesANewTitleAndTheSameTitleSendsNothing()
    {
        GameManager gameManager = Start();
        WindowEntity window = OpenWindow();

        EndEdit(window, "Research");
        RunUntil(() => SavedSettings(gameManager, window)?.GetProperty("title").GetString() == "Research");
        // Counts the saves so far, including the one for the first rename.
        int saves = Store.Calls.Count(c => c == "app_update_state");
        EndEdit(window, "Research");
        // The same title again must add no save; 30 frames give a stray save time to appear.
        Frames(30);
        Assert.Equal(saves, Store.Calls.Count(c => c == "app_update_state"));
    }

    [Fact]
    public void WebViewGoingToAnotherAddressSavesIt()
    {
        GameManager gameManager = Start();
        WindowEntity window = OpenWindow();

        // Navigation inside the web view alone, with no UI action, must be saved as the window's
        // url.
        window.webviewController.webViewPrefab.WebView.LoadUrl("http://localhost:5710/apps/portfolio-tracker/holdings");

        RunUntil(() => SavedSettings(gameManager, window)?.GetProperty("url").GetString() == "http://localhost:5710/apps/portfolio-tracker/holdings");

        // A window saved with another resolution keeps it through a navigation.
        lock (Store) SavedWorkspace(gameManager).WindowStates.Single()["settings"]["contentResolution"] = new JsonArray(1280, 720);
        // Starting again without resetting the store restores the window with the edited
        // resolution.
        gameManager = Start(resetStore: false);
        RunUntil(() => gameManager.instantiateWindowController.windows.Count == 1);
        window = gameManager.instantiateWindowController.windows[0];
        // Navigation is issued only once the restored web view exists and two more frames have
        // passed.
        RunUntil(() => window.webviewController.webViewPrefab.WebView != null);
        Frames(2);
        window.webviewController.webViewPrefab.WebView.LoadUrl(AppUrl);
        RunUntil(() => SavedSettings(gameManager, window)?.GetProperty("url").GetString() == AppUrl);
        // The resolution stays the edited one, saved as a compact JSON array.
        Assert.Equal("[1280,720]", SavedSettings(gameManager, window)?.GetProperty("contentResolution").GetRawText());
    }

    [Fact]
    public void DragOnRightBorderWidensWindowWithBorderCursorAndCursorIsDefaultAfterwards()
    {
        GameManager gameManager = Start();
        WindowEntity window = OpenWindow();
        Vector3 position = window.transform.position;
        // The right border is found by its object name.
        Vector3 border = window.borders.First(b => b.name == "Right").transform.position;

        PointAt(border);
        Frames(1);
        // Hovering a border shows the cursor image indexed by that Border value.
        Assert.Same(gameManager.cursorController.cursorImages[(int)Border.Right], Cursor.current);
        Left(true);
        PointAt(border + new Vector3(2, 0, 0));
        Frames(2);
        Left(false);

        // The left edge stays fixed while a drag of 2 units widens the window from 16 to 18 units:
        // x scale becomes 18/16 = 1.125 and the centre moves right by half the drag, 1 unit.
        Assert.Equal(18f / 16f, window.transform.localScale.x, 3);
        Assert.Equal(1f, window.transform.localScale.y, 3);
        Assert.Equal(position.x + 1, window.transform.position.x, 3);
        Mouse.current.position.Set(new Vector2(5, 5));
        Frames(1);
        Assert.True(gameManager.cursorController.isDefaultCursor);
        // The default cursor is shown as a null Cursor.current.
        Assert.Null(Cursor.current);
        // The saved x scale must equal the final one exactly.
        RunUntil(() => SavedSettings(gameManager, window)?.GetProperty("scale")[0].GetSingle() == window.transform.localScale.x);
    }

    [Fact]
    public void WindowsLeftOpenAreRestoredAtNextStart()
    {
        GameManager gameManager = Start();
        WindowEntity first = OpenWindow();
        WindowEntity second = OpenWindow();
        // The scale is set straight on the transform; the restore below expects it to be saved
        // along with the rename's save.
        second.transform.localScale = new Vector3(1.5f, 1.25f, 1);
        EndEdit(second, "Research");
        RunUntil(() => SavedSettings(gameManager, second)?.GetProperty("title").GetString() == "Research");
        // Position, scale and title of both windows, in opening order, as a fresh start must
        // rebuild them.
        var expected = new[] { first, second }.Select(w => (w.transform.position, w.transform.localScale, w.headerEntity.title.text)).ToList();

        gameManager = Start(resetStore: false);
        RunUntil(() => gameManager.instantiateWindowController.windows.Count == 2);
        var restored = gameManager.instantiateWindowController.windows;
        // Restored windows must come back in the same order with equal values.
        Assert.Equal(expected, restored.Select(w => (w.transform.position, w.transform.localScale, w.headerEntity.title.text)));
        Assert.All(restored, w => Assert.Equal(AppUrl, w.windowSettings.url));
    }
}
