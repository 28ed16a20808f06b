/*
 * Runs one problem on the board. Start reads the chosen problem's SGF file from the streaming
 * assets, draws every point and shows whose turn it is. DoMove then checks each of the player's
 * moves against the main line and plays the line's reply. A wrong move or the end of the line
 * shows the result, and reaching the end also records the problem as solved for the current user.
 */
using System.Collections.Generic;
using System.IO;
using Go;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public Text messageText;
    public AudioManager audioManager;
    public Sprite blackStone;
    public Sprite whiteStone;
    public bool canMakeAMove;
    Game game;
    int moveNumber;

    // Start is called before the first frame update
    void Start()
    {
        SceneEditor sceneEditor = SceneEditor.Instance;
        // Gives, for example, streamingAssetsPath/<category folder>/<problem>.sgf.
        string problemPath = Application.streamingAssetsPath + "/" + sceneEditor.currentCategory.folder + "/" + sceneEditor.currentProblem + ".sgf";
        game = Game.FromSGF(File.ReadAllText(problemPath));
        for (int x = 0; x < game.size; x++)
        {
            for (int y = 0; y < game.size; y++)
            {
                ShowStone(new Point(x, y));
            }
        }

        // Needs at least one main-line move, because the colour of the first one says who plays
        // first.
        string toPlay = game.mainLineColors[0] == Content.Black ? "black_to_play_string" : "white_to_play_string";
        messageText.text = sceneEditor.languageStrings[toPlay].ToString();
        if (game.comment != null)
        {
            messageText.text += " " + sceneEditor.GetTextForCurrentLanguage(game.comment);
        }
        canMakeAMove = true;
    }

    /// <summary>
    /// Plays the player's move; on the main line the line's reply follows, off it the problem is
    /// wrong. When the line is used up the problem is solved.
    /// </summary>
    public void DoMove(Point point, GameObject coordinate)
    {
        // A refused move (an occupied point, or one with no liberty) returns here with no sound
        // and moveNumber unchanged. A legal move is played in the colour the main line expects
        // next, even on a wrong point.
        if (!Play(game.mainLineColors[moveNumber], point)) return;
        audioManager.PlayStoneSound();
        if (!point.Equals(game.mainLine[moveNumber]))
        {
            Finish("wrong");
            return;
        }
        // With a main line of three moves, a right first click takes moveNumber from 0 to 1 and
        // the reply makes it 2. A right second click then makes it 3, which ends the problem.
        moveNumber++;
        if (moveNumber < game.mainLine.Count)
        {
            Play(game.mainLineColors[moveNumber], game.mainLine[moveNumber]);
            moveNumber++;
        }
        if (moveNumber >= game.mainLine.Count)
        {
            Finish("correct");
            // Reached only when the whole line has been played, never after a wrong move.
            SceneEditor.Instance.currentUser.addProblemRecord(SceneEditor.Instance.currentCategory.name, SceneEditor.Instance.currentProblem);
        }
    }

    bool Play(Content color, Point point)
    {
        List<Point> captured = new List<Point>();
        if (!game.Play(color, point, captured)) return false;
        ShowStone(point);
        foreach (Point stone in captured)
        {
            ShowStone(stone);
        }
        return true;
    }

    void ShowStone(Point point)
    {
        Image image = GameObject.Find(point.x + "," + point.y).GetComponent<Image>();
        Content content = game[point];
        image.sprite = content == Content.Black ? blackStone : content == Content.White ? whiteStone : null;
    }

    void Finish(string result)
    {
        canMakeAMove = false;
        messageText.text = SceneEditor.Instance.languageStrings[result].ToString();
    }
}
