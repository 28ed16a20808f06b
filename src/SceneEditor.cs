/*
 * Runs the app's menu scenes from one persistent object. It picks English or Turkish UI strings,
 * loads the category tree from a JSON file in streaming assets, and builds the category, problem
 * and profile screens from prefabs. Navigation methods store the chosen category and problem
 * number in fields and then load a scene by name. A sceneLoaded handler re-localizes each new
 * scene and fills the problem grid when the problems scene opens. The current User decides which
 * problem buttons are playable and how the start-screen subscribe button behaves, and SignInCheck
 * passes sign-in results from User on to a ProfileManager.
 */
using Go;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.IO;

public class SceneEditor : MonoBehaviour
{
    /// <summary>
    /// Prefabs cloned by the Set...Content methods. categoryPanel is used both for categories with
    /// subcategories and for leaf categories, which get their arrows hidden.
    /// </summary>
    public GameObject categoryPanel;
    public GameObject subcategoryPanel;
    public GameObject profileCategoryPanel;
    public GameObject profileSubCategoryPanel;
    public GameObject problemButtonActive;
    public GameObject problemButtonUnlocked;
    public GameObject problemButtonLocked;
    /// <summary>
    /// Looked up again each time the start scene is set up. Once that scene is unloaded the
    /// reference compares equal to null in Unity, so the two SetButtonTo methods return early.
    /// </summary>
    public GameObject SubscribeButton;

    /// <summary>
    /// Filled by SetCategoryList. Start makes currentCategoryList point at this same list instance,
    /// so categories added later show up through both fields.
    /// </summary>
    public List<Category> allCategoryList = new List<Category>();
    public List<Category> currentCategoryList;

    /// <summary>
    /// The selection carried from one scene to the next. Problem numbers start at 1, matching the
    /// labels put on the problem buttons.
    /// </summary>
    public Category currentCategory;
    public int currentProblem = 1;

    public User currentUser;

    /// <summary>
    /// Singleton handle that User uses to report sign-in results and that other scripts can reach
    /// without a scene reference.
    /// </summary>
    public static SceneEditor Instance { get; private set; }

    /// <summary>
    /// Either "en" or "tr". It is compared with the two-letter prefixes in
    /// GetTextForCurrentLanguage and with the name_tr checks.
    /// </summary>
    public string currentLanguage;
    public Hashtable languageStrings;
    string userDataPath;

    #region Languages
    /// <summary>
    /// Looked up by key in LanguageSetup and the button methods. A missing key makes the Hashtable
    /// indexer return null, and the following ToString then throws, so every key used there must
    /// exist in both tables.
    /// </summary>
    Hashtable languageStrings_en = new Hashtable() {
        {"beginner","Start"},
        {"advanced","Advanced"},
        {"coming_soon","coming soon"},
        {"profile","Profile"},
        {"problem_sets","Problem Sets"},
        {"correct","Correct!"},
        {"wrong","Wrong!"},
        {"black_to_play_string","Black to play."},
        {"white_to_play_string","White to play."},
        {"subscribe","Subscribe"},
        {"website","Website"},
        {"shop","Shop"},
        {"rate_us","Rate Us"},

    };

    Hashtable languageStrings_tr = new Hashtable() {
        {"beginner","Başla"},
        {"advanced","Gelişmiş"},
        {"coming_soon","yakında"},
        {"profile","Profil"},
        {"problem_sets","Problem Setleri"},
        {"correct","Doğru!"},
        {"wrong","Yanlış!"},
        {"dummy_string","Siyah oynar."},
        {"black_to_play_string","Siyah oynar."},
        {"white_to_play_string","Beyaz oynar."},
        {"subscribe","Abone Ol"},
        {"website","Web"},
        {"shop","Mağaza"},
        {"rate_us","Puan Ver"},

    };
    #endregion Languages

    /// <summary>
    /// The first instance survives scene loads and later copies destroy their own GameObject.
    /// LanguageInit runs here so that languageStrings is ready before Start calls LanguageSetup.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
        LanguageInit();

    }

    // Start is called before the first frame update
    void Start()
    {
        // The coroutine runs until its first yield inside StartCoroutine. When the file is read
        // from a plain path there is no yield, so the categories are loaded before the next line
        // runs.
        currentCategoryList = allCategoryList;
        StartCoroutine(SetCategoryList());
        // userDataPath must be set before InitUser, because the User constructor reads or creates
        // the file at that path.
        userDataPath = Application.persistentDataPath + "/userData.json";
        InitUser();
        GetComponent<Purchaser>().InitPurchaser();
        LanguageSetup();
        // Handles every later scene load: it re-localizes the new scene and fills the problem grid
        // when the problems scene opens.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            LanguageSetup();
            if (scene.name == "04_Problems") SetProblemsContent(GameObject.Find("ProblemsContent"));
        };
    }

    /// <summary>
    /// Replaces the in-memory user with one loaded from the file, or with a fresh one when the file
    /// has been deleted.
    /// </summary>
    public void InitUser() {
        currentUser = new User(userDataPath);
    }

    // Update is called once per frame
    void Update()
    {
        // Escape quits from the start scene. In every other scene it relies on an object named
        // BackButton carrying a BackButton component.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (SceneManager.GetActiveScene().name == "02_Start")
            {
                Application.Quit();
            } else
            {
                GameObject.Find("BackButton").GetComponent<BackButton>().LoadPreviousScene();
            }
        }
    }

    /// <summary>
    /// Localizes the active scene by its name; scenes not listed are left unchanged. On the start
    /// scene it also rebinds the subscribe button according to currentUser.subscribed, so it needs
    /// InitUser to have run first.
    /// </summary>
    public void LanguageSetup()
    {
        Scene currentScene = SceneManager.GetActiveScene();
        switch (currentScene.name)
        {
            case "02_Start":
                SubscribeButton = GameObject.Find("Subscribe_Button");
                Text txtButton = GameObject.Find("Beginner/Beginner").GetComponent<Text>();
                txtButton.text = languageStrings["beginner"].ToString();
                
                txtButton = SubscribeButton.transform.Find("Text").GetComponent<Text>();
                txtButton.text = languageStrings["subscribe"].ToString();

                if (currentUser.subscribed)
                {
                    SetButtonToProfileButton();
                } else
                {
                    SetButtonToSubscribeButton();
                }

                txtButton = GameObject.Find("Footer/Website/Text").GetComponent<Text>();
                txtButton.text = languageStrings["website"].ToString();
                txtButton = GameObject.Find("Footer/Shop/Text").GetComponent<Text>();
                txtButton.text = languageStrings["shop"].ToString();
                txtButton = GameObject.Find("Footer/Rate Us/Text").GetComponent<Text>();
                txtButton.text = languageStrings["rate_us"].ToString();

                break;
            case "03_Categories":
                Text txtCategories = GameObject.Find("Problem Sets").GetComponent<Text>();
                txtCategories.text = languageStrings["problem_sets"].ToString();
                break;
        }
    }

    /// <summary>
    /// Replacing onClick with a new event drops every earlier listener, including any set in the
    /// inspector. After that the button only opens the profile scene.
    /// </summary>
    void SetButtonToProfileButton()
    {
        if (SubscribeButton == null) return;
        Text txtButton = SubscribeButton.transform.Find("Text").GetComponent<Text>();
        txtButton.text = languageStrings["profile"].ToString();

        SubscribeButton.GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
        SubscribeButton.GetComponent<Button>().onClick.AddListener(LoadProfileScene);
    }

    /// <summary>
    /// Same rebinding as SetButtonToProfileButton, except that the only listener starts a purchase.
    /// </summary>
    void SetButtonToSubscribeButton()
    {
        if (SubscribeButton == null) return;
        Text txtButton = SubscribeButton.transform.Find("Text").GetComponent<Text>();
        txtButton.text = languageStrings["subscribe"].ToString();

        SubscribeButton.GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
        SubscribeButton.GetComponent<Button>().onClick.AddListener(BuySubscription);
    } 

    public void BuySubscription()
    {
        Debug.Log("BUY SUBS");
        GetComponent<Purchaser>().BuySubscription();
    }

    /// <summary>
    /// Turkish system language selects the Turkish table; any other language falls back to English.
    /// </summary>
    void LanguageInit()
    {
        if (Application.systemLanguage.ToString() == "Turkish")
        {
            currentLanguage = "tr";
            languageStrings = languageStrings_tr;
        } else
        {
            currentLanguage = "en";
            languageStrings = languageStrings_en;
        }
    }

    /// <summary>
    /// Picks one language from a string of the form "en text ** tr text". A string with no "**"
    /// separator comes back unchanged. Each piece's first two characters, after trimming, are read
    /// as its language code. The English piece is kept as a fallback only while nothing has been
    /// chosen, and a piece matching currentLanguage overrides it. For "en Black to play ** tr Siyah
    /// oynar" with "tr", the result goes from the English piece to " tr Siyah oynar", which trims
    /// and strips to "Siyah oynar".
    /// </summary>
    public string GetTextForCurrentLanguage(string str)
    {
        string result = "";

        string[] strList = str.Split(new string[] { "**" ,  }, StringSplitOptions.RemoveEmptyEntries);

        if (strList.Length == 1)
        {
            return str;
        }

        foreach (string s in strList)
        {
            // Each piece needs at least two characters after trimming, or Substring throws.
            string languageString = s.Trim().Substring(0, 2).ToLower();
            if (languageString=="en" && result == "")
            {
                result = s;
            }
            if (languageString == currentLanguage)
            {
                result = s;
            }
        }
        // Removes the two-letter code from the chosen piece. If no piece was chosen, result is
        // still empty and Substring(2) throws.
        result = result.Trim().Substring(2).Trim();
        return result;
    }

    /// <summary>
    /// On platforms where the streaming-assets path is a URL (it contains "://"), the file can't be
    /// read with File. It is downloaded with WWW and copied into persistent data first, and it is
    /// read from there. Categories that have subcategories build their lists before being added.
    /// </summary>
    IEnumerator SetCategoryList()
    {
        string jsonPath = Application.streamingAssetsPath + "/categories.json";
        string resultPath = "";

        if (jsonPath.Contains("://"))
        {
            WWW www = new WWW(jsonPath);
            yield return www;
            string realPath = Application.persistentDataPath + "/categories";
            File.WriteAllBytes(realPath, www.bytes);
            resultPath = realPath;
        } else
        {
            resultPath = jsonPath;
        }

        string jsonString = File.ReadAllText(resultPath);

        Category[] categories = JsonHelper.FromJson<Category>(jsonString);
        foreach (var category in categories)
        {
            if (category.subcategories != null)
            {
                category.InitSubCategoryList();
            }
            allCategoryList.Add(category);
        }

        // Defaults the selection to the first category. This needs the JSON to produce at least
        // one category, because indexing an empty list throws.
        if (currentCategory == null)
        {
            currentCategory = currentCategoryList[0];
        }
    }

    public void LoadSubcategoryProblemsScene(Category category)
    {
        currentCategory = category;
        SceneManager.LoadScene("04_Problems");
    }

    /// <summary>
    /// Needs to be called from a button click, because it reads the clicked object from the
    /// EventSystem. A visible down arrow means collapsed: clicking swaps the arrows and shows the
    /// subitems, and the next click hides them again.
    /// </summary>
    public void ShowSubcategories()
    {
        GameObject selectedGameObject = EventSystem.current.currentSelectedGameObject;
        CategoryButton categoryButton = selectedGameObject.GetComponent<CategoryButton>();
        Transform downArrow = selectedGameObject.transform.Find("Down Arrow");
        Transform upArrow = selectedGameObject.transform.Find("Up Arrow");
        bool triggered;
        if (downArrow.gameObject.activeSelf)
        {
            triggered = true;
            downArrow.gameObject.SetActive(false);
            upArrow.gameObject.SetActive(true);
        }
        else
        {
            triggered = false;
            downArrow.gameObject.SetActive(true);
            upArrow.gameObject.SetActive(false);
        }

        foreach (var subItem in categoryButton.subItems)
        {
            subItem.SetActive(triggered);
        }
    }

    /// <summary>
    /// Builds a header panel for each category. Subcategory panels are created right after it, as
    /// siblings under the same content object, so a layout group places them below the header. They
    /// start hidden and are listed in the header's subItems so ShowSubcategories can toggle them.
    /// Leaf categories get no arrows and keep the prefab's own click listener.
    /// </summary>
    public void SetCategoryContent(GameObject categoryContent, List<Category> myCategoryList)
    {
        foreach (var category in myCategoryList)
        {
            GameObject tempPanel;
            if (category.subcategoryList.Count > 0)
            {
                tempPanel = Instantiate(categoryPanel, categoryContent.transform, false);
                tempPanel.GetComponentInChildren<CategoryButton>().transform.Find("Up Arrow").gameObject.SetActive(false);
                // Replaces the prefab's click event so the header only expands and collapses its
                // subcategories.
                tempPanel.GetComponentInChildren<CategoryButton>().GetComponent<Button>().onClick = new Button.ButtonClickedEvent();
                tempPanel.GetComponentInChildren<CategoryButton>().GetComponent<Button>().onClick.AddListener(ShowSubcategories);
                tempPanel.GetComponentInChildren<Text>().text = getCategoryTitle(category);
                tempPanel.GetComponentInChildren<CategoryButton>().GetComponent<CategoryButton>().name = category.name;
                tempPanel.name = category.name;
                foreach (var subcategory in category.subcategoryList)
                {
                    GameObject tempSubPanel = Instantiate(subcategoryPanel, categoryContent.transform, false);
                    tempSubPanel.GetComponentInChildren<Text>().text = getCategoryTitle(subcategory);
                    tempSubPanel.GetComponentInChildren<CategoryButton>().GetComponent<CategoryButton>().name = subcategory.name;
                    tempSubPanel.GetComponentInChildren<CategoryButton>().GetComponent<CategoryButton>().category = subcategory;
                    tempSubPanel.SetActive(false);
                    tempSubPanel.name = "sub_"+category.name;
                    tempPanel.GetComponentInChildren<CategoryButton>().GetComponent<CategoryButton>().subItems.Add(tempSubPanel);
                }
            } else
            {
                tempPanel = Instantiate(categoryPanel, categoryContent.transform, false);
                tempPanel.GetComponentInChildren<CategoryButton>().transform.Find("Down Arrow").gameObject.SetActive(false);
                tempPanel.GetComponentInChildren<CategoryButton>().transform.Find("Up Arrow").gameObject.SetActive(false);
                tempPanel.GetComponentInChildren<Text>().text = getCategoryTitle(category);
                tempPanel.GetComponentInChildren<CategoryButton>().GetComponent<CategoryButton>().name = category.name;
            }
        }
    }

    /// <summary>
    /// Uses the Turkish name only when the language is Turkish and that name exists; otherwise it
    /// uses the default name.
    /// </summary>
    string getCategoryTitle(Category category)
    {

        if (currentLanguage == "tr" && category.name_tr != null)
        {
            return category.name_tr;
        }
        return category.name;
    }

    /// <summary>
    /// Adds one button per problem, numbered 1 to totalProblems. Subscribers can play every
    /// problem. Others can play only problems 1 to 10, and the rest get the locked prefab: with 15
    /// problems, 1 to 10 are playable and 11 to 15 are locked. Solved problems use the unlocked
    /// prefab. The number written on the label is what LoadGameScene later parses back.
    /// </summary>
    public void SetProblemsContent(GameObject problemsContent)
    {
        GameObject tempButton;

        Text txtTitle = GameObject.Find("CategoryName").GetComponent<Text>();

        txtTitle.text = currentCategory.name;

        if (currentLanguage == "tr" && currentCategory.name_tr != null)
        {
            txtTitle.text = currentCategory.name_tr;
        }

        // Solved state is looked up by the category's default name, the same key addProblemRecord
        // stores under.
        for (int i = 1; i <= currentCategory.totalProblems; i++)
        {
            if (currentUser.subscribed)
            {
                if (currentUser.solvedProblem(currentCategory.name, i))
                {
                    tempButton = Instantiate(problemButtonUnlocked, problemsContent.transform, false);
                } else
                {
                    tempButton = Instantiate(problemButtonActive, problemsContent.transform, false);
                }
                tempButton.GetComponentInChildren<Text>().text = i.ToString();
                continue;
            }

            if (i>10)
            {
                tempButton = Instantiate(problemButtonLocked, problemsContent.transform, false);
                tempButton.GetComponentInChildren<Text>().text = i.ToString();
            } else
            {
                if (currentUser.solvedProblem(currentCategory.name, i))
                {
                    tempButton = Instantiate(problemButtonUnlocked, problemsContent.transform, false);
                    tempButton.GetComponentInChildren<Text>().text = i.ToString();
                }
                else
                {
                    tempButton = Instantiate(problemButtonActive, problemsContent.transform, false);
                    tempButton.GetComponentInChildren<Text>().text = i.ToString();
                }
            }
        }
    }
    /// <summary>
    /// Lists progress as "name : solved/total". Parent categories show only their name, with rows
    /// for their subcategories below. The untranslated names are used here because they are also
    /// the keys in the user's problem records.
    /// </summary>
    public void SetProfileContent(GameObject profileContent,Text usernameText)
    {
        GameObject tempPanel;

        usernameText.text = currentUser.userName;

        foreach (var category in currentCategoryList)
        {
            if (category.subcategoryList.Count > 0)
            {
                tempPanel = Instantiate(profileCategoryPanel, profileContent.transform, false);
                tempPanel.GetComponentInChildren<Text>().text = category.name;

                foreach (var subcategory in category.subcategoryList)
                {
                    GameObject tempSubPanel = Instantiate(profileSubCategoryPanel, profileContent.transform, false);

                    int solvedProblems = currentUser.totalSolvedProblemsInCategory(subcategory.name);

                    tempSubPanel.GetComponentInChildren<Text>().text = subcategory.name + " : " + solvedProblems + "/" + subcategory.totalProblems;
                }
            } else
            {
                tempPanel = Instantiate(profileCategoryPanel, profileContent.transform, false);

                int solvedProblems = currentUser.totalSolvedProblemsInCategory(category.name);

                tempPanel.GetComponentInChildren<Text>().text = category.name + " : " + solvedProblems + "/" + category.totalProblems;
            }
        }
    }

    /// <summary>
    /// Goes one step back in the build order, so this depends on the scenes being listed in
    /// navigation order.
    /// </summary>
    public void LoadPreviousScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex - 1);
    }

    public void LoadMainMenu()
    {
        SceneManager.LoadScene("02_Start");
    }

    public void LoadCategoriesScene()
    {
        SceneManager.LoadScene("03_Categories");
    }

    /// <summary>
    /// Searches only the top-level list by name. A subcategory name or an unknown name leaves
    /// currentCategory null.
    /// </summary>
    public void LoadProblemsScene(string name)
    {
        currentCategory = currentCategoryList.Find((x) => x.name == name);

        SceneManager.LoadScene("04_Problems");
    }

    public void LoadGameScene(GameObject textGo)
    {
        // Reads the problem number from the clicked button's label, which SetProblemsContent set.
        // A label that is not a number makes int.Parse throw.
        currentProblem = int.Parse(textGo.GetComponent<Text>().text);
        SceneManager.LoadScene("05_Game");
    }

    public void LoadProfileScene()
    {
        SceneManager.LoadScene("06_Profile");
    }

    /// <summary>
    /// Saves the subscription and switches the start-screen button to open the profile.
    /// </summary>
    public void GrantSubscription()
    {
        currentUser.GrantSubscription();
        SetButtonToProfileButton();
    }

    /// <summary>
    /// Saves the cleared flags and then deletes the user file, so the next InitUser starts with an
    /// empty profile. The in-memory user keeps its records until then.
    /// </summary>
    public void RemoveSubscription()
    {
        Debug.Log("REMOVE SUBS");
        SetButtonToSubscribeButton();
        currentUser.RemoveSubscription();
        currentUser.signOutUser();
    }

    /// <summary>
    /// Subscribers can go up to totalProblems. Others stop at 10 or at totalProblems, whichever
    /// comes first: with 20 problems, moving on from 9 goes to 10, and 10 stays put. The game scene
    /// is reloaded to show the new number.
    /// </summary>
    public void LoadNextProblem()
    {
        if (currentUser.subscribed)
        {
            if (currentProblem >= currentCategory.totalProblems)
            {
                Debug.Log(currentProblem + "highest");
                return;
            }
            currentProblem++;
            SceneManager.LoadScene("05_Game");
        }
        else
        {
            if (currentProblem >= 10)
            {
                Debug.Log(currentProblem + " not subscribed");
                return;
            }
            if (currentProblem >= currentCategory.totalProblems)
            {
                Debug.Log(currentProblem + "highest");
                return;
            }

            currentProblem++;
            SceneManager.LoadScene("05_Game");
        }
    }

    /// <summary>
    /// Problem 1 is the lowest; any other number goes back one and reloads the game scene.
    /// </summary>
    public void LoadPreviousProblem()
    {
        if (currentProblem == 1)
        {
            Debug.Log(currentProblem + "lowest");
            return;
        }
        currentProblem--;
        SceneManager.LoadScene("05_Game");
    }

    /// <summary>
    /// "success" or a failure message from User's sign-in code is passed on to the ProfileManager.
    /// The message is ignored when the active scene has no object named ProfileManager.
    /// </summary>
    public void SignInCheck(string message) {
        ProfileManager profileManager = GameObject.Find("ProfileManager")?.GetComponent<ProfileManager>();
        if (profileManager != null)
        {
            switch (message)
            {
                case "success":
                    profileManager.SignInSuccessful();
                    break;
                default:
                    profileManager.SignInFailed(message);
                    break;
            }
        }
    }

    
}
