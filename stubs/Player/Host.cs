// The start (stand-in for the Unity player): loads a scene, steps frames on the simulated clock and
// performs the host's steps: tap (call a component's handler by name), type (set the text of a
// component's UIInput field on the touch keyboard or its UILabel field), key (press a key for one frame), console (run an action or set a
// switch), alert (press a button of the native alert on screen), wait (let seconds pass).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    public const int StepTimeoutFrames = 30 * 60;
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

    /// <summary>Every log line of the game since the start.</summary>
    public static readonly List<string> Log = new List<string>();
    public static bool Echo;
    static bool listening;

    /// <summary>A new start of the player on the scene; with none, an empty world.</summary>
    public static void Start(string scene = "IntroScene")
    {
        Assembly.Load("Game");
        Engine.Reset();
        Log.Clear();
        if (!listening)
        {
            listening = true;
            Application.logMessageReceived += (message, trace, type) =>
            {
                var line = type == LogType.Log ? message : type + ": " + message;
                lock (Log) Log.Add(line);
                if (Echo) Console.WriteLine(line);
            };
        }
        if (scene != null) SceneManager.Open(scene);
    }

    /// <summary>Plays one frame, then lets work that is out on other threads (HTTP) come back first.</summary>
    public static void Frame()
    {
        Engine.Step();
        var until = DateTime.UtcNow.AddSeconds(15);
        while (Engine.Busy > 0 && DateTime.UtcNow < until) Thread.Sleep(1);
    }

    /// <summary>Plays frames, fewer if the game quits.</summary>
    public static void Frames(int count) { for (int i = 0; i < count && !Application.quitRequested; i++) Frame(); }

    /// <summary>Plays frames until the condition holds; false if it never did.</summary>
    public static bool Until(Func<bool> condition, int maxFrames = StepTimeoutFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            Frame();
        }
        return condition();
    }

    public static Type ComponentType(string name)
    {
        return Engine.ComponentType(name) ?? throw new ArgumentException("no component named " + name);
    }

    /// <summary>The first active, enabled component of that type name ("Name[n]": the n-th, from 0, in the order made),
    /// waiting frames until there is one.</summary>
    public static Component Find(string typeName)
    {
        var bracket = typeName.IndexOf('[');
        var nth = bracket < 0 ? 0 : int.Parse(typeName.Substring(bracket + 1).TrimEnd(']'));
        var type = ComponentType(bracket < 0 ? typeName : typeName.Substring(0, bracket));
        Component found = null;
        if (!Until(() => (found = UnityEngine.Object.FindObjectsOfType(type).Cast<Component>()
                .Where(c => !(c is Behaviour b) || b.enabled).ElementAtOrDefault(nth)) != null))
            throw new TimeoutException(typeName + " never came on screen");
        return found;
    }

    /// <summary>Performs one step: "tap:Component.Method", "type:Component.field=text", "key:Escape", "console:Action", "console:Switch=value", "alert:Button", "server:stop|start", "swipe:Left|Right", "pinch:scale", "wait:seconds".</summary>
    public static void Do(string step)
    {
        var colon = step.IndexOf(':');
        var verb = colon < 0 ? step : step.Substring(0, colon);
        var arg = colon < 0 ? "" : step.Substring(colon + 1);
        switch (verb)
        {
            case "tap": Tap(arg); break;
            case "type": TypeText(arg); break;
            case "key":
                var key = (KeyCode)Enum.Parse(typeof(KeyCode), arg);
                Input.Press(key);
                // A click lands on the screen: NGUI's event camera sends it out on the UI Root.
                if (key >= KeyCode.Mouse0) Click(GameObject.Find("UI Root"));
                Frame();
                break;
            case "server":
                if (arg == "stop") NovelServer.GameServer.Stop(); else NovelServer.GameServer.Start();
                Frame();
                break;
            case "console" when arg.Contains('='):
                if (!LunarConsolePlugin.LunarConsole.SetVariable(arg.Split('=')[0], arg.Split('=')[1])) throw new ArgumentException("no console switch " + arg);
                break;
            case "console":
                if (!Until(() => LunarConsolePlugin.LunarConsole.RunAction(arg))) throw new TimeoutException("console action " + arg + " never came");
                Frame();
                break;
            case "alert":
                PaperPlaneTools.Alert alert = null;
                if (!Until(() => (alert = PaperPlaneTools.Alert.shown.LastOrDefault())?.buttons.Any(b => b.label == arg) == true)) throw new TimeoutException("no alert with a button " + arg + " came on screen");
                alert.Press(arg);
                Frame();
                break;
            case "swipe": TouchKit.Swipe((TKSwipeDirection)Enum.Parse(typeof(TKSwipeDirection), arg)); Frame(); break;
            case "pinch": TouchKit.Pinch(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); Frame(); break;
            case "wait": Frames((int)(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture) * Engine.FrameRate)); break;
            default: throw new ArgumentException("unknown step " + step);
        }
    }

    static void Tap(string target)
    {
        var dot = target.LastIndexOf('.');
        var component = Find(target.Substring(0, dot));
        var name = target.Substring(dot + 1);
        // A toggle's tap names its field too (Handler/field), or its child: NGUI flips it and calls the handler with UIToggle.current on it.
        var slash = name.IndexOf('/');
        var toggle = slash < 0 ? null : (UIToggle)component.GetType().GetField(name.Substring(slash + 1), Members)?.GetValue(component) ?? ChildToggle(component, name.Substring(slash + 1));
        if (toggle != null) { name = name.Substring(0, slash); toggle.value = !toggle.value; }
        var method = component.GetType().GetMethods(Members).FirstOrDefault(m => m.Name == name && m.GetParameters().All(p => p.IsOptional))
            ?? throw new ArgumentException(target + ": no such handler");
        // As NGUI's event camera does for a touch: the generic click goes out before the button's own.
        Click(component.gameObject);
        UIToggle.current = toggle;
        var result = method.Invoke(component, method.GetParameters().Select(p => p.DefaultValue).ToArray());
        UIToggle.current = null;
        if (result is IEnumerator routine && component is MonoBehaviour mb) mb.StartCoroutine(routine);
        Frame();
    }

    /// <summary>NGUI's event camera sends out the generic click on what was touched.</summary>
    static void Click(GameObject touched)
    {
        UICamera.currentCamera = Camera.main;
        UICamera.currentTouch = new UICamera.MouseOrTouch();
        UICamera.onClick?.Invoke(touched);
    }

    /// <summary>The toggle of that name under the component, as its prefab holds it; a placeholder gets one.</summary>
    static UIToggle ChildToggle(Component owner, string name)
    {
        var t = owner.transform.Find(name) ?? new GameObject(name).transform;
        t.SetParent(owner.transform);
        return t.GetComponent<UIToggle>() ?? t.gameObject.AddComponent<UIToggle>();
    }

    static void TypeText(string target)
    {
        var eq = target.IndexOf('=');
        var path = target.Substring(0, eq);
        var text = target.Substring(eq + 1);
        var dot = path.LastIndexOf('.');
        var component = Find(path.Substring(0, dot));
        var field = component.GetType().GetField(path.Substring(dot + 1), Members)
            ?? throw new ArgumentException(path + ": no such field");
        var widget = field.GetValue(component);
        var property = widget.GetType().GetProperty("value") ?? widget.GetType().GetProperty("text");
        // An input is typed into on the touch keyboard, which is up while the text goes in.
        var input = widget is UIInput;
        if (input) { TouchScreenKeyboard.visible = true; Frame(); }
        property.SetValue(widget, text);
        Frame();
        if (input) { TouchScreenKeyboard.visible = false; Frame(); }
    }

    /// <summary>The active scene and the text of every visible label.</summary>
    public static string Screen()
    {
        var lines = new List<string> { "Scene: " + SceneManager.GetActiveScene().name };
        var labels = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("UILabel")).FirstOrDefault(t => t != null);
        var texts = labels?.GetMethod("VisibleTexts", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null) as IEnumerable<string>;
        if (texts != null) lines.AddRange(texts.Select(t => "Label: " + t));
        return string.Join(Environment.NewLine, lines);
    }
}
