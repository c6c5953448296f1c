// The stand-in Unity player for this game: sets up the scenes in code and runs the frame loop on commands read from standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using uFrame.Kernel;

public static class Program
{
    public static int Main(string[] args)
    {
        int width = 1024, height = 768;
        // The loop stops one short of the end so every flag read has a value after it. For
        // example, "-screen-width 800 -screen-height 600" gives 800×600, and a flag given last
        // with nothing after it is ignored.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "-screen-width") int.TryParse(args[i + 1], out width);
            if (args[i] == "-screen-height") int.TryParse(args[i + 1], out height);
        }
        Player.SetScreen(width, height);
        Scenes.Register();
        // The splash scene is loaded before any input is read, so the first command already meets
        // a built scene.
        Run("scene splash");
        string line;
        // QuitRequested is checked before each read, so a command that asks to quit ends the
        // session without consuming another line. End of input also ends it.
        while (!Player.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // Run returns false only for "quit". Every other line, failing ones included, keeps
            // the loop going.
            if (!Run(line.Trim()))
            {
                break;
            }
        }
        return 0;
    }

    // Runs one command line; false on quit.
    public static bool Run(string line)
    {
        // Blank lines and lines starting with # are comments in the command stream and do nothing.
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return true;
        }
        // The split is at the first space only, so the argument keeps its inner spaces. For
        // example, "type Canvas/name Anna Maria" gives cmd "type" and arg "Canvas/name Anna
        // Maria".
        var parts = line.Split(new[] { ' ' }, 2);
        var cmd = parts[0];
        var arg = parts.Length > 1 ? parts[1].Trim() : "";
        try
        {
            switch (cmd)
            {
                case "quit":
                    return false;
                case "scene":
                    SceneManagerLoad(arg);
                    return true;
                case "wait":
                    // Seconds are parsed with the invariant culture, so "wait 1.5" means one and a
                    // half seconds on any system locale.
                    Player.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                    return true;
                case "frames":
                    // Frames are counted down and stop early once a frame requests quit. A count
                    // of zero or less runs no frame.
                    for (int i = int.Parse(arg); i > 0 && !Player.QuitRequested; i--)
                    {
                        Player.Frame();
                    }
                    return true;
                case "click":
                case "rclick":
                    // "click" presses button 0 and "rclick" presses button 1; both go through the
                    // same hover, press and frame sequence.
                    Click(Target(arg), cmd == "click" ? 0 : 1);
                    return true;
                case "hover":
                    Hover(Target(arg));
                    // A frame runs after the pointer moves, so the game sees the new hover before
                    // the next command.
                    Player.Frame();
                    return true;
                case "key":
                    // Key names are matched ignoring case, so "key escape" gives KeyCode.Escape.
                    // An unknown name throws ArgumentException, which is reported below.
                    Player.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                    Player.Frame();
                    return true;
                case "type":
                    // The argument is an object path, then the text. With no text the field is set
                    // to empty, and no frame runs afterwards.
                    var split = arg.Split(new[] { ' ' }, 2);
                    Target(split[0]).GetComponent<InputField>().text = split.Length > 1 ? split[1] : "";
                    return true;
                case "dump":
                    Dump(Target(arg));
                    return true;
                case "trace":
                    // "trace on" installs a handler that prints every kernel event through
                    // Describe. Any other argument sets the handler to null and stops tracing.
                    uFrameKernel.Trace = arg == "on" ? (Action<object>)(e => Console.WriteLine("event " + Describe(e))) : null;
                    return true;
                case "console":
                    WBConsole.Execute(arg);
                    Player.Frame();
                    return true;
            }
            // Unknown commands fall out of the switch to this message, and Run still returns true
            // so the session continues.
            Console.WriteLine("error: unknown command '" + cmd + "'");
        }
        catch (ArgumentException e)
        {
            // Bad paths from Target and bad key names arrive here as ArgumentException. A
            // non-numeric number arrives as FormatException, in the next handler. Both print a
            // lowercase "error:".
            Console.WriteLine("error: " + e.Message);
        }
        catch (FormatException e)
        {
            Console.WriteLine("error: " + e.Message);
        }
        catch (Exception e)
        {
            // Any other exception prints its type name. For example, an int.Parse value too large
            // for int raises OverflowException and ends up here.
            Console.WriteLine("Error: " + e.GetType().Name + ": " + e.Message);
        }
        return true;
    }

    static void SceneManagerLoad(string name)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(name);
        // One frame runs right after the load, so the next command meets the new scene after its
        // first frame.
        Player.Frame();
    }

    static GameObject Target(string path)
    {
        var go = Player.Find(path);
        if (go == null)
        {
            // A missing object becomes ArgumentException, which Run prints as "error: no object at
            // '…'" without ending the session.
            throw new ArgumentException("no object at '" + path + "'");
        }
        return go;
    }

    static bool IsUI(GameObject go)
    {
        // An object counts as UI when it has a RectTransform; Hover and Click pick their path by
        // this test.
        return go.GetComponent<RectTransform>() != null;
    }

    static void Hover(GameObject go)
    {
        if (IsUI(go))
        {
            // An overlay canvas's objects stand at their screen position.
            Player.MousePosition = go.transform.position;
            EventSystem.Hover(go);
            return;
        }
        // Any UI hover is cleared first, so a panel hovered earlier no longer holds the pointer.
        // The world position is then projected to the screen through Camera.main.
        EventSystem.Hover(null);
        Player.MousePosition = Camera.main.WorldToScreenPoint(go.transform.position);
    }

    // The button goes down for a frame; a UI object gets its click as it comes up, as in Unity.
    static void Click(GameObject go, int button)
    {
        // Hover runs first so the press lands at the target's screen position. World objects get
        // only the press and the frame; UI objects also get an EventSystem click.
        Hover(go);
        Player.Press(button);
        Player.Frame();
        if (IsUI(go))
        {
            EventSystem.Click(go, button);
        }
    }

    static void Dump(GameObject go)
    {
        // Prints the name, whether the object is active in the hierarchy, and its direct
        // children's names, then one Describe line per component.
        Console.WriteLine(go.name + (go.activeInHierarchy ? " (active)" : " (inactive)") + " children: " +
            string.Join(", ", Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).name).ToArray()));
        foreach (var c in go.GetComponents<Component>())
        {
            Console.WriteLine("  " + Describe(c));
        }
    }

    /// <summary>
    /// Members declared on these engine base types are left out of Describe, so only the game's own
    /// fields and properties are listed.
    /// </summary>
    static readonly Type[] Engine = { typeof(UnityEngine.Object), typeof(Component), typeof(MonoBehaviour) };

    // A component or event with its public fields and properties, as the inspector would show them.
    static string Describe(object o)
    {
        var type = o.GetType();
        // Public instance fields come first, then properties. Indexers, which need arguments, and
        // engine-declared members are skipped. Each value goes through Show.
        var members = type.GetFields(BindingFlags.Public | BindingFlags.Instance)
            .Where(f => Array.IndexOf(Engine, f.DeclaringType) < 0)
            .Select(f => f.Name + "=" + Show(() => f.GetValue(o)))
            .Concat(type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && Array.IndexOf(Engine, p.DeclaringType) < 0)
                .Select(p => p.Name + "=" + Show(() => p.GetValue(o, null))));
        return type.Name + " { " + string.Join(", ", members.ToArray()) + " }";
    }

    static string Show(Func<object> get)
    {
        // Each value is read inside the try, so a throwing getter shows as <ExceptionName> and the
        // rest of the dump still prints.
        try
        {
            var v = get();
            // Material is tested before the general UnityEngine.Object branch it would otherwise
            // fall into, so it shows its ToString text rather than only its name.
            if (v is Material)
            {
                return v.ToString();
            }
            if (v is UnityEngine.Object)
            {
                // The cast to bool uses Unity's object test, so a destroyed object prints "null"
                // even though the reference is still set.
                return ((UnityEngine.Object)v) ? ((UnityEngine.Object)v).name : "null";
            }
            if (v is System.Collections.IEnumerable && !(v is string))
            {
                // Collections other than strings show at most their first 20 items, each formatted
                // by Show in turn.
                return "[" + string.Join(", ", ((System.Collections.IEnumerable)v).Cast<object>().Take(20).Select(x => Show(() => x)).ToArray()) + "]";
            }
            // The invariant culture keeps decimals written with a dot whatever the system locale.
            return v == null ? "null" : Convert.ToString(v, CultureInfo.InvariantCulture);
        }
        catch (Exception e)
        {
            return "<" + e.GetType().Name + ">";
        }
    }
}
