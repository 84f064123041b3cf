// Stand-in of the Unity packages the scripts use: the Input System (devices set by the host, edges
// lasting one frame), uGUI (Button, Image), UnityEvents, TextMeshPro's input field, the event
// system's clicks, and UnityWebRequest doing a real HTTP request.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        int changedFrame = -1;
        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => isPressed && changedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => !isPressed && changedFrame == Time.frameCount;

        /// <summary>For the host: the change is seen in the next frame.</summary>
        public void Set(bool pressed)
        {
            if (pressed == isPressed) return;
            isPressed = pressed;
            changedFrame = Time.frameCount + 1;
        }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        Vector2 value;
        public Vector2 ReadValue() => value;
        public void Set(Vector2 v) => value = v;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public class Mouse
    {
        public static Mouse current { get; set; } = new Mouse();
        public Vector2Control position { get; } = new();
        public Vector2Control scroll { get; } = new();
        public ButtonControl leftButton { get; } = new();
        public ButtonControl rightButton { get; } = new();

        /// <summary>Scroll is a delta: it lasts the frame it was set for.</summary>
        internal void EndFrame() => scroll.Set(Vector2.zero);
    }

    public class Keyboard
    {
        readonly Dictionary<KeyCode, KeyControl> keys = new();
        public static Keyboard current { get; set; } = new Keyboard();
        public KeyControl escapeKey => Key(KeyCode.Escape);
        public KeyControl Key(KeyCode code) => keys.TryGetValue(code, out var k) ? k : keys[code] = new KeyControl();
    }

    public class InputAction
    {
        readonly string binding;
        bool enabled;
        public string name { get; }
        public InputAction(string name = null, string binding = null) { this.name = name; this.binding = binding; }
        public void Enable() => enabled = true;
        public void Disable() => enabled = false;

        public T ReadValue<T>() where T : struct
        {
            if (!enabled) return default;
            // Only the mouse scroll and position bindings give a value in this stub, and every
            // other binding reads as default. Unity reads whatever control the binding resolves
            // to.
            object value = binding switch
            {
                "<Mouse>/scroll" => Mouse.current.scroll.ReadValue(),
                "<Mouse>/position" => Mouse.current.position.ReadValue(),
                _ => default(T)
            };
            return (T)value;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new();
        public Image image => GetComponent<Image>();
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TMP_InputField : MonoBehaviour
    {
        public class SubmitEvent : UnityEvent<string> { }
        public string text { get; set; } = "";
        public SubmitEvent onEndEdit { get; } = new();
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>What the event system does for a click on a button or an ended edit; for the host.</summary>
    public static class ExecuteEvents
    {
        /// <summary>
        /// This invokes onClick even on an inactive or non-interactable button. Unity's Button
        /// raises onClick only when it is active and interactable.
        /// </summary>
        public static void Click(GameObject target) => target.GetComponent<UI.Button>().onClick.Invoke();

        public static void EndEdit(GameObject target, string text)
        {
            var field = target.GetComponent<TMPro.TMP_InputField>();
            field.text = text;
            field.onEndEdit.Invoke(text);
        }
    }
}

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] data; }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public class DownloadHandler
    {
        internal byte[] bytes = Array.Empty<byte>();
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation
    {
        volatile bool done;
        public bool isDone { get => done; internal set => done = value; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient client = new();
        readonly string url, method;
        readonly Dictionary<string, string> headers = new();
        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            System.Threading.Interlocked.Increment(ref Host.requestsInFlight);
            Task.Run(async () =>
            {
                try
                {
                    var message = new HttpRequestMessage(new HttpMethod(method), url);
                    if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
                    foreach (var (name, value) in headers)
                    {
                        if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && message.Content != null)
                            message.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(value);
                        else message.Headers.TryAddWithoutValidation(name, value);
                    }
                    HttpResponseMessage response = await client.SendAsync(message);
                    responseCode = (long)response.StatusCode;
                    if (downloadHandler != null) downloadHandler.bytes = await response.Content.ReadAsByteArrayAsync();
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    if (!response.IsSuccessStatusCode) error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = "Cannot connect to destination host: " + e.Message;
                }
                finally
                {
                    operation.isDone = true;
                    System.Threading.Interlocked.Decrement(ref Host.requestsInFlight);
                }
            });
            return operation;
        }

        /// <summary>
        /// This does nothing here. Unity's Dispose releases the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}
