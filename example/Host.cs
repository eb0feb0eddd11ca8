// The example host: runs frames of 1/60 s and reads commands, one a line, each followed by a frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

public class Host
{
    public const float FrameTime = 1 / 60f;
    readonly TextWriter output;
    readonly Scene scene;

    /// <summary>Clears the engine, loads the scene anew and runs its first frame, as a launch of the program.</summary>
    public Host(TextWriter output)
    {
        this.output = output;
        Engine.Reset();
        scene = Scene.Load();
        Engine.Frame(FrameTime);
    }

    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);
    static string Format(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
    static string Format(Vector2 value) => "(" + Format(value.x) + ", " + Format(value.y) + ")";

    /// <summary>Runs one command and its frame; false once the program has quit.</summary>
    public bool Execute(string line)
    {
        var words = line.Trim().Split(' ', 2);
        var argument = words.Length > 1 ? words[1] : "";
        var numbers = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (words[0])
        {
            case "move":
                Engine.MovePointer(Camera.main.WorldToScreenPoint(new Vector3(Number(numbers[0]), Number(numbers[1]), 0)));
                break;
            case "down": Engine.Press(int.Parse(argument)); break;
            case "up": Engine.Release(int.Parse(argument)); break;
            case "scroll": Engine.Scroll(Number(argument)); break;
            case "key": Engine.Key(Enum.Parse<KeyCode>(argument)); break;
            case "type": Engine.Type(argument); break;
            case "click":
            case "hover":
                var parts = argument.Split('#');
                var element = Visible(scene.Document.rootVisualElement).Where(e => e.name == parts[0])
                    .ElementAtOrDefault(parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0);
                if (element == null) output.WriteLine("no visible element " + argument);
                else if (words[0] == "click") Engine.Click(element);
                else Engine.Hover(element);
                break;
            case "wait":
                for (var i = 1; i < Math.Round(Number(argument) / FrameTime) && !Engine.QuitRequested; i++)
                    Engine.Frame(FrameTime);
                break;
            case "show": Show(); break;
            case "quit": Application.Quit(); break;
            case "": break;
            default: output.WriteLine("unknown command: " + words[0]); break;
        }
        if (!Engine.QuitRequested) Engine.Frame(FrameTime);
        return !Engine.QuitRequested;
    }

    /// <summary>Runs the commands in turn, and quits at the end of them as at the end of input.</summary>
    public void Run(IEnumerable<string> lines)
    {
        foreach (var line in lines)
            if (!Execute(line)) return;
        Execute("quit");
    }

    static IEnumerable<VisualElement> Visible(VisualElement element) =>
        element.style.display == DisplayStyle.None || element.style.opacity <= 0
            ? Enumerable.Empty<VisualElement>()
            : element.Children().SelectMany(Visible).Prepend(element);

    /// <summary>Prints the visible panels' elements with their texts, and the visible desk items.</summary>
    void Show()
    {
        foreach (var element in Visible(scene.Document.rootVisualElement))
        {
            string text = element switch
            {
                TextElement textElement => textElement.text,
                TextField field => field.value,
                Toggle toggle => toggle.value ? "on" : "off",
                _ => null
            };
            if (text != null)
                output.WriteLine($"{element.GetType().Name} {element.name}: {text}" +
                                 (element.enabledInHierarchy ? "" : " (disabled)") +
                                 (Engine.Focused == element ? " (keyboard)" : ""));
        }
        if (Player.Instance == null || !Player.Instance.gameObject.activeInHierarchy) return;
        var camera = Camera.main;
        output.WriteLine($"camera {Format(camera.transform.position)} size {Format(camera.orthographicSize)}");
        foreach (var item in UnityEngine.Object.FindObjectsOfType<DeskItem>().OrderBy(i => i.Position.x).ThenBy(i => i.Position.y))
        {
            var folder = item as Folder;
            var title = folder != null ? folder.Title : ((Node)item).Title;
            var size = folder != null ? " " + Format(item.Size.x) + "x" + Format(item.Size.y) + (folder.isOpen ? " open" : " closed") : "";
            var field = item.GetComponentInChildren<TMP_InputField>();
            output.WriteLine($"{item.GetType().Name} \"{title}\" {Format(item.Position)}{size} " +
                             item.transform.Find("Sprite").GetComponent<SpriteRenderer>().color +
                             (item.transform.Find("SelectionSprite").GetComponent<SpriteRenderer>().enabled ? " selected" : "") +
                             (field != null && Engine.Focused == (object)field ? " (keyboard)" : ""));
        }
        foreach (var link in UnityEngine.Object.FindObjectsOfType<Link>().Where(l => l.Renderer.enabled))
            output.WriteLine($"Link \"{link.From.Title}\" {Format(link.From.Position)} -> \"{link.To.Title}\" {Format(link.To.Position)}");
        var cursor = UnityEngine.Object.FindObjectsOfType<Cursor>().FirstOrDefault();
        if (cursor != null) output.WriteLine($"cursor {Format(cursor.Position)} {Format(cursor.Size.x)}x{Format(cursor.Size.y)}");
        output.WriteLine("dots " + (UnityEngine.Object.FindObjectsOfType<SpriteRenderer>().Any(r => r.transform.parent?.name == "Dots") ? "on" : "off"));
    }
}
