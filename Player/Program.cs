/*
 * Drives the game from standard input. Main reads a data folder and cohort switches from the
 * arguments, registers the scenes and loads Setup. It then handles one command per line until a
 * quit is requested or input ends, echoing each command before acting on it. Touch commands press
 * the mouse for a number of engine frames. The click, scroll and screen commands look up their
 * targets among Engine.Objects at that moment, so they act on whatever the last frames left
 * active.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: does the Unity player's part. It builds the scenes, loads Setup and turns the typed
/// commands (one a line on standard input) into frames, touches and clicks.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        // Arguments are read in pairs, and a lone trailing one is ignored. For example, "--ab
        // Currency,Levels" sets ABTestManager.TestingCurrency and TestingLevels to true by
        // reflection, so each name must match a field once "Testing" is put before it. This
        // happens before Setup or PlayScene is built.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") Application.persistentDataPath = args[i + 1];
            else if (args[i] == "--ab")
                foreach (string name in args[i + 1].Split(',', StringSplitOptions.RemoveEmptyEntries))
                    typeof(ABTestManager).GetField("Testing" + name.Trim()).SetValue(null, true);
        }
        System.IO.Directory.CreateDirectory(Application.persistentDataPath);
        Scenes.Register();
        Engine.LoadScene("Setup");
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // The line splits into at most two words, the command and the rest as its argument:
            // "click Buy" gives command "click" and argument "Buy". Blank lines are skipped
            // without an echo.
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + line.Trim());
            string arg = words.Length > 1 ? words[1].Trim() : "";
            // A missing or non-numeric argument leaves n at 0, so "frames" with no count calls
            // Engine.Frames(0) and "scroll abc" aims at the first skin button.
            int.TryParse(arg, out int n);
            switch (words[0])
            {
                case "frames": Engine.Frames(n); break;
                // "left" and "right" hold a touch at a quarter and at three quarters of the screen
                // width, x 270 or 810 on a 1080-pixel screen, for n frames.
                case "left": Hold(Screen.width * 0.25f, n); break;
                case "right": Hold(Screen.width * 0.75f, n); break;
                case "click": Console.WriteLine(Click(arg) ? "clicked " + arg : "no active button " + arg); break;
                case "scroll": Scroll(n); break;
                case "screen": Console.Write(Describe()); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
        }
        // End of input without a quit command still quits the application.
        if (!Engine.QuitRequested) Application.Quit();
    }

    /// <summary>
    /// The touch sits at mid height, and the button stays down only for the frames run between
    /// press and release.
    /// </summary>
    static void Hold(float x, int frames)
    {
        Input.mousePosition = new Vector3(x, Screen.height / 2f, 0);
        Input.SetMouseButton(0, true);
        Engine.Frames(frames);
        Input.SetMouseButton(0, false);
    }

    /// <summary>Presses the active, interactable button of that object name.</summary>
    public static bool Click(string name)
    {
        // Only objects active in the hierarchy count, and among objects with that name the first
        // with an enabled, interactable Button is pressed. onClick is invoked directly and no
        // frame is run.
        Button b = Engine.Objects.Where(o => o.name == name && o.activeInHierarchy)
            .Select(o => o.GetComponent<Button>()).FirstOrDefault(x => x != null && x.enabled && x.interactable);
        b?.onClick.Invoke();
        return b != null;
    }

    /// <summary>Drags the skin list so that its n-th button sits at the centre of the screen. A drag
    /// takes a frame, so buttons that a click replaced are gone by then.</summary>
    public static void Scroll(int n)
    {
        Engine.Frame();
        HorizontalLayoutGroup list = Engine.Objects.Select(o => o.GetComponent<HorizontalLayoutGroup>()).FirstOrDefault(h => h != null && h.isActiveAndEnabled);
        Transform[] items = list == null ? new Transform[0] : list.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
        if (n < 0 || n >= items.Length)
        {
            Console.WriteLine("no skin button " + n);
            return;
        }
        // SetLayoutHorizontal places the children first, so their localPosition.x values are
        // current before the content is moved.
        list.SetLayoutHorizontal();
        Transform content = list.transform;
        // Moving the content by minus the item's x puts that item at half the screen width. With
        // width 1080 and the item at local x 700, content x becomes 540 - 700 = -160, and the item
        // lands at -160 + 700 = 540.
        content.position = new Vector3(Screen.width / 2f - items[n].localPosition.x, content.position.y, content.position.z);
        Console.WriteLine("scrolled to " + items[n].GetComponent<SkinButton>()?.GetId());
    }

    /// <summary>What the screen shows: each active UI object, then the ball and the skins in use.</summary>
    public static string Describe()
    {
        var s = new StringBuilder();
        s.AppendLine("--- screen at " + Time.time.ToString("F2") + " s, scene " + Engine.SceneName);
        // Only a root object named "Canvas" is walked, and its own line is not printed, only its
        // children's subtrees.
        GameObject canvas = Engine.Objects.FirstOrDefault(o => o.name == "Canvas" && o.transform.parent == null);
        if (canvas != null)
            foreach (Transform t in canvas.transform) DescribeNode(t, "", s);
        PlayerController ball = PlayerController.instance;
        if (ball != null)
        {
            s.AppendLine("ball: position " + ball.transform.position + ", heading " + ball.rotationAngle.ToString("F1")
                + ", next road point " + SplineController.GetNextPoint(ball.transform.position));
            // Road and gate textures come from the first SkinMatController found; with none, those
            // parts print empty.
            SkinMatController mats = Engine.Objects.Select(o => o.GetComponent<SkinMatController>()).FirstOrDefault(m => m != null);
            s.AppendLine("skins: ball " + ChallengeManager.SelectedBall + " (" + ball.playerSphere.GetComponent<MeshRenderer>().sharedMaterial.mainTexture
                + "), road " + ChallengeManager.SelectedRoad + " (" + mats?.materials[0].mainTexture
                + "), gate " + ChallengeManager.SelectedGlass + " (" + mats?.glassMat.mainTexture + ")");
            s.AppendLine("background: " + Camera.main?.backgroundColor);
        }
        return s.ToString();
    }

    static void DescribeNode(Transform t, string path, StringBuilder s)
    {
        // activeSelf is checked, not activeInHierarchy, so an inactive object ends its whole
        // branch and its children never print even when active themselves. Each line starts with
        // the slash-joined path, e.g. GameOverPopup/GameOverTitle "GAME OVER".
        if (!t.gameObject.activeSelf) return;
        path += t.gameObject.name;
        var parts = new StringBuilder(path);
        Text text = t.GetComponent<Text>();
        // Alpha, fill and sprite are appended only when they differ from a plain, fully shown
        // element (alpha or fill below 1, a sprite set), so a bare line means opaque and full.
        if (text != null) parts.Append(" \"" + text.text + "\"" + (text.color.a < 1 ? " alpha " + text.color.a.ToString("F2") : ""));
        Image image = t.GetComponent<Image>();
        if (image != null && image.sprite != null) parts.Append(" sprite " + image.sprite.name);
        if (image != null && image.fillAmount < 1) parts.Append(" fill " + image.fillAmount.ToString("F2"));
        if (image != null && image.color.a < 1) parts.Append(" alpha " + image.color.a.ToString("F2"));
        CanvasGroup group = t.GetComponent<CanvasGroup>();
        if (group != null && group.alpha < 1) parts.Append(" alpha " + group.alpha.ToString("F2"));
        Button button = t.GetComponent<Button>();
        if (button != null) parts.Append(button.interactable ? " [button]" : " [button, disabled]");
        s.AppendLine(parts.ToString());
        foreach (Transform c in t) DescribeNode(c, path + "/", s);
    }
}
