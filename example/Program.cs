// The start: does the engine's part for the game's scripts and no more. It lays out the objects
// that each scene's scripts look up and the prefabs SceneEditor is given (the engine's scenes are
// not written; art is blank placeholders), wires buttons as the scenes would, loads 02_Start and
// prints the screen. Then it reads commands, one a line, and prints the screen after each:
//   click TEXT       clicks the active button whose object name or shown text is TEXT ("x,y" on the board)
//   type NAME TEXT   puts TEXT into the input field NAME
//   key Escape       presses Escape
// Usage: dotnet run --project example -- [DATA_DIR]   (the user file's folder; default: the current one)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Example
{
    /// <summary>
    /// Side of the laid-out board: GameScene makes one object per point named "x,y" for x and y
    /// from 0 to 4, and Screen reads the same names back. GameManager finds points by these names
    /// up to the problem's own size, so only problems of at most 5 by 5 have an object for every
    /// point.
    /// </summary>
    const int BoardSize = 5;
    /// <summary>
    /// These prefabs are built once by MakePrefabs and handed to the SceneEditor in every
    /// StartScene. Host.Prefab takes them out of the scene roots, so neither scene loads nor
    /// Host.Reset destroy them.
    /// </summary>
    static GameObject categoryPanel, subcategoryPanel, profileCategoryPanel, profileSubCategoryPanel;
    static GameObject problemButtonActive, problemButtonUnlocked, problemButtonLocked;
    /// <summary>
    /// Shared with GameManager through GameScene, so Screen can tell the colours apart by comparing
    /// each point's sprite with these same objects.
    /// </summary>
    static readonly Sprite blackStone = new Sprite { name = "black" }, whiteStone = new Sprite { name = "white" };

    public static void Main(string[] args)
    {
        // The folder given here becomes Application.persistentDataPath through Host.Reset.
        Start(args.Length > 0 ? args[0] : Directory.GetCurrentDirectory());
        Console.WriteLine(Screen());
        string line;
        // Stops at the end of input or once a script has called Application.Quit, which sets
        // Host.quit.
        while (!Host.quit && (line = Console.ReadLine()) != null)
        {
            // Echoes each command so the output reads as a transcript of inputs and screens.
            Console.WriteLine("> " + line);
            Console.WriteLine(Do(line));
        }
    }

    /// <summary>Lays out the scenes and loads 02_Start, with the user file in dataDir.</summary>
    public static void Start(string dataDir)
    {
        // Clears the objects of any earlier run, so Start can be called more than once. Problems
        // are read from a StreamingAssets folder beside the built program.
        Host.Reset(dataDir, Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
        MakePrefabs();
        // Each scene name maps to a method that builds its objects. The number before the
        // underscore becomes the build index, so loading index 3 finds 03_Categories.
        Host.scenes["02_Start"] = StartScene;
        Host.scenes["03_Categories"] = CategoriesScene;
        Host.scenes["04_Problems"] = ProblemsScene;
        Host.scenes["05_Game"] = GameScene;
        Host.scenes["06_Profile"] = ProfileScene;
        // LoadScene only records the name. The frame then destroys what is not kept, builds
        // StartScene, raises sceneLoaded and runs Start on each new behaviour.
        Host.Frame(() => SceneManager.LoadScene("02_Start"));
    }

    /// <summary>Runs one command and a frame, and gives back the screen.</summary>
    public static string Do(string command)
    {
        // Splits once, at the first space, so the argument keeps its own spaces: "click Rate Us"
        // gives "click" and "Rate Us".
        string[] words = command.Split(' ', 2);
        string argument = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "click":
                // Takes the first match among active objects, parents before children and roots in
                // creation order. The text compared is the first active Text in the button or
                // below it. Board points have no label, so they match only by their "x,y" name.
                GameObject button = Host.Live().FirstOrDefault(go => go.GetComponent<Button>() != null
                    && (go.name == argument || go.GetComponentInChildren<Text>()?.text == argument));
                // Returns without running a frame, so nothing in the game changes.
                if (button == null) return "no button " + argument;
                Host.Click(button);
                break;
            case "type":
                string[] field = argument.Split(' ', 2);
                // The name ends at the next space, so "type UserName a b" puts "a b" into
                // UserName. Find searches every active object, not only roots, so it reaches the
                // fields nested under ProfileManager.
                InputField input = GameObject.Find(field[0])?.GetComponent<InputField>();
                if (input == null) return "no input field " + field[0];
                input.text = field.Length > 1 ? field[1] : "";
                // Setting the field raises no event; this frame gives each behaviour's Update its
                // first look at the new text.
                Host.Frame();
                break;
            // Only a name that parses as a KeyCode, which here means Escape, is pressed; anything
            // else falls through to the usage message.
            case "key" when Enum.TryParse(argument, out KeyCode key):
                Host.Press(key);
                break;
            default:
                return "commands: click TEXT, type NAME TEXT, key Escape";
        }
        return Screen();
    }

    /// <summary>The active scene's name, each visible text, buttons in brackets, and the board.</summary>
    public static string Screen()
    {
        // After Application.Quit the objects are left as they are, and only this marker is
        // printed.
        if (Host.quit) return "(quit)";
        StringBuilder screen = new StringBuilder("== " + SceneManager.GetActiveScene().name + "\n");
        // Walks the roots in creation order. Prefabs are outside the roots, so they are never
        // printed.
        foreach (GameObject root in Host.Roots) Show(root, screen);
        // Only the game scene has a Board, so the grid is drawn there alone, after all other
        // texts.
        if (GameObject.Find("Board") != null)
        {
            for (int y = 0; y < BoardSize; y++)
            {
                for (int x = 0; x < BoardSize; x++)
                {
                    // Rows go by y, so each printed line is one row of the board, with y = 0 on
                    // top. A point with no sprite is empty and shows '.'.
                    Sprite stone = GameObject.Find(x + "," + y).GetComponent<Image>().sprite;
                    screen.Append(stone == null ? '.' : stone == blackStone ? 'X' : 'O');
                }
                screen.AppendLine();
            }
        }
        return screen.ToString();
    }

    static void Show(GameObject go, StringBuilder screen)
    {
        // An inactive object hides its whole subtree. Board points are left out here because the
        // grid below shows them.
        if (!go.activeSelf || go.GetComponent<Coordinate>() != null) return;
        Button button = go.GetComponent<Button>();
        InputField input = go.GetComponent<InputField>();
        string text = go.GetComponent<Text>()?.text;
        if (button != null)
        {
            List<string> texts = new List<string>();
            Texts(go, texts);
            // A button prints as its active texts joined, so a category button with its arrow
            // labels shows as "[name v ^]". With no text, as for Subscribe_Button, whose label is
            // empty, it shows the object name.
            screen.AppendLine("[" + (texts.Count > 0 ? string.Join(" ", texts) : go.name) + "]" + (button.interactable ? "" : " (disabled)"));
            // The button's children were already read by Texts, so they are not walked again.
            return;
        }
        if (input != null) screen.AppendLine(go.name + ": " + input.text);
        else if (!string.IsNullOrEmpty(text)) screen.AppendLine(text);
        foreach (Transform child in go.transform) Show(child.gameObject, screen);
    }

    /// <summary>
    /// Collects the non-empty texts of the object and its active descendants, depth first.
    /// </summary>
    static void Texts(GameObject go, List<string> texts)
    {
        if (!go.activeSelf) return;
        string text = go.GetComponent<Text>()?.text;
        if (!string.IsNullOrEmpty(text)) texts.Add(text);
        foreach (Transform child in go.transform) Texts(child.gameObject, texts);
    }

    /// <summary>
    /// Host.Click sets this before invoking the button. Cloned prefab buttons share their listener
    /// delegates with the prefab, so those listeners find the clicked copy through this rather than
    /// through anything they captured.
    /// </summary>
    static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    static GameObject Obj(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        // With a parent, the object leaves the scene roots; without one it stays a root, as the
        // GameObject constructor added it there.
        go.transform.SetParent(parent);
        return go;
    }

    static Text Label(string name, string text, Transform parent = null)
    {
        Text label = Obj(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// The default text "" still adds an empty child named Text, which the prefab handlers look up;
    /// null adds no label at all.
    /// </summary>
    static Button MakeButton(string name, UnityAction onClick, Transform parent = null, string text = "")
    {
        Button button = Obj(name, parent).AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        if (text != null) Label("Text", text, button.transform);
        return button;
    }

    /// <summary>
    /// The profile scene's back button goes to the start scene, and every other back button goes to
    /// the previous scene.
    /// </summary>
    static void MakeBackButton(bool toStartScene = false)
    {
        Button button = MakeButton("BackButton", null, null, "<");
        BackButton back = button.gameObject.AddComponent<BackButton>();
        // The listener is bound after AddComponent, so it calls the BackButton on this very
        // button.
        button.onClick.AddListener(toStartScene ? back.LoadStartScene : back.LoadPreviousScene);
    }

    static void MakePrefabs()
    {
        // The prefabs live outside the roots and outlive Host.Reset, so a second Start reuses
        // them.
        if (categoryPanel != null) return;
        categoryPanel = Host.Prefab(Obj("CategoryPanel"));
        // Selected is the clicked copy, and its Text child goes to LoadProblemsScene. The arrow
        // labels below are further children of the same button.
        Button category = MakeButton("CategoryButton", () => Selected.GetComponent<CategoryButton>().LoadProblemsScene(Selected.transform.Find("Text").gameObject), categoryPanel.transform);
        category.gameObject.AddComponent<CategoryButton>();
        Label("Down Arrow", "v", category.transform);
        Label("Up Arrow", "^", category.transform);
        subcategoryPanel = Host.Prefab(Obj("SubcategoryPanel"));
        // Subcategory buttons call their own CategoryButton with no argument.
        MakeButton("CategoryButton", () => Selected.GetComponent<CategoryButton>().LoadSubcategoryProblemsScene(), subcategoryPanel.transform)
            .gameObject.AddComponent<CategoryButton>();
        profileCategoryPanel = Host.Prefab(Obj("ProfileCategoryPanel"));
        Label("Text", "", profileCategoryPanel.transform);
        profileSubCategoryPanel = Host.Prefab(Obj("ProfileSubCategoryPanel"));
        Label("Text", "", profileSubCategoryPanel.transform);
        // Shared by the active and unlocked problem buttons. The locked one gets no listener, so
        // clicking it only runs a frame.
        UnityAction loadGame = () => SceneEditor.Instance.LoadGameScene(Selected.transform.Find("Text").gameObject);
        problemButtonActive = Host.Prefab(MakeButton("ProblemButtonActive", loadGame).gameObject);
        problemButtonUnlocked = Host.Prefab(MakeButton("ProblemButtonUnlocked", loadGame).gameObject);
        Label("Solved", "solved", problemButtonUnlocked.transform);
        problemButtonLocked = Host.Prefab(MakeButton("ProblemButtonLocked", null).gameObject);
        Label("Lock", "locked", problemButtonLocked.transform);
    }

    /// <summary>
    /// AddComponent runs each Awake at once, so the prefab fields below are still empty during
    /// SceneEditor's Awake. They are set before its Start, which runs only after the scene is
    /// built.
    /// </summary>
    static void StartScene()
    {
        GameObject editor = Obj("SceneEditor");
        SceneEditor sceneEditor = editor.AddComponent<SceneEditor>();
        editor.AddComponent<Purchaser>();
        sceneEditor.categoryPanel = categoryPanel;
        sceneEditor.subcategoryPanel = subcategoryPanel;
        sceneEditor.profileCategoryPanel = profileCategoryPanel;
        sceneEditor.profileSubCategoryPanel = profileSubCategoryPanel;
        sceneEditor.problemButtonActive = problemButtonActive;
        sceneEditor.problemButtonUnlocked = problemButtonUnlocked;
        sceneEditor.problemButtonLocked = problemButtonLocked;
        // Built with no Text child; its only label is the child named Beginner, empty here.
        Button beginner = MakeButton("Beginner", () => SceneEditor.Instance.LoadCategoriesScene(), null, null);
        Label("Beginner", "", beginner.transform);
        // This button, like the footer buttons below, gets no listener here.
        MakeButton("Subscribe_Button", null);
        GameObject footer = Obj("Footer");
        foreach (string name in new[] { "Website", "Shop", "Rate Us" }) MakeButton(name, null, footer.transform);
    }

    static void CategoriesScene()
    {
        MakeBackButton();
        Label("Problem Sets", "");
        // CategoryContent's Start runs in the same frame, once the whole scene is built.
        Obj("Content").AddComponent<CategoryContent>();
    }

    static void ProblemsScene()
    {
        MakeBackButton();
        Label("CategoryName", "");
        // No script is attached to this object here.
        Obj("ProblemsContent");
    }

    static void GameScene()
    {
        MakeBackButton();
        GameObject audio = Obj("AudioManager");
        audio.AddComponent<AudioSource>();
        AudioManager audioManager = audio.AddComponent<AudioManager>();
        audioManager.stoneSounds = new[] { new AudioClip { name = "stone" } };
        GameManager gameManager = Obj("GameManager").AddComponent<GameManager>();
        // The label is a root, so Screen prints it among the scene's texts, above the grid.
        gameManager.messageText = Label("Message", "");
        gameManager.audioManager = audioManager;
        gameManager.blackStone = blackStone;
        gameManager.whiteStone = whiteStone;
        GameObject board = Obj("Board");
        for (int y = 0; y < BoardSize; y++)
        {
            for (int x = 0; x < BoardSize; x++)
            {
                // Has no label, so Screen and click know the point only by its name. Its Image
                // holds the stone sprite that GameManager sets.
                Button point = MakeButton(x + "," + y, null, board.transform, null);
                point.gameObject.AddComponent<Image>();
                Coordinate coordinate = point.gameObject.AddComponent<Coordinate>();
                coordinate.x = x;
                coordinate.y = y;
                // Each point's listener is bound to its own Coordinate, which carries that point's
                // x and y.
                point.onClick.AddListener(coordinate.CoordinateClicked);
            }
        }
        GameButtonsPanel panel = Obj("GameButtonsPanel").AddComponent<GameButtonsPanel>();
        // Only Previous is wired here; Undo, Hint, Reset and Next get no listener in this layout.
        panel.previousButton = MakeButton("Previous", () => SceneEditor.Instance.LoadPreviousProblem(), panel.transform, "Previous");
        panel.undoButton = MakeButton("Undo", null, panel.transform, "Undo");
        panel.hintButton = MakeButton("Hint", null, panel.transform, "Hint");
        panel.resetButton = MakeButton("Reset", null, panel.transform, "Reset");
        panel.nextButton = MakeButton("Next", null, panel.transform, "Next");
    }

    static void ProfileScene()
    {
        MakeBackButton(true);
        ProfileManager profile = Obj("ProfileManager").AddComponent<ProfileManager>();
        // The fields and labels are children of ProfileManager, so Screen prints them under it in
        // the order they are made.
        profile.userNameInput = Obj("UserName", profile.transform).AddComponent<InputField>();
        profile.passwordInput = Obj("Password", profile.transform).AddComponent<InputField>();
        MakeButton("SignIn", profile.SignIn, profile.transform, "Sign in");
        profile.messageText = Label("Message", "", profile.transform);
        profile.userNameText = Label("UserNameText", "", profile.transform);
        profile.content = Obj("Content", profile.transform);
    }
}
