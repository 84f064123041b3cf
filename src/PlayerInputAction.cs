using UnityEngine.InputSystem;

/// <summary>
/// The Input System's wrapper of the Player action map: MouseWheel reads the mouse scroll.
/// </summary>
public class PlayerInputAction
{
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable()
    {
        Player.MouseWheel.Enable();
    }

    public void Disable()
    {
        Player.MouseWheel.Disable();
    }

    public class PlayerActions
    {
        public InputAction MouseWheel { get; } = new InputAction("MouseWheel", binding: "<Mouse>/scroll");
    }
}
