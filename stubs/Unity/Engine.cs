// Stand-in for the Unity engine: the frame loop and input delivery that the example host drives, and the
// engine's static services (Input, Time, Screen, Application, Debug, PlayerPrefs, SystemInfo).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using TMPro;
using UnityEngine.UIElements;

namespace UnityEngine
{
    /// <summary>The host's side of the engine: frames, input, keyboard focus and quitting.</summary>
    public static class Engine
    {
        internal static readonly List<Object> destroyQueue = new();
        internal static readonly List<Coroutine> coroutines = new();
        static VisualElement hovered;

        public static bool QuitRequested { get; internal set; }

        /// <summary>The text field or title field that has the keyboard.</summary>
        public static object Focused { get; private set; }

        /// <summary>Start once, Update for running scripts, coroutines, tweens, then the frame's destroys.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var script in Running())
                if (!script.started && script.enabledState)
                {
                    script.started = true;
                    script.Call("Start");
                }
            // Only Start and Update are called each frame; Unity also calls FixedUpdate and
            // LateUpdate.
            foreach (var script in Running())
                if (script.started && script.enabledState)
                    script.Call("Update");
            foreach (var coroutine in coroutines.ToArray())
                if (coroutine.resumeAt <= Time.time && !Step(coroutine))
                    coroutines.Remove(coroutine);
            LeanTween.update();
            while (destroyQueue.Count > 0)
            {
                var obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (obj is GameObject gameObject)
                {
                    gameObject.transform.parentTransform?.children.Remove(gameObject.transform);
                    gameObject.DestroyTree();
                }
                else ((Component)obj).DestroyComponent();
            }
            Input.down.Clear();
            Input.up.Clear();
            Input.keysDown.Clear();
            Input.mouseScrollDelta = Vector2.zero;
        }

        static MonoBehaviour[] Running() =>
            GameObject.all.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>().ToArray();

        /// <summary>Runs a coroutine to its next yield; false once it has ended.</summary>
        internal static bool Step(Coroutine coroutine)
        {
            // A coroutine stops only when its owner is destroyed; Unity also stops an owner's
            // coroutines when its GameObject is deactivated.
            if (coroutine.owner == null) return false;
            try
            {
                if (!coroutine.routine.MoveNext()) return false;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
            // Anything yielded other than WaitForSeconds resumes on the next frame, whereas Unity
            // waits for a yielded Coroutine or nested routine to finish first.
            coroutine.resumeAt = Time.time + (coroutine.routine.Current is WaitForSeconds wait ? wait.seconds : 0);
            return true;
        }

        /// <summary>Destroys every object at once and clears the engine, for a fresh scene in the same process.</summary>
        public static void Reset()
        {
            foreach (var root in GameObject.all.Where(g => g.transform.parentTransform is null).ToArray())
                root.DestroyTree();
            destroyQueue.Clear();
            coroutines.Clear();
            LeanTween.tweens.Clear();
            Focused = hovered = null;
            QuitRequested = false;
            Time.time = 0;
            Input.held.Clear();
        }

        public static void MovePointer(Vector3 screenPosition) => Input.mousePosition = screenPosition;

        /// <summary>A press on the desk takes the keyboard away from the field that had it.</summary>
        public static void Press(int button)
        {
            SetFocus(null);
            Input.held.Add(button);
            Input.down.Add(button);
        }

        public static void Release(int button)
        {
            Input.held.Remove(button);
            Input.up.Add(button);
        }

        public static void Scroll(float delta)
        {
            Input.mouseScrollDelta = new Vector2(0, delta);
            hovered?.SendEvent(new WheelEvent { delta = new Vector3(0, delta, 0) });
        }

        /// <summary>Return ends a title field's edit; a UI element with the keyboard gets a KeyDownEvent.</summary>
        public static void Key(KeyCode key)
        {
            Input.keysDown.Add(key);
            if (Focused is TMP_InputField && key == KeyCode.Return)
                SetFocus(null);
            else if (Focused is VisualElement element)
                element.SendEvent(new KeyDownEvent { keyCode = key });
        }

        /// <summary>Focusing selects all, so the first text typed replaces the field's text.</summary>
        public static void Type(string text)
        {
            if (Focused is TMP_InputField field)
                field.text = field.selectAll ? text : field.text + text;
            else if (Focused is TextField textField)
                textField.value = textField.selectAll ? text : textField.value + text;
            else return;
            SetSelectAll(false);
        }

        /// <summary>
        /// Presses a button, flips a toggle or gives a text field the keyboard, its text selected; nothing while disabled.
        /// </summary>
        public static void Click(VisualElement element)
        {
            if (!element.enabledInHierarchy) return;
            if (element is Toggle toggle) toggle.value = !toggle.value;
            if (element is TextField textField)
            {
                textField.Focus();
                textField.selectAll = true;
            }
            element.SendEvent(new ClickEvent());
            if (element is Button button) button.Click();
        }

        public static void Hover(VisualElement element)
        {
            if (hovered == element) return;
            hovered?.SendEvent(new MouseOutEvent());
            hovered = element;
            hovered?.SendEvent(new MouseOverEvent());
        }

        internal static void SetFocus(object target)
        {
            if (Focused == target) return;
            var previous = Focused as TMP_InputField;
            Focused = target;
            SetSelectAll(true);
            if (previous != null) previous.EndEdit();
        }

        static void SetSelectAll(bool value)
        {
            if (Focused is TMP_InputField field) field.selectAll = value;
            if (Focused is TextField textField) textField.selectAll = value;
        }
    }

    public enum KeyCode
    {
        None = 0, Return = 13, Delete = 127
    }

    public static class Input
    {
        internal static readonly HashSet<int> held = new(), down = new(), up = new();
        internal static readonly HashSet<KeyCode> keysDown = new();
        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static bool GetMouseButton(int button) => held.Contains(button);
        public static bool GetMouseButtonDown(int button) => down.Contains(button);
        public static bool GetMouseButtonUp(int button) => up.Contains(button);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed, unlike Unity, which reports the actual window or screen.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum LogType { Error, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        internal static void Log(string message, string stackTrace, LogType type) =>
            logMessageReceived?.Invoke(message, stackTrace, type);

        /// <summary>Runs OnApplicationQuit on the running scripts and ends the host's loop.</summary>
        public static void Quit()
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            foreach (var script in GameObject.all.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>())
                if (script.enabledState)
                    script.Call("OnApplicationQuit");
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message?.ToString() ?? "Null", "", LogType.Log);
        public static void LogError(object message) => Write(message?.ToString() ?? "Null", "", LogType.Error);
        public static void LogException(Exception e) => Write(e.GetType().Name + ": " + e.Message, e.StackTrace ?? "", LogType.Exception);

        static void Write(string message, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            Application.Log(message, stackTrace, type);
        }
    }

    /// <summary>Kept in PlayerPrefs.json in the working folder, so that a stored login lasts to the next start.</summary>
    public static class PlayerPrefs
    {
        const string FileName = "PlayerPrefs.json";
        static Dictionary<string, string> data;

        static Dictionary<string, string> Data => data ??= File.Exists(FileName)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName))
            : new Dictionary<string, string>();

        public static string GetString(string key, string defaultValue = "") => Data.TryGetValue(key, out var value) ? value : defaultValue;
        /// <summary>
        /// Ints are kept as text, so GetInt also parses a value stored with SetString; Unity keeps
        /// the types apart and returns the default then.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) => int.TryParse(GetString(key, null), out var value) ? value : defaultValue;
        public static void SetInt(string key, int value) => SetString(key, value.ToString());

        /// <summary>
        /// Every change is written to the file at once; Unity keeps changes in memory until
        /// PlayerPrefs.Save or a normal quit.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Data[key] = value;
            Save();
        }

        public static void DeleteAll()
        {
            Data.Clear();
            Save();
        }

        static void Save() => File.WriteAllText(FileName, JsonSerializer.Serialize(Data));
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
    }
}
