// Stand-in of Unity's cameras, textures, materials, renderers and cursor (UnityEngine). Nothing is
// drawn: the screen is 1920x1080 and cameras are perspective with a 60 degree vertical field of view.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public float fieldOfView { get; set; } = 60;

        /// <summary>
        /// Unlike Unity, this returns the tagged object's camera even when that camera is disabled.
        /// </summary>
        public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = Mathf.Tan(fieldOfView / 2 * Mathf.Deg2Rad), w = Display.main.systemWidth, h = Display.main.systemHeight;
            float x = (pos.x / w * 2 - 1) * tan * w / h, y = (pos.y / h * 2 - 1) * tan;
            return new Ray(transform.position, transform.forward + transform.right * x + transform.up * y);
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        /// <summary>
        /// Does nothing, since no GPU memory is held here, unlike a Unity render texture.
        /// </summary>
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// Rect and pivot are ignored; the sprite keeps only the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        /// <summary>The texture last set; null for the system cursor. For the host, not Unity API.</summary>
        public static Texture2D current { get; private set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) => current = texture;
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new();
        public Texture mainTexture { get; set; }
        public void SetFloat(int id, float value) => floats[id] = value;
        public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0;
    }

    public static class Shader
    {
        static readonly List<string> names = new();
        public static int PropertyToID(string name)
        {
            lock (names)
            {
                if (!names.Contains(name)) names.Add(name);
                return names.IndexOf(name);
            }
        }
    }

    public class Renderer : Component
    {
        Material[] _materials;
        /// <summary>Each renderer has its own copies of its materials, as Unity gives on first access.</summary>
        public Material[] materials { get => _materials ??= new[] { new Material() }; set => _materials = value; }
        public Material material { get => materials[0]; set => materials[0] = value; }
    }

    public class MeshRenderer : Renderer { }

    public enum KeyCode { None, Escape, Space, Return, UpArrow, DownArrow, LeftArrow, RightArrow }

    public static class Input
    {
        public static Vector3 mousePosition => InputSystem.Mouse.current.position.ReadValue();
        public static bool GetKey(KeyCode key) => InputSystem.Keyboard.current.Key(key).isPressed;
    }
}
