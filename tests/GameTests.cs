/*
 * Drives the example game the way a player would, sending text commands such as "click X", "key
 * Escape" and "type Field value" through Example.Do and checking the rendered screen text, the
 * SceneEditor singleton, the saved user file and the store's subscription state. Each test
 * instance gets its own temporary data directory, and Start must run before Do because Do acts on
 * the game Start loaded. Tests run one at a time because they share static state: the UI culture,
 * the store's ownership flag, SceneEditor.Instance and Host. Dispose clears ownership, restores
 * the culture and deletes the directory.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Go;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs the game through the example's layout, as a player would, on the shipped data.
public class GameTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so every test starts with an empty
    /// directory, where userData.json is written.
    /// </summary>
    readonly string dataDir = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Captured at construction so Dispose can undo the culture that Start sets.
    /// </summary>
    readonly CultureInfo culture = CultureInfo.CurrentUICulture;
    /// <summary>
    /// Both helpers update this field, so assertions can read the latest screen after a chain of
    /// commands.
    /// </summary>
    string screen;

    string Start(string language = "en-US")
    {
        // Set before Example.Start so the menus load in that language.
        CultureInfo.CurrentUICulture = new CultureInfo(language);
        Example.Start(dataDir);
        return screen = Example.Screen();
    }

    string Do(params string[] commands)
    {
        // Each command returns the screen it produced, and only the last one is kept.
        foreach (string command in commands) screen = Example.Do(command);
        return screen;
    }

    /// <summary>
    /// Store ownership is static and outlives the test, which is why Dispose resets it.
    /// </summary>
    static void Owned(bool owned) => AppStore.SetOwned(Purchaser.subscriptionProductId, owned);

    public void Dispose()
    {
        Owned(false);
        CultureInfo.CurrentUICulture = culture;
        Directory.Delete(dataDir, true);
    }

    [Fact]
    public void StartUpKeepsOneSceneEditorAndLoadsCategoriesAndUser()
    {
        Start();
        SceneEditor editor = SceneEditor.Instance;
        Assert.Equal(new[] { "Basics", "Life and Death" }, editor.allCategoryList.Select(c => c.name));
        Assert.Equal(new[] { "Living", "Killing" }, editor.allCategoryList[1].subcategoryList.Select(c => c.name));
        Assert.True(File.Exists(Path.Combine(dataDir, "userData.json")));
        // Going back to the start scene must reuse the same editor, and exactly one root may carry
        // a SceneEditor.
        Do("click Start", "key Escape");
        Assert.StartsWith("== 02_Start", screen);
        Assert.Same(editor, SceneEditor.Instance);
        Assert.Single(Host.Roots, r => r.GetComponent<SceneEditor>() != null);
    }

    [Theory]
    [InlineData("en-US", "Start", "[Start]\n[Subscribe]\n[Website]\n[Shop]\n[Rate Us]", "Problem Sets\n[Basics]", "Hello")]
    [InlineData("tr-TR", "Başla", "[Başla]\n[Abone Ol]\n[Web]\n[Mağaza]\n[Puan Ver]", "Problem Setleri\n[Temeller]", "Merhaba")]
    public void MenusAndCommentsFollowTheSystemLanguage(string language, string start, string startMenu, string categories, string greeting)
    {
        Assert.Contains(startMenu, Start(language));
        Assert.Contains(categories, Do("click " + start));
        Assert.Contains(startMenu, Do("key Escape"));
        // Text split by "**en" and "**tr" markers yields the part for the current language, and
        // text without markers comes back unchanged.
        Assert.Equal(greeting, SceneEditor.Instance.GetTextForCurrentLanguage("**en Hello **tr Merhaba"));
        Assert.Equal("Plain text", SceneEditor.Instance.GetTextForCurrentLanguage("Plain text"));
    }

    [Fact]
    public void CategoryWithSubcategoriesExpandsAndCollapses()
    {
        Start();
        // "v" marks a collapsed category and "^" an expanded one, and a second click collapses it
        // again.
        Assert.Contains("[Life and Death v]\n", Do("click Start"));
        Assert.Contains("[Life and Death ^]\n[Living]\n[Killing]\n", Do("click Life and Death"));
        Assert.DoesNotContain("[Living]", Do("click Life and Death"));
        Assert.Contains("== 04_Problems\n[<]\nLiving\n[1]\n[2]\n", Do("click Life and Death", "click Living"));
    }

    [Fact]
    public void FreeUserSeesProblemsPastTheTenthLocked()
    {
        Start();
        Do("click Start", "click Basics");
        Assert.Contains("Basics\n[1]\n", screen);
        // A free user's problems 11 and 12 are locked, and clicking one leaves the list screen
        // showing instead of opening it.
        Assert.Contains("[10]\n[11 locked]\n[12 locked]\n", screen);
        Do("click 11");
        Assert.StartsWith("== 04_Problems", screen);
    }

    [Fact]
    public void BackGoesToThePreviousBuildIndexAndEscapeOnStartQuits()
    {
        Start();
        Do("click Start", "click Basics", "click 1");
        // BackButton goes from a problem to the list, then each Escape goes to the previous build
        // index until Escape on the start scene sets Host.quit.
        Assert.StartsWith("== 04_Problems", Do("click BackButton"));
        Assert.StartsWith("== 03_Categories", Do("key Escape"));
        Assert.StartsWith("== 02_Start", Do("key Escape"));
        Assert.False(Host.quit);
        Do("key Escape");
        Assert.True(Host.quit);
    }

    [Fact]
    public void ProblemOpensWithItsStonesAndWhoPlays()
    {
        Start();
        Assert.Contains("Black to play. Capture the white stones.\n", Do("click Start", "click Basics", "click 1"));
        // Board rows print top to bottom, with X for black, O for white and "." for empty points.
        Assert.EndsWith("OOX..\n.....\n.....\n.....\n.....\n", screen);
        Assert.Contains("White to play.\n", Do("click BackButton", "click 3"));
    }

    [Fact]
    public void MainLineWithReplyAndCaptureEndsCorrectAndIsRecorded()
    {
        Start();
        // "click x,y" takes the column first, so 1,1 places X in the second row and the problem
        // answers with O beside it.
        Do("click Start", "click Basics", "click 1", "click 1,1");
        Assert.EndsWith("OOX..\nOX...\n.....\n.....\n.....\n", screen);
        Assert.True(GameObject.Find("AudioManager").GetComponent<AudioSource>().isPlaying);
        Do("click 0,2");
        Assert.Contains("Correct!\n", screen);
        // Playing 0,2 puts X in the third row's first column and removes the three white stones,
        // which ends the line as correct.
        Assert.EndsWith("..X..\n.X...\nX....\n.....\n.....\n", screen);
        // Once the problem is solved, the board takes no further moves.
        Assert.False(GameObject.Find("GameManager").GetComponent<GameManager>().canMakeAMove);
        Assert.Contains("[1 solved]\n[2]\n", Do("click BackButton"));
        // Restarting on the same directory reloads userData.json, which shows the solved record
        // was saved.
        Example.Start(dataDir);
        Assert.True(SceneEditor.Instance.currentUser.solvedProblem("Basics", 1));
    }

    [Fact]
    public void WrongMoveEndsTheProblem()
    {
        Start();
        Do("click Start", "click Basics", "click 1", "click 4,4");
        Assert.Contains("Wrong!\n", screen);
        Assert.EndsWith("....X\n", screen);
        // After a wrong answer the board is frozen, so another click leaves the screen unchanged.
        Assert.Equal(screen, Do("click 1,1"));
        Assert.Contains("[1]\n", Do("click BackButton"));
    }

    [Fact]
    public void OccupiedPointAndMoveWithoutLibertyAreRefused()
    {
        Start();
        Do("click Start", "click Basics", "click 8");
        string before = screen;
        // In problem 8, 0,1 is occupied and 0,0 would leave the stone no liberty, so both clicks
        // are refused and moves stay allowed.
        Assert.Equal(before, Do("click 0,1"));
        Assert.Equal(before, Do("click 0,0"));
        Assert.True(GameObject.Find("GameManager").GetComponent<GameManager>().canMakeAMove);
    }

    [Fact]
    public void NextAndPreviousMoveBetweenProblems()
    {
        Start();
        Do("click Start", "click Basics", "click 1", "click Next");
        Assert.Equal(2, SceneEditor.Instance.currentProblem);
        Assert.EndsWith(".....\n..X..\n.XOX.\n.....\n.....\n", screen);
        Do("click Previous");
        Assert.Equal(1, SceneEditor.Instance.currentProblem);
        // Problem 2 is the last one under Killing, so Next is disabled and clicking it keeps the
        // current problem.
        Assert.Contains("[Next] (disabled)", Do("key Escape", "key Escape", "click Life and Death", "click Killing", "click 2"));
        Assert.Contains("[Next] (disabled)", Do("click Next"));
        Assert.Equal(2, SceneEditor.Instance.currentProblem);
    }

    [Fact]
    public void SgfMainLineTakesTheFirstVariationAndReadsPasses()
    {
        // The escaped "\\]" inside C[] reads as "]", and at each branch only the first variation
        // is followed, so the main line is aa, bb, cc and the second branch with its pass and
        // "later" comment is skipped.
        Game game = Game.FromSGF("(;SZ[5]C[a \\] b];B[aa](;W[bb](;B[cc])(;B[dd]))(;W[ee];B[])C[later])");
        Assert.Equal("a ] b", game.comment);
        Assert.Equal(new[] { new Go.Point(0, 0), new Go.Point(1, 1), new Go.Point(2, 2) }, game.mainLine);
        Assert.Equal(Game.PassMove, Go.Point.ConvertFromSGF(""));
        Assert.Equal("", Go.Point.ConvertToSGF(Game.PassMove));
        Assert.Equal("dc", Go.Point.ConvertToSGF(Go.Point.ConvertFromSGF("dc")));
        // Letters count from a as 0, with the first letter as the column, so "dc" gives (3,2).
        Assert.Equal(new Go.Point(3, 2), Go.Point.ConvertFromSGF("dc"));
    }

    [Fact]
    public void FreeUserOnTheTenthGetsTheSubscriptionPrompt()
    {
        Start();
        Do("click Start", "click Basics", "click 10", "click Next");
        // For a free user on the tenth problem, Next does not advance.
        Assert.Equal(10, SceneEditor.Instance.currentProblem);
        Assert.False(SceneEditor.Instance.currentUser.subscribed);
        Owned(true);
        // With the product now owned, Next checks the store again and marks the user subscribed.
        Do("click Next");
        Assert.True(SceneEditor.Instance.currentUser.subscribed);
    }

    [Fact]
    public void SubscribeIsRefusedByTheStoreAndGrantedWhenOwned()
    {
        Start();
        // While the product is not owned, Subscribe is refused and the button stays.
        Assert.Contains("[Subscribe]", Do("click Subscribe"));
        Assert.Contains("[11 locked]", Do("click Start", "click Basics"));
        Owned(true);
        // Once the product is owned, Subscribe gives way to Profile and problems past the tenth
        // unlock.
        Assert.Contains("[Profile]", Do("key Escape", "key Escape", "click Subscribe"));
        Assert.Contains("[10]\n[11]\n[12]\n", Do("click Start", "click Basics"));
    }

    [Fact]
    public void OwnedSubscriptionIsGrantedAtStartAndALapsedOneRemoved()
    {
        Owned(true);
        Assert.Contains("[Profile]", Start());
        Assert.StartsWith("== 06_Profile", Do("click Profile"));
        Owned(false);
        // At start a lapsed subscription is removed and the saved user file deleted.
        Assert.Contains("[Subscribe]", Start());
        Assert.False(File.Exists(Path.Combine(dataDir, "userData.json")));
    }

    [Fact]
    public void SignUpShowsTheProfileAndPasswordErrors()
    {
        // A unique name keeps each run from meeting an account left by an earlier one.
        string name = "ada" + Guid.NewGuid().ToString("N");
        Owned(true);
        Start();
        // Solving problem 2 before signing in gives the local record Basics 1/12.
        Do("click Start", "click Basics", "click 2", "click 2,3", "key Escape", "key Escape", "key Escape", "click Profile");
        Do("type UserName " + name, "click Sign in");
        Assert.Contains("MissingPassword", screen);
        // Five characters count as weak, and six are accepted below.
        Assert.Contains("WeakPassword", Do("type Password abcde", "click Sign in"));
        Do("type Password abcdef", "click Sign in");
        Assert.Contains(name + "\nBasics : 1/12\nLife and Death\nLiving : 0/2\nKilling : 0/2\n", screen);
        Assert.DoesNotContain("WeakPassword", screen);
        // The password is never written to the local user file.
        Assert.DoesNotContain("abcdef", File.ReadAllText(Path.Combine(dataDir, "userData.json")));
        Assert.Contains(name + "\nBasics : 1/12\n", Do("click BackButton", "click Profile"));
        Assert.Contains("WrongPassword", Do("type UserName " + name, "type Password wrong1", "click Sign in"));
        // An account that has no record in the database yet keeps the local records.
        Firebase.Auth.FirebaseAuth.DefaultInstance.CreateUserWithEmailAndPasswordAsync("x" + name + "@example.com", "abcdef");
        Assert.EndsWith("x" + name + "\nBasics : 1/12\nLife and Death\nLiving : 0/2\nKilling : 0/2\n", Do("type UserName x" + name, "type Password abcdef", "click Sign in"));
    }

    [Fact]
    public void SignInWithATakenNameMergesRecordsFromTheDatabase()
    {
        string name = "bo" + Guid.NewGuid().ToString("N");
        Owned(true);
        Start();
        Do("click Start", "click Basics", "click 2", "click 2,3", "key Escape", "key Escape", "key Escape");
        Do("click Profile", "type UserName " + name, "type Password abcdef", "click Sign in");
        // Wiping the directory drops the local records, as a fresh install would.
        Directory.Delete(dataDir, true);
        Directory.CreateDirectory(dataDir);
        Start();
        Do("click Start", "click Basics", "click 4", "click 0,1", "key Escape", "key Escape", "key Escape");
        Do("click Profile", "type UserName " + name, "type Password abcdef", "click Sign in");
        // Signing in to the taken name merges the database's problem 2 with the local problem 4,
        // so both show as solved.
        Assert.Contains(name + "\nBasics : 2/12\n", screen);
        Assert.Contains("[2 solved]\n[3]\n[4 solved]\n", Do("click BackButton", "click Start", "click Basics"));
    }
}
