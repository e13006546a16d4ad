using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: `dotnet run --project example -- [SceneName] &lt; input.txt` builds the scenes,
/// starts the named one (MainMenuScene by default) and plays the input lines, one command a line.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        string scene = args.Length > 0 && args[0].Length > 0 ? args[0] : "MainMenuScene";

        Scenes.Register();
        SceneManager.sceneLoaded += (loaded, mode) => System.Console.WriteLine("-- scene loaded: " + loaded.name);
        Host.Start(scene);

        string line;
        while (!Host.QuitRequested && (line = System.Console.ReadLine()) != null)
            Run(line.Trim());

        if (Host.QuitRequested)
            System.Console.WriteLine("-- quit");
    }

    private static void Run(string line)
    {
        if (line.Length == 0) return;
        System.Console.WriteLine("> " + line);
        if (line.StartsWith("#")) return;

        string[] words = line.Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries);
        string command = words[0];
        string rest = line.Substring(command.Length).Trim();

        switch (command)
        {
            case "wait":
                if (words.Length == 2 && TryNumber(words[1], out float seconds)) Host.Run(seconds);
                else Say("usage: wait SECONDS");
                break;
            case "press":
                if (words.Length != 2) { Say("usage: press KEY"); break; }
                if (!SetKey(words[1], true)) break;
                Host.Step();
                SetKey(words[1], false);
                break;
            case "hold":
                if (words.Length == 2) SetKey(words[1], true);
                else Say("usage: hold KEY");
                break;
            case "release":
                if (words.Length == 2) SetKey(words[1], false);
                else Say("usage: release KEY");
                break;
            case "look":
                if (words.Length == 3 && TryNumber(words[1], out float dx) && TryNumber(words[2], out float dy))
                {
                    Host.SetMouseDelta(dx, dy);
                    Host.Step();
                }
                else Say("usage: look DX DY");
                break;
            case "click":
                if (rest.Length == 0) Say("usage: click NAME");
                else if (Host.Click(rest)) Host.Step();
                else Say("no active button named " + rest);
                break;
            case "show":
                ScreenPrinter.Show();
                break;
            default:
                Say("unknown command: " + command);
                break;
        }
    }

    /// <summary>Sets a key (or `mouse`, the left button) for the next frame; false for an unknown key.</summary>
    private static bool SetKey(string key, bool down)
    {
        if (key == "mouse")
        {
            Host.SetMouseButton(down);
            return true;
        }
        if (Host.SetKey(key, down)) return true;
        Say("unknown key: " + key);
        return false;
    }

    private static bool TryNumber(string text, out float value)
    {
        return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    private static void Say(string message)
    {
        System.Console.WriteLine("-- " + message);
    }
}
