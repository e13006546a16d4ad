using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>The `show` command: what is on the screen, as text.</summary>
public static class ScreenPrinter
{
    public static void Show()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"== {SceneManager.GetActiveScene().name}  time {Time.time:0.00} s  timeScale {Time.timeScale:0.##}  cursor {Cursor.lockState}, {(Cursor.visible ? "visible" : "hidden")}");

        sb.AppendLine("texts:");
        foreach (string text in Texts()) sb.AppendLine("  " + text);

        var sounds = new List<string>();
        var counts = new Dictionary<string, int>();
        foreach (AudioSource source in Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None))
        {
            if (!source.isPlaying || source.clip == null) continue;
            string sound = source.clip.name + (source.loop ? " (loop)" : "");
            if (!counts.ContainsKey(sound)) sounds.Add(sound);
            counts[sound] = counts.TryGetValue(sound, out int n) ? n + 1 : 1;
        }
        sb.Append("sounds:");
        if (sounds.Count == 0) sb.Append(" none");
        for (int i = 0; i < sounds.Count; i++)
            sb.Append((i == 0 ? " " : ", ") + sounds[i] + (counts[sounds[i]] > 1 ? " x" + counts[sounds[i]] : ""));
        sb.AppendLine();

        AppendRunData(sb);

        PlayerController player = Object.FindAnyObjectByType<PlayerController>();
        if (player != null)
            sb.AppendLine($"player: at {V(player.transform.position)}, facing {player.transform.eulerAngles.y:0} deg");

        // Objects with a game component (parts under one already listed are left out), and
        // character models walking on their own (the menu's zombie).
        sb.AppendLine("objects:");
        var listed = new HashSet<GameObject>();
        foreach (MonoBehaviour mb in Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None))
        {
            GameObject go = mb.gameObject;
            if (!IsGame(mb) || go.transform is RectTransform || listed.Contains(go) || UnderListed(go, listed)) continue;
            listed.Add(go);
            var names = new List<string>();
            foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true))
                if (c.gameObject == go && IsGame(c)) names.Add(c.GetType().Name);
            sb.AppendLine($"  {go.name} [{string.Join(", ", names)}] at {V(go.transform.position)}");
        }
        foreach (Animator animator in Object.FindObjectsByType<Animator>(FindObjectsSortMode.None))
        {
            GameObject root = animator.transform.root.gameObject;
            if (listed.Contains(root) || UnderListed(animator.gameObject, listed)) continue;
            listed.Add(root);
            sb.AppendLine($"  {root.name} [model] at {V(root.transform.position)}");
        }

        System.Console.Write(sb.ToString());
    }

    /// <summary>Every text on screen, each with its button or object name.</summary>
    public static List<string> Texts()
    {
        var texts = new List<string>();
        foreach (Graphic graphic in Object.FindObjectsByType<Graphic>(FindObjectsSortMode.None))
        {
            string text = graphic is TextMeshProUGUI tmp ? tmp.text : graphic is Text legacy ? legacy.text : null;
            if (string.IsNullOrEmpty(text) || !OnScreen(graphic)) continue;
            Button button = graphic.GetComponentInParent<Button>();
            string where = button != null ? $"[{button.name}{(button.interactable ? "" : ", not interactable")}]" : graphic.name + ":";
            // A label of several lines is shown below its name, one line a row.
            string[] lines = text.TrimEnd().Split('\n');
            if (lines.Length == 1)
            {
                texts.Add($"{where} \"{text}\"");
                continue;
            }
            var entry = new StringBuilder(where);
            foreach (string line in lines)
                entry.Append(line.Trim().Length > 0 ? "\n      " + line.TrimEnd() : "\n");
            texts.Add(entry.ToString());
        }
        return texts;
    }

    private static bool IsGame(MonoBehaviour mb) => mb.GetType().Assembly == typeof(RunData).Assembly;

    private static bool UnderListed(GameObject go, HashSet<GameObject> listed)
    {
        // A pool's objects are listed on their own; other parts go with their owner.
        for (Transform t = go.transform.parent; t != null; t = t.parent)
            if (listed.Contains(t.gameObject) && t.GetComponent<ObjectPooler>() == null) return true;
        return false;
    }

    /// <summary>An active label under a Canvas that no CanvasGroup above has faded to nothing.</summary>
    private static bool OnScreen(Graphic graphic)
    {
        if (!graphic.isActiveAndEnabled || graphic.color.a <= 0f || graphic.GetComponentInParent<Canvas>() == null) return false;
        for (Transform t = graphic.transform; t != null; t = t.parent)
        {
            CanvasGroup group = t.GetComponent<CanvasGroup>();
            if (group != null && group.enabled && group.alpha <= 0f) return false;
        }
        return true;
    }

    /// <summary>The RunData asset's public fields (not its events), a few to a line.</summary>
    private static void AppendRunData(StringBuilder sb)
    {
        RunData data = Scenes.RunData;
        if (data == null) return;
        var fields = new List<string>();
        var snapshot = new List<string>();
        foreach (FieldInfo f in typeof(RunData).GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
            string value = Value(f.GetValue(data));
            if (f.Name.StartsWith("snapshot"))
                snapshot.Add(char.ToLowerInvariant(f.Name[8]) + f.Name.Substring(9) + "=" + value);
            else
                fields.Add(f.Name + "=" + value);
        }
        AppendWrapped(sb, "run:", fields);
        AppendWrapped(sb, "snapshot:", snapshot);
    }

    private static void AppendWrapped(StringBuilder sb, string title, List<string> items)
    {
        var line = new StringBuilder(title);
        foreach (string item in items)
        {
            if (line.Length + item.Length >= 120)
            {
                sb.AppendLine(line.ToString());
                line.Clear().Append("   ");
            }
            line.Append(' ').Append(item);
        }
        sb.AppendLine(line.ToString());
    }

    private static string Value(object value)
    {
        if (value is float f) return f.ToString("0.###");
        if (value is IEnumerable list && !(value is string))
        {
            var items = new List<string>();
            foreach (object item in list) items.Add(item.ToString());
            return "[" + string.Join(",", items) + "]";
        }
        return value?.ToString() ?? "null";
    }

    private static string V(Vector3 v) => $"({v.x:0.00}, {v.y:0.00}, {v.z:0.00})";
}
