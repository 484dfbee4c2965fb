/*
 * Builds a full scene around one ChoiceManager and both mini-games, then drives it one fixed frame
 * at a time. Run turns a typed line into key, mouse or button input, advances frames, and returns
 * either Screen's text dump or the name of a loaded scene. The engine state it touches (Host,
 * Input, PlayerPrefs) is static and shared by every Game, which is why the constructor resets Host
 * before building anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part: builds in code the scene that the Unity editor would hold, runs frames, turns
/// typed commands into the player's input and prints the screen as text.
/// </summary>
public class Game
{
    /// <summary>
    /// Seconds advanced by every Frame call, so 50 frames make one second of game time.
    /// </summary>
    public const float FrameTime = 0.02f;

    private readonly ChoiceManager manager;
    /// <summary>
    /// Each Button field of ChoiceManager, keyed by field name; Run looks commands up here and
    /// Screen lists the active ones.
    /// </summary>
    private readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();

    public Game()
    {
        Host.Reset();
        GameObject managerObject = new GameObject("GameManager");
        manager = managerObject.AddComponent<ChoiceManager>();
        manager.backgroundRenderer = new GameObject("Background").AddComponent<SpriteRenderer>();

        GameObject canvas = new GameObject("Canvas");
        // Fills ChoiceManager's public fields by type: every Sprite field gets an artless Sprite
        // named after the field, which is why Screen prints names such as background1, and every
        // Button field gets a canvas child of the same name.
        foreach (FieldInfo field in typeof(ChoiceManager).GetFields())
        {
            if (field.FieldType == typeof(Sprite))
            {
                field.SetValue(manager, new Sprite { name = field.Name });
            }
            else if (field.FieldType == typeof(Button))
            {
                // Each button carries the hover effect, an Image starting at the effect's normal
                // colour, and a Label child whose text component Screen reaches through
                // GetComponentInChildren.
                Button button = Child(canvas, field.Name).AddComponent<Button>();
                ButtonHoverEffect hover = button.gameObject.AddComponent<ButtonHoverEffect>();
                button.gameObject.AddComponent<Image>().color = hover.normalColor;
                Child(button.gameObject, "Label").AddComponent<TextMeshProUGUI>();
                field.SetValue(manager, buttons[field.Name] = button);
            }
        }

        // Text and portrait sit under the panel, so hiding the panel also makes them inactive in
        // the hierarchy and drops their lines from Screen.
        manager.dialoguePanel = Child(canvas, "DialoguePanel");
        manager.dialogueText = Child(manager.dialoguePanel, "DialogueText").AddComponent<TextMeshProUGUI>();
        manager.portraitImage = Child(manager.dialoguePanel, "Portrait").AddComponent<Image>();

        GameObject cloth = Placed("Cloth", 0f, 0f);
        ClothMiniGame clothGame = cloth.AddComponent<ClothMiniGame>();
        clothGame.clothRenderer = cloth.GetComponent<SpriteRenderer>();
        clothGame.gameManager = managerObject;
        clothGame.dirtSpots = new[] { Placed("Dirt1", -0.5f, 0.3f), Placed("Dirt2", 0.4f, -0.2f) };
        // The dirt starts inactive, so Screen does not list it until something activates it.
        foreach (GameObject dirt in clothGame.dirtSpots) dirt.SetActive(false);
        manager.clothObject = cloth;

        GameObject dino = Placed("Dino", 0f, -3f);
        manager.dinoGame = dino.AddComponent<DinoFeedingGame>();
        manager.dinoGame.dinoRenderer = dino.GetComponent<SpriteRenderer>();
        manager.dinoGame.gameManager = managerObject;
        // DinoFeedingGame.Start records these positions as the food's fall starts: two columns at
        // x -3 and one at x 3, from heights 4, 6 and 8, above the dino at y -3.
        manager.dinoGame.foodItems = new[] { Placed("Food1", -3f, 4f), Placed("Food2", 3f, 6f), Placed("Food3", -3f, 8f) };
    }

    /// <summary>
    /// True once SceneManager.LoadScene has recorded a scene; Program's loop and the wait command
    /// stop there.
    /// </summary>
    public bool Ended => Host.LoadedScene != null;

    public void Frame() => Host.Frame(FrameTime);

    /// <summary>Runs one typed command (at least one frame) and returns what it says and the screen.</summary>
    public string Run(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string verb = words.Length > 0 ? words[0] : "";
        string arg = words.Length > 1 ? words[1] : "";
        string said = "";
        switch (verb)
        {
            case "click":
            case "hover":
            case "leave":
                Frame();
                // A frame runs first, so a button shown by that frame can be used, while one
                // hidden by it is reported and nothing is invoked.
                if (!buttons.TryGetValue(arg, out Button button) || !button.gameObject.activeInHierarchy)
                {
                    said = arg + " is not on screen\n";
                }
                else if (verb == "click") button.onClick.Invoke();
                else if (verb == "hover") button.GetComponent<ButtonHoverEffect>().OnMouseEnter();
                else button.GetComponent<ButtonHoverEffect>().OnMouseExit();
                break;
            case "space":
                Input.SetKey(KeyCode.Space, true);
                Frame();
                Input.SetKey(KeyCode.Space, false);
                break;
            case "hold":
            case "release":
                // Case is ignored, so "hold a" holds KeyCode.A until "release a"; the key changes
                // before the frame runs.
                if (Enum.TryParse(arg, true, out KeyCode key)) Input.SetKey(key, verb == "hold");
                else said = "no key " + arg + "\n";
                Frame();
                break;
            case "mouse":
                // "mouse up" releases at the last position; otherwise the next two words are
                // screen pixels, with missing or unparseable ones read as 0; for example "mouse
                // 1400 540" presses at world x about 4.07, y 0 through Camera.ScreenToWorldPoint.
                if (arg == "up") Input.SetMouse(false, Input.mousePosition);
                else Input.SetMouse(true, new Vector3(Number(arg), Number(words.Length > 2 ? words[2] : ""), 0f));
                Frame();
                break;
            case "wait":
                // Seconds round to whole frames, at least one: "wait 0.18" gives 9 frames and
                // "wait 5.2" gives 260.
                int frames = Math.Max(1, (int)Math.Round(Number(arg) / FrameTime));
                for (int i = 0; i < frames && !Ended; i++) Frame();
                break;
            default:
                // Empty input lands here too and still advances one frame.
                said = "unknown command: " + command + "\n";
                Frame();
                break;
        }
        // Once a scene is loaded, the scene's name replaces the screen dump.
        if (Ended) return said + "scene loaded: " + Host.LoadedScene;
        return said + Screen();
    }

    public string Screen()
    {
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("background: " + manager.backgroundRenderer.sprite?.name);
        // Portrait and text lines appear only while active in the hierarchy, so a missing line
        // means hidden rather than empty.
        if (manager.portraitImage.gameObject.activeInHierarchy)
        {
            screen.AppendLine("portrait: " + manager.portraitImage.sprite?.name);
        }
        screen.AppendLine("dialogue panel: " + (manager.dialoguePanel.activeInHierarchy ? "shown" : "hidden"));
        if (manager.dialogueText.gameObject.activeInHierarchy)
        {
            screen.AppendLine("text: " + manager.dialogueText.text);
        }
        foreach (KeyValuePair<string, Button> pair in buttons.Where(b => b.Value.gameObject.activeInHierarchy))
        {
            screen.AppendLine("button " + pair.Key + ": image " + Format(pair.Value.GetComponent<Image>().color)
                + ", label " + Format(pair.Value.GetComponentInChildren<TMP_Text>().color));
        }
        // The dino is hidden by disabling its renderer and the food by SetActive, so both checks
        // are needed to list only visible sprites.
        foreach (GameObject shown in Host.Objects.Where(o => o.activeInHierarchy))
        {
            SpriteRenderer renderer = shown.GetComponent<SpriteRenderer>();
            if (renderer != null && renderer.enabled && renderer != manager.backgroundRenderer)
            {
                Vector3 p = shown.transform.position;
                screen.AppendLine(string.Format(CultureInfo.InvariantCulture, "sprite {0} at ({1:0.00}, {2:0.00}), alpha {3:0.0}",
                    shown.name, p.x, p.y, renderer.color.a));
            }
        }
        return screen.ToString().TrimEnd();
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    private static GameObject Placed(string name, float x, float y)
    {
        GameObject shown = new GameObject(name);
        shown.AddComponent<SpriteRenderer>();
        shown.transform.position = new Vector3(x, y, 0f);
        return shown;
    }

    /// <summary>
    /// Invariant culture makes "0.1" parse the same on every locale; anything unparseable counts as
    /// 0.
    /// </summary>
    private static float Number(string text) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f;

    /// <summary>
    /// Up to two decimals with trailing zeros dropped, so Color.yellow prints as (1, 0.92, 0.02,
    /// 1).
    /// </summary>
    private static string Format(Color c) =>
        string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", c.r, c.g, c.b, c.a);
}
