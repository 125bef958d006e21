/*
 * Parses one typed line into words and turns it into simulated input on Engine. Each touch phase
 * goes in through Engine.SetTouches and is used by exactly one Engine.Frame, so a drag or a pinch
 * costs three frames, and a tap costs three because it adds one more. Show reads the live scene
 * and prints it: TurnosManager fields, one private field read by reflection, every stone and stack
 * of each PlayerScript, and the active Destaque cells. What can be tapped is printed in the same
 * "tap name k" form that Tap accepts. Run echoes the line before acting, so the transcript shows
 * each command ahead of its effects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Typed commands, one a line, turned into touches, key presses and frames. Every line goes
/// through Engine.Print.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Runs one command; false on quit.
    /// </summary>
    public static bool Run(string line)
    {
        Engine.Print("> " + line);
        // Empty entries are dropped, so several spaces still separate words, and a blank or
        // all-space line gives no words and is a no-op that keeps the session going.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0)
        {
            return true;
        }

        switch (w[0])
        {
            case "quit":
                return false;
            // The index is optional: "tap X" means the first match (k = 0) and "tap X 1" means the
            // second. A third word that is not an integer falls to the error branch, and a
            // negative one parses but finds nothing in Tap.
            case "tap" when w.Length == 2 || (w.Length == 3 && int.TryParse(w[2], out _)):
                Tap(w[1], w.Length == 3 ? int.Parse(w[2]) : 0);
                break;
            // TryFloat uses the invariant culture without thousands separators, so "1.5" parses on
            // any machine and "1,5" is a bad command.
            case "drag" when w.Length == 3 && TryFloat(w[1], out float dx) && TryFloat(w[2], out float dy):
                Drag(new Vector2(dx, dy));
                break;
            case "pinch" when w.Length == 2 && TryFloat(w[1], out float d):
                Pinch(d);
                break;
            case "back" when w.Length == 1:
                // The key is queued first so that the frame that follows is the one that sees it.
                Engine.PressKey(KeyCode.Escape);
                Engine.Frame();
                break;
            case "ad" when w.Length == 1:
                Ad();
                break;
            case "wait" when w.Length == 2 && TryFloat(w[1], out float s):
                Engine.Run(s);
                break;
            case "show" when w.Length == 1:
                Show();
                break;
            // Unknown verbs, and known verbs with the wrong number or form of arguments, end here
            // because the when guards reject them; the session still continues.
            default:
                Engine.Print("error: bad command: " + line.Trim());
                break;
        }

        return true;
    }

    static bool TryFloat(string s, out float f)
    {
        return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
    }

    /// <summary>
    /// A one-finger tap on the k-th active object so named: Began, then Ended the next frame.
    /// </summary>
    static void Tap(string name, int k)
    {
        // Only active namesakes are counted, in Engine.Objects order, so k is an index among them.
        // AddIfOffered computes k the same way, which is why Show's tap lines can be pasted back
        // in as commands.
        GameObject target = Engine.Objects.Where(o => o.name == name && o.activeInHierarchy).ElementAtOrDefault(k);
        // Camera.main is needed to turn the world position into pixels; without one, the tap is
        // reported like a missing object.
        if (target == null || Camera.main == null)
        {
            Engine.Print("error: no active object " + name + " " + k);
            return;
        }

        // Assigning the screen point to a Vector2 drops its depth and keeps pixel x and y.
        Vector2 p = Camera.main.WorldToScreenPoint(target.transform.position);
        Touches(Finger(0, TouchPhase.Began, p, Vector2.zero));
        // Ended reuses the same pixel with zero delta, so no movement is reported between the two
        // touch frames.
        Touches(Finger(0, TouchPhase.Ended, p, Vector2.zero));
        Engine.Frame();
    }

    static void Drag(Vector2 delta)
    {
        // A drag always starts at the screen centre. For example, "drag 100 -50" on a 1920x1080
        // screen goes from (960, 540) to (1060, 490); the Moved frame reports delta (100, -50) and
        // Ended reports zero.
        Vector2 c = ScreenCentre();
        Touches(Finger(0, TouchPhase.Began, c, Vector2.zero));
        Touches(Finger(0, TouchPhase.Moved, c + delta, delta));
        Touches(Finger(0, TouchPhase.Ended, c + delta, Vector2.zero));
    }

    /// <summary>
    /// Two fingers at least 400 px apart around the centre, their distance changed by d.
    /// </summary>
    static void Pinch(float d)
    {
        Vector2 c = ScreenCentre();
        // Adding |d|/2 to half stops closing fingers from crossing. "pinch -100" starts them 500
        // apart (centre ±250) and ends them 400 apart; "pinch 100" goes from 500 to 600.
        Vector2 half = new Vector2(200 + Mathf.Abs(d) / 2, 0);
        Vector2 move = new Vector2(d / 2, 0);
        Touches(Finger(0, TouchPhase.Began, c - half, Vector2.zero), Finger(1, TouchPhase.Began, c + half, Vector2.zero));
        // Finger 0 moves by -move and finger 1 by +move, so their distance changes by exactly d.
        Touches(Finger(0, TouchPhase.Moved, c - half - move, -move), Finger(1, TouchPhase.Moved, c + half + move, move));
        Touches(Finger(0, TouchPhase.Ended, c - half - move, Vector2.zero), Finger(1, TouchPhase.Ended, c + half + move, Vector2.zero));
    }

    static Vector2 ScreenCentre()
    {
        return new Vector2(Screen.width / 2f, Screen.height / 2f);
    }

    static Touch Finger(int id, TouchPhase phase, Vector2 position, Vector2 delta)
    {
        return new Touch { fingerId = id, phase = phase, position = position, deltaPosition = delta };
    }

    /// <summary>
    /// One frame that sees these touches.
    /// </summary>
    static void Touches(params Touch[] touches)
    {
        // Drag and Pinch add no frame after Ended, whereas Tap does.
        Engine.SetTouches(touches);
        Engine.Frame();
    }

    static void Ad()
    {
        // Only the first Reward_UI in Engine.Objects order is used, and ShowAd is called directly
        // without advancing a frame.
        Reward_UI reward = Engine.Objects.Select(o => o.GetComponent<Reward_UI>()).FirstOrDefault(r => r != null);
        if (reward == null)
        {
            Engine.Print("error: no Reward_UI in the scene");
            return;
        }

        reward.ShowAd();
    }

    /// <summary>
    /// What the screen shows: texts, dice faces, buttons, lit paiol, camera, every stone and stack,
    /// and what can be tapped to move (offered stones, lit cells) as tap commands.
    /// </summary>
    static void Show()
    {
        // GameObject.Find returns active objects only, so a scene without an active GameManager,
        // such as the menu, prints only its name.
        GameObject gameManager = GameObject.Find("GameManager");
        if (gameManager == null)
        {
            Engine.Print("scene " + Engine.SceneName + ": no board");
            return;
        }
        TurnosManager tm = gameManager.GetComponent<TurnosManager>();

        if (tm.console.gameObject.activeInHierarchy)
        {
            Engine.Print("console: " + OneLine(tm.console.text));
        }
        // helpAberto is private to TurnosManager and is read by reflection, so this line depends
        // on that exact field name and on its being a bool.
        bool helpOpen = (bool)typeof(TurnosManager).GetField("helpAberto", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tm);
        Engine.Print((helpOpen ? "help open: " : "help: ") + OneLine(tm.helpText.text));
        if (tm.endGameWindow.activeInHierarchy)
        {
            Engine.Print("end window: " + OneLine(tm.endGameWindowText.text));
        }
        if (tm.exitWindow.activeInHierarchy)
        {
            Engine.Print("exit window open");
        }
        Engine.Print("dice: " + Name(tm.dado1ValorMat.mainTexture) + " " + Name(tm.dado2ValorMat.mainTexture));
        Engine.Print("buttons: " + Name(tm.velocidadeButtonMat.mainTexture) + " " + Name(tm.soundButtonMat.mainTexture));
        // Lists the indices, in player order 0..3, of paiol highlights that are active themselves.
        IEnumerable<int> lit = Enumerable.Range(0, tm.paiolDestaques.Length).Where(i => tm.paiolDestaques[i].activeSelf);
        Engine.Print("paiol lit: " + (lit.Any() ? string.Join(" ", lit) : "none"));
        Camera cam = Camera.main;
        Vector3 c = cam.transform.position;
        // Invariant formatting keeps the decimal point fixed whatever the machine's culture, so
        // transcripts from different machines compare equal.
        Engine.Print(FormattableString.Invariant($"camera: ({c.x:F2}, {c.y:F2}, {c.z:F2}) size {cam.orthographicSize:F2}"));

        List<string> offered = new List<string>();
        foreach (PlayerScript ps in tm.player)
        {
            foreach (PedraScript pedra in ps.pedras)
            {
                // An active stone prints its place. An inactive one is either inside a stack
                // (found by membership in a PedrasJuntasScript list) or simply hidden.
                if (pedra.gameObject.activeSelf)
                {
                    Engine.Print(pedra.name + " " + Place(pedra));
                }
                else
                {
                    PedrasJuntasScript stack = ps.pedrasJuntas.FirstOrDefault(j => j.pedrasJuntas.Contains(pedra.gameObject));
                    Engine.Print(pedra.name + (stack != null ? " in " + stack.name : " hidden"));
                }
                // Inactive stones are still passed in; AddIfOffered skips them because it checks
                // activeInHierarchy.
                AddIfOffered(pedra, offered);
            }
            foreach (PedrasJuntasScript stack in ps.pedrasJuntas)
            {
                // Stacks are printed only when active and non-empty, but every stack is checked
                // for being offered.
                if (stack.gameObject.activeSelf && stack.pedrasJuntas.Count > 0)
                {
                    Engine.Print(stack.name + " " + Place(stack) + ": " + string.Join(" ", stack.pedrasJuntas.Select(g => g.name)));
                }
                AddIfOffered(stack, offered);
            }
        }
        Engine.Print("offered: " + (offered.Count > 0 ? string.Join(", ", offered) : "none"));

        // k is the index among active Destaque objects in Engine.Objects order, which matches how
        // Tap picks its k-th target.
        List<GameObject> destaques = Engine.Objects.Where(o => o.name == "Destaque" && o.activeInHierarchy).ToList();
        for (int k = 0; k < destaques.Count; k++)
        {
            Transform cell = destaques[k].transform.parent;
            // rel is the cell's index in player 0's path, or -1 when that path is not built yet or
            // does not hold the cell.
            int rel = TurnosManager.caminhoPlayers == null ? -1 : TurnosManager.caminhoPlayers[0].IndexOf(cell);
            Engine.Print("lit: tap Destaque " + k + " (Grid " + cell.GetSiblingIndex() + ", rel " + rel + ")");
        }
    }

    static string Place(PedraScript p)
    {
        // A relative cell of -1 means the stone is in its paiol; otherwise both the real and the
        // relative cell are printed.
        return p.GetCasaRelativa() == -1 ? "paiol" : "casa " + p.GetCasaReal() + " (rel " + p.GetCasaRelativa() + ")";
    }

    static void AddIfOffered(PedraScript p, List<string> offered)
    {
        // A piece is offered when it is active and either its collider is enabled or its highlight
        // is shown. Because && binds tighter than ||, the null check guards only the collider
        // test.
        if (p.gameObject.activeInHierarchy && (p.thisCollider != null && p.thisCollider.enabled || p.destaque.activeSelf))
        {
            // The index is found the same way Tap resolves one, so the printed "tap name k"
            // reaches this exact object.
            int k = Engine.Objects.Where(o => o.name == p.name && o.activeInHierarchy).ToList().IndexOf(p.gameObject);
            offered.Add("tap " + p.name + " " + k);
        }
    }

    static string Name(UnityEngine.Object o)
    {
        return o == null ? "none" : o.name;
    }

    static string OneLine(string text)
    {
        // Null text prints as empty, and newlines become " / " so each entry stays on one
        // transcript line.
        return (text ?? "").Replace("\n", " / ");
    }
}
