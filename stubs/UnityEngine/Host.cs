// Stand-in for the engine's loop and device state (UnityEngine): Time, Input, Screen, Application, Debug, SceneManager.
// `Host` is not engine API: it is the host program's part (running frames, feeding input, resetting for tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();

        // Runs one frame: Start where due, Update, coroutines, LateUpdate, deferred destroys, then clears the frame's keys.
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (var b in Live().Where(b => !b.started).ToArray())
            {
                if (!b.isActiveAndEnabled || b.destroyed) continue;
                b.started = true;
                if (Lifecycle.Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (var b in Live().Where(b => b.started).ToArray())
                if (b.isActiveAndEnabled && !b.destroyed) Lifecycle.Send(b, "Update");
            foreach (var co in coroutines.Where(c => c.startFrame != Time.frameCount).ToArray()) co.Step();
            foreach (var b in Live().Where(b => b.started).ToArray())
                if (b.isActiveAndEnabled && !b.destroyed) Lifecycle.Send(b, "LateUpdate");
            while (destroyQueue.Count > 0)
            {
                var queued = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in queued) Object.DestroyImmediate(o);
            }
            Input.keysUp.Clear();
        }

        public static void RunFrames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) RunFrame(deltaTime);
        }

        private static IEnumerable<MonoBehaviour> Live()
            => GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.enabled);

        // Keeps a hierarchy out of the scene, as a prefab asset: Instantiate puts its clones into the scene.
        public static GameObject MakePrefab(GameObject go)
        {
            go.inScene = false;
            GameObject.scene.Remove(go);
            foreach (Transform child in go.transform) MakePrefab(child.gameObject);
            return go;
        }

        public static void SetKeyUp(KeyCode key) => Input.keysUp.Add(key);
        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;
        public static void SetScreen(int width, int height, float dpi) { Screen.width = width; Screen.height = height; Screen.dpi = dpi; }
        public static void SetSystemLanguage(SystemLanguage language) => Application.systemLanguage = language;

        // Clears the whole engine state, for tests: every object, coroutine, saved pref, loaded resource and setting.
        public static void Reset()
        {
            foreach (var go in GameObject.scene.Where(g => g.transform.parent == null).ToArray()) Object.DestroyImmediate(go);
            GameObject.scene.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            PlayerPrefs.DeleteAll();
            Resources.Unload();
            RenderSettings.ResetState();
            SceneManagement.SceneManager.activeIndex = 0;
            Time.time = Time.deltaTime = 0f;
            Time.frameCount = 0;
            Input.keysUp.Clear();
            Input.mousePosition = Vector3.zero;
            SetScreen(1080, 1920, 326f);
            Application.systemLanguage = SystemLanguage.English;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Escape is the only key in this stub; Unity's KeyCode has one value per key and button.
    /// </summary>
    public enum KeyCode { Escape }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        public static float dpi { get; internal set; } = 326f;
    }

    /// <summary>
    /// Only three languages exist here, while Unity's SystemLanguage lists many more.
    /// </summary>
    public enum SystemLanguage { English, Russian, German }

    public static class Application
    {
        public static SystemLanguage systemLanguage { get; internal set; } = SystemLanguage.English;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        internal static int activeIndex;

        public static Scene GetActiveScene() => new Scene { buildIndex = activeIndex };

        // Unloads at once every object that DontDestroyOnLoad did not keep and makes that index the active scene.
        public static void LoadScene(int sceneBuildIndex)
        {
            // Unity finishes a LoadScene in the next frame; here the old objects are gone and the
            // new index is active before the call returns.
            foreach (var go in GameObject.scene.Where(g => g.transform.parent == null && !g.keptOnLoad).ToArray()) Object.DestroyImmediate(go);
            activeIndex = sceneBuildIndex;
            Debug.Log("Scene " + sceneBuildIndex + " loaded");
        }
    }
}
