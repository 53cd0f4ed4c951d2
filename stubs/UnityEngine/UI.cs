// Stand-in for the Unity engine's scene manager and its uGUI, event system, Input System and TextMeshPro packages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> listeners = new List<Action<T0>>();

        public void AddListener(Action<T0> call) { listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var listener in listeners.ToArray()) listener(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Slider : MonoBehaviour
    {
        float current;

        public UnityEvent<float> onValueChanged = new UnityEvent<float>();

        // Kept in 0..1; a change is raised to the listeners.
        public float value
        {
            get => current;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (clamped == current) return;
                current = clamped;
                onValueChanged.Invoke(clamped);
            }
        }
    }

    public class Toggle : MonoBehaviour
    {
        bool on;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (value == on) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        // The live one of the loaded scene.
        public static EventSystem current => FindObjectOfType<EventSystem>();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static string active = "", pending;

        // Raised once a scene is loaded, so that the host builds its objects.
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene { name = active }; }

        // Takes effect at the end of the frame.
        public static void LoadScene(string sceneName) { pending = sceneName; }

        // Destroys every object not under a DontDestroyOnLoad root.
        internal static void EndOfFrame()
        {
            if (pending == null) return;
            foreach (var root in Engine.objects.Where(o => o.transform.parent == null && !o.keep).ToList()) root.Kill();
            active = pending;
            pending = null;
            sceneLoaded?.Invoke(GetActiveScene(), LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            active = "";
            pending = null;
            sceneLoaded = null;
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class KeyControl
    {
        int frame = -1;

        // Reads as pressed during the next frame only.
        public void Press() { frame = Time.frameCount + 1; }

        public bool wasPressedThisFrame => frame == Time.frameCount;
    }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl numpadEnterKey { get; } = new KeyControl();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
