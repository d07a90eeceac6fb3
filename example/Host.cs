/*
 * Runs the game without a screen from a console. A background thread reads standard input into a
 * queue. The main loop takes one queued line at a time and passes it to Execute; when the queue is
 * empty it runs one engine frame instead. Execute finds controls among the active objects by
 * object name, or a button by the text on its label, acts on them, and then runs a frame so the
 * effect is applied. Show walks the object tree from its roots and prints what each visible object
 * displays. When input ends, the loop quits the engine.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The engine's part: starts the scenes, runs the frames and carries out typed commands:
/// click NAME · type NAME TEXT · key KEYCODE · wait SECONDS · show · net on|off · load SCENE · quit.
/// </summary>
public class Host
{
    /// <summary>
    /// Frame sleeps (int)(0.01666… × 1000) = 16 ms, cut down from 16.67, so the loop runs a little
    /// faster than 60 frames a second, less the time each frame's work takes.
    /// </summary>
    const float FrameSeconds = 1f / 60f;

    public static void Main()
    {
        // If the variable is unset, a fixed folder under the system temp directory is used.
        // CreateDirectory does nothing if the folder already exists, so reruns reuse any saved
        // data.
        Application.persistentDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
            ?? Path.Combine(Path.GetTempPath(), "lucky-spin-data");
        Directory.CreateDirectory(Application.persistentDataPath);
        var host = new Host();
        var lines = new BlockingCollection<string>();
        // ReadLine blocks, so reading runs on its own thread and never stalls frames. IsBackground
        // lets the process exit while the thread still waits for input.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // Once input ends, IsCompleted becomes true after the queue drains, and the main loop
            // turns that into a quit.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // Commands typed or piped before the first frame (such as "net off") come first.
        if (lines.TryTake(out string first, 1000)) Console.Write(host.Execute(first));
        // A burst of piped commands runs back to back, one per pass, each followed by its own
        // frame inside Execute. Idle frames only run while nothing is queued.
        while (!Engine.Quitting)
        {
            if (lines.TryTake(out string line)) Console.Write(host.Execute(line));
            else if (lines.IsCompleted) { host.Execute("quit"); break; }
            else host.Frame();
        }
    }

    /// <summary>Starts the game at the Splash scene.</summary>
    public Host()
    {
        // Reset clears objects, prefs and log from any earlier run. SceneBuilder must be set
        // before LoadScene, because LoadScene calls it to build Splash.
        Engine.Reset();
        Engine.SceneBuilder = Scenes.Build;
        Engine.LoadScene("Splash");
    }

    public void Frame()
    {
        Engine.Frame();
        Thread.Sleep((int)(FrameSeconds * 1000));
    }

    void Wait(float seconds)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        // The do-while always runs at least one frame, even for "wait 0". It stops early once the
        // engine is quitting.
        do Frame(); while (DateTime.UtcNow < until && !Engine.Quitting);
    }

    /// <summary>Carries out one command line, then runs a frame; returns what it prints.</summary>
    public string Execute(string line)
    {
        // The split is capped at three parts, so text keeps its inner spaces: "type AccountInput a
        // b" gives ["type", "AccountInput", "a b"].
        string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return "";
        string arg = parts.Length > 1 ? parts[1] : "";
        string result = "";
        switch (parts[0])
        {
            case "click":
                // A lookup by object name wins; only then are buttons matched by label. A bare
                // "click" has arg "", which never equals a null label.
                var button = Find<Button>(arg) ?? Active<Button>().FirstOrDefault(b => b.Label() == arg);
                if (button == null) result = "no button " + arg;
                else if (!button.interactable) result = arg + " is not interactable";
                else button.onClick.Invoke();
                break;
            case "type":
                string text = parts.Length > 2 ? parts[2] : "";
                var input = Find<InputField>(arg);
                // A dropdown takes only an integer index: "type Dropdown 2" sets value 2.
                // Non-numeric text falls through to "no input".
                var dropdown = Find<TMP_Dropdown>(arg);
                if (input != null) input.text = text;
                else if (dropdown != null && int.TryParse(text, out int value)) dropdown.value = value;
                else result = "no input " + arg;
                break;
            case "key":
                // The key shows in Input.GetKeyDown during the next frame only, which Execute runs
                // at its end.
                if (Enum.TryParse(arg, out KeyCode key)) Engine.PressKey(key);
                else result = "no key " + arg;
                break;
            case "wait":
                // Parsing is culture-independent, so "wait 1.5" always means one and a half
                // seconds. A malformed number throws out of Execute. It returns before the
                // trailing Frame because Wait already ran frames.
                Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                return "";
            case "show":
                return Show();
            case "net":
                // Any argument other than "off" makes the network reachable again.
                Application.internetReachability = arg == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "load":
                // The scene change is only queued here; the Frame at the end of Execute carries it
                // out.
                SceneManager.LoadScene(arg);
                break;
            case "quit":
                Engine.Quit();
                return "";
            default:
                result = "unknown command " + parts[0];
                break;
        }
        // One frame lets listeners' coroutines start and queued loads or destroys happen before
        // the next command is read.
        Frame();
        // A newline is added only to non-empty results, so silent commands print nothing at all.
        return result == "" ? "" : result + "\n";
    }

    /// <summary>
    /// Objects come in creation order from all levels of the tree. Inactive ones are skipped.
    /// </summary>
    static System.Collections.Generic.IEnumerable<T> Active<T>() =>
        Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null);

    /// <summary>
    /// Two active objects with the same name resolve to the one created first.
    /// </summary>
    static T Find<T>(string name) where T : Component => Active<T>().FirstOrDefault(c => c.gameObject.name == name);

    /// <summary>Every active object that shows something, in hierarchy order.</summary>
    public static string Show()
    {
        var sb = new StringBuilder();
        // Starting only from roots and recursing means each object prints once, beneath its
        // parent.
        foreach (var root in Engine.Objects.Where(o => o.transform.Parent == null)) Show(root, sb);
        return sb.ToString();
    }

    static void Show(GameObject go, StringBuilder sb)
    {
        // A popup scaled down to nothing shows nothing.
        if (!go.activeInHierarchy || go.transform.localScale.x == 0) return;
        string name = go.name;
        var text = go.GetComponent<Text>();
        var tmp = go.GetComponent<TMP_Text>();
        var input = go.GetComponent<InputField>();
        var button = go.GetComponent<Button>();
        var slider = go.GetComponent<Slider>();
        var dropdown = go.GetComponent<TMP_Dropdown>();
        if (text != null) sb.AppendLine($"{name}: {text.text}");
        if (tmp != null) sb.AppendLine($"{name}: {tmp.text}");
        // A password input prints one asterisk per character, so its length shows but not its
        // content.
        if (input != null)
            sb.AppendLine($"{name} [input {input.contentType}]: " + (input.contentType == InputField.ContentType.Password ? new string('*', input.text.Length) : input.text));
        // ", off" marks a button that is not interactable. The button's sprite name follows it.
        if (button != null) sb.AppendLine($"{name} [button{(button.interactable ? "" : ", off")}] {button.image?.sprite?.name}");
        if (slider != null) sb.AppendLine($"{name} [slider {slider.value:0.00}]");
        if (dropdown != null) sb.AppendLine($"{name} [dropdown {dropdown.value}]");
        var image = go.GetComponent<Image>();
        float turn = go.transform.localEulerAngles.z;
        // A button's image is skipped because the button line already shows its sprite. The z
        // rotation is rounded for display: 44.6 prints as "turned 45°".
        if (image != null && button == null) sb.AppendLine($"{name} [image {image.sprite?.name}]" + (turn == 0 ? "" : $" turned {turn:0}°"));
        // The children are copied to a list before recursing.
        foreach (var child in go.transform.Children.ToList()) Show(child.gameObject, sb);
    }
}

/// <summary>
/// Label returns the text of the first child that has a Text, or null when no child has one.
/// </summary>
static class ButtonText
{
    /// <summary>The text on a button's label, so a user can click a button by what it says.</summary>
    public static string Label(this Button button) =>
        button.transform.Children.Select(c => c.gameObject.GetComponent<Text>()).FirstOrDefault(t => t != null)?.text;
}
