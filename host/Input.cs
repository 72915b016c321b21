using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    /// <summary>One input line: what a player does with the mouse and keyboard, done on the scene's objects by name.</summary>
    public static class Input
    {
        public static bool Do(string line, TextWriter output)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Rest(int i) => parts.Length > i ? string.Join(" ", parts.Skip(i)) : "";
            switch (parts[0])
            {
                case "click": Click(Rest(1), output); return true;
                case "type": Type(parts.ElementAtOrDefault(1), Rest(2), output); return true;
                case "slide": Slide(parts.ElementAtOrDefault(1), Rest(2), output); return true;
                case "key": Key(Rest(1), output); return true;
                case "drag": Drag(parts.ElementAtOrDefault(1), Rest(2), output); return true;
                case "wait": Program.Run(float.Parse(Rest(1), CultureInfo.InvariantCulture)); return true;
                case "texts": Texts(output); return true;
                case "quit": return false;
                default: output.WriteLine($"unknown command '{parts[0]}' (click, type, slide, key, drag, wait, texts, quit)"); return true;
            }
        }

        /// <summary>Finds an active object by name, or by a path such as Panel/Button.</summary>
        public static GameObject Find(string name)
            => UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)
                   .FirstOrDefault(t => t.name == name || Path(t).EndsWith("/" + name))?.gameObject;

        static string Path(Transform t) => t.parent == null ? "/" + t.name : Path(t.parent) + "/" + t.name;

        /// <summary>Clicks an object as the pointer would: its click handlers (a Button's onClick), else OnMouseDown.</summary>
        public static bool Click(string name, TextWriter output = null)
        {
            var go = Find(name);
            if (go == null) { output?.WriteLine($"no active object '{name}'"); return false; }
            var handlers = go.GetComponents<IPointerClickHandler>();
            if (go.GetComponent<Selectable>() is Selectable s && !s.IsInteractable()) { output?.WriteLine($"'{name}' is not interactable"); return false; }
            if (handlers.Length == 0)
            {
                foreach (var b in go.GetComponents<MonoBehaviour>()) b.SendMessage("OnMouseDown");
                PressPointer(go);
                return true;
            }
            var data = new PointerEventData(EventSystem.current) { pointerCurrentRaycast = new RaycastResult { gameObject = go, worldPosition = go.transform.position } };
            foreach (var h in handlers) h.OnPointerClick(data);
            return true;
        }

        /// <summary>A mouse press over an object in the world (not UI): the pointer moves to its point on the main camera's
        /// screen and the left button goes down for one frame, or, for a drag, stays down while the pointer moves
        /// <paramref name="dx"/> pixels across a few frames; it is released on the next frame.</summary>
        static bool PressPointer(GameObject go, float dx = 0f)
        {
            var cam = Camera.main;
            var mouse = UnityEngine.InputSystem.Mouse.current;
            if (cam == null || mouse == null || go.transform is RectTransform) return false;
            Vector2 at = cam.WorldToScreenPoint(go.transform.position);
            mouse.position.Set(at);
            mouse.leftButton.isPressed = mouse.leftButton.wasPressedThisFrame = true;
            EngineLoop.Step();
            mouse.leftButton.wasPressedThisFrame = false;
            const int frames = 10;
            for (int i = 1; dx != 0f && i <= frames; i++)
            {
                mouse.position.Set(at + new Vector2(dx * i / frames, 0f));
                EngineLoop.Step();
            }
            mouse.leftButton.isPressed = false;
            return true;
        }

        /// <summary>Drags the mouse from an object in the world <paramref name="dx"/> pixels sideways, then lets go.</summary>
        public static bool Drag(string name, string dx, TextWriter output = null)
        {
            var go = Find(name);
            if (go == null) { output?.WriteLine($"no active object '{name}'"); return false; }
            if (!PressPointer(go, float.Parse(dx, CultureInfo.InvariantCulture))) { output?.WriteLine($"'{name}' is not under the main camera"); return false; }
            return true;
        }

        /// <summary>Presses a key (a KeyCode's name, e.g. F11) for one frame.</summary>
        public static bool Key(string name, TextWriter output = null)
        {
            if (!Enum.TryParse(name, out KeyCode key)) { output?.WriteLine($"unknown key '{name}'"); return false; }
            UnityEngine.Input.Down.Add(key);
            EngineLoop.Step();
            UnityEngine.Input.Down.Remove(key);
            return true;
        }

        public static bool Type(string name, string text, TextWriter output = null)
        {
            var field = Find(name)?.GetComponent<TMP_InputField>();
            if (field == null) { output?.WriteLine($"no input field '{name}'"); return false; }
            field.text = text;
            field.onEndEdit.Invoke(text);
            return true;
        }

        public static bool Slide(string name, string value, TextWriter output = null)
        {
            var slider = Find(name)?.GetComponent<Slider>();
            if (slider == null) { output?.WriteLine($"no slider '{name}'"); return false; }
            slider.value = float.Parse(value, CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>Prints every active text with something in it that is not faded out.</summary>
        public static void Texts(TextWriter output)
        {
            foreach (var t in UnityEngine.Object.FindObjectsByType<TMP_Text>(FindObjectsSortMode.None))
                if (!string.IsNullOrEmpty(t.text) && Visible(t)) output.WriteLine($"  {t.name}: {t.text}");
            foreach (var t in UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None))
                if (!string.IsNullOrEmpty(t.text) && Visible(t)) output.WriteLine($"  {t.name}: {t.text}");
        }

        /// <summary>False when a CanvasGroup on the text or above it is faded out to nothing.</summary>
        static bool Visible(Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<CanvasGroup>() is CanvasGroup g && g.alpha <= 0f) return false;
            return true;
        }
    }
}
