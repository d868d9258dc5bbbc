// The start: registers the three scenes, loads 01_Playeroom (or the scene named as the argument), runs the
// player loop at 60 frames a second and takes typed commands in place of the keyboard and mouse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Loads the start scene, then reads one command per line until the end of input or quit.
    /// </summary>
    public static void Main(string[] args)
    {
        // UTF-8 output lets the Japanese, Korean and Chinese text shown by look print correctly.
        Console.OutputEncoding = Encoding.UTF8;
        Scenes.RegisterAll();
        SceneManager.LoadSceneNow(args.Length > 0 ? args[0] : "01_Playeroom");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped, and every other line is echoed
            // with "> " before it runs.
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            // quit ends the loop before Execute, so Execute never sees it.
            if (line == "quit") break;
            try
            {
                Execute(line);
            }
            catch (Exception e)
            {
                // Any failure, including an index error from a missing argument, is printed after
                // "! " and the loop goes on.
                Console.WriteLine("! " + e.Message);
            }
        }
        // Reached on quit or at the end of input.
        PlayerPrefs.Save();
    }

    public static void Execute(string line)
    {
        // Runs of spaces count as one separator, and Main never passes an empty line, so w[0]
        // always exists there.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (w[0])
        {
            case "wait":
                Engine.Run(Number(w[1]));
                break;
            case "key":
                // "key Space 0.5" holds Space for 0.5 seconds; without a time the key is held for
                // a single Engine.Step, and in both cases it is released afterwards.
                var key = Enum.Parse<KeyCode>(w[1]);
                Input.SetKey(key, true);
                if (w.Length > 2) Engine.Run(Number(w[2]));
                else Engine.Step();
                Input.SetKey(key, false);
                break;
            case "click":
                // click NAME [S] / click X Y [S]: S 秒押し続ける（省略時は 1 フレーム）
                bool atPoint = float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x);
                int holdAt = atPoint ? 3 : 2;
                Input.mousePosition = atPoint ? new Vector3(x, Number(w[2])) : (Vector3)FindUi(w[1]).rect.center;
                Press(0, w.Length > holdAt ? Number(w[holdAt]) : 0f);
                break;
            case "rightclick":
                // Presses the right button for one step at the current mouse position.
                Press(1);
                break;
            case "call":
                Call(w[1], w[2], w.Skip(3).ToArray());
                break;
            case "look":
                Console.Write(Look());
                break;
            case "editor":
                Engine.EditorRepaint();
                break;
            default:
                throw new ArgumentException($"unknown command '{w[0]}'");
        }
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same under any locale.
    /// </summary>
    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static void Press(int button, float seconds = 0f)
    {
        Input.SetMouseButton(button, true);
        if (seconds > 0f) Engine.Run(seconds);
        else Engine.Step();
        Input.SetMouseButton(button, false);
    }

    /// <summary>
    /// Takes the first object with exactly this name that is active in the hierarchy; inactive
    /// objects with the same name are passed over.
    /// </summary>
    private static GameObject Find(string name) =>
        Engine.SceneObjects().FirstOrDefault(o => o.name == name && o.activeInHierarchy)
        ?? throw new ArgumentException($"no active object '{name}'");

    /// <summary>
    /// The as cast yields null for a plain Transform, which then throws.
    /// </summary>
    private static RectTransform FindUi(string name) =>
        Find(name).transform as RectTransform ?? throw new ArgumentException($"'{name}' is not a UI object");

    // インスペクタで結線した UI イベントのように、コンポーネントの public メソッドを呼ぶ
    public static void Call(string objectName, string target, string[] args)
    {
        // target has the form Type.Method, e.g. ConfigController.SetFullScreen, and the component
        // is matched by its type's simple name.
        string[] parts = target.Split('.');
        var component = Find(objectName).GetComponents<Component>().FirstOrDefault(c => c.GetType().Name == parts[0])
            ?? throw new ArgumentException($"'{objectName}' has no {parts[0]}");
        // Takes the first public instance method of that name whose required parameters number no
        // more than the arguments and whose total is no fewer, so (int a, int b = 0) matches one
        // or two arguments.
        var method = component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .FirstOrDefault(m => m.Name == parts[1] && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
            ?? throw new ArgumentException($"{parts[0]} has no public {parts[1]} for {args.Length} argument(s)");
        // Parameters past the given arguments take their declared default values.
        var values = method.GetParameters().Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        method.Invoke(component, values);
    }

    private static object Convert(string s, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, s);
        // Non-enum types go through ChangeType with invariant culture, so "1.5" becomes 1.5 for a
        // float parameter.
        return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
    }

    // 画面に映るもの: シーン, アクティブなオブジェクトの位置と描くもの
    public static string Look()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"== {SceneManager.GetActiveScene().name}  t={Time.time:F2}s");
        // Only active roots are listed, and children are followed only while they are active
        // themselves, so a hidden panel and everything under it are left out.
        foreach (var root in Engine.SceneObjects().Where(o => o.transform.parent == null && o.activeSelf))
            Describe(root, 0, sb);
        return sb.ToString();
    }

    private static void Describe(GameObject go, int depth, StringBuilder sb)
    {
        var parts = new List<string>();
        // UI objects report their rect, and other objects report their world position.
        if (go.transform is RectTransform rt) parts.Add($"rect({rt.rect.x:F0},{rt.rect.y:F0} {rt.rect.width:F0}x{rt.rect.height:F0})");
        else parts.Add("at " + go.transform.position);
        // Line breaks are escaped so that each object stays on one output line.
        foreach (var text in go.GetComponents<TMP_Text>()) parts.Add($"text \"{text.text.Replace("\n", "\\n")}\" font {text.font?.name}");
        foreach (var image in go.GetComponents<Image>())
            if (image.fillAmount < 1f) parts.Add($"fill {image.fillAmount:F2}");
        foreach (var sprite in go.GetComponents<SpriteRenderer>()) parts.Add("colour " + sprite.color);
        foreach (var group in go.GetComponents<CanvasGroup>()) parts.Add($"alpha {group.alpha:F2}");
        foreach (var mesh in go.GetComponents<MeshRenderer>())
            if (!mesh.enabled) parts.Add("hidden");
        foreach (var skeleton in go.GetComponents<SkeletonAnimation>())
            if (skeleton.valid)
            {
                if (skeleton.Skeleton.Skin != null) parts.Add("skin " + skeleton.Skeleton.Skin.Name);
                // Only tracks 0 to 3 are read.
                for (int track = 0; track < 4; track++)
                {
                    var entry = skeleton.AnimationState.GetCurrent(track);
                    // A looping entry shows (loop), and any other entry shows (done) once it is
                    // complete.
                    if (entry != null) parts.Add($"track{track} {entry.Animation.Name}{(entry.Loop ? " (loop)" : entry.IsComplete ? " (done)" : "")}");
                }
            }
        foreach (var audio in go.GetComponents<AudioSource>())
            if (audio.isPlaying) parts.Add($"plays {audio.clip.name}{(audio.loop ? " (loop)" : "")} vol {audio.volume:F2}");
        // Each depth level adds two spaces of indent.
        sb.AppendLine(new string(' ', depth * 2) + go.name + "  " + string.Join(", ", parts));
        for (int i = 0; i < go.transform.childCount; i++)
            if (go.transform.GetChild(i).gameObject.activeSelf) Describe(go.transform.GetChild(i).gameObject, depth + 1, sb);
    }
}
