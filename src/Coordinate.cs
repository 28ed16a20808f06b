/*
 * Board intersection that, when clicked, passes its grid point and its own object to the
 * GameManager found by name, unless moves are currently blocked.
 */
using UnityEngine;

public class Coordinate : MonoBehaviour
{
    GameManager gameManager;
    public int x;
    public int y;
    public Go.Point point;
    // Start is called before the first frame update
    void Start()
    {
        gameManager = GameObject.Find("GameManager").GetComponent<GameManager>();
        // The point is built once at Start, so later changes to x or y do not reach it.
        point = new Go.Point(x, y);
    }

    public void CoordinateClicked()
    {
        if (!gameManager.canMakeAMove) return;
        gameManager.DoMove(point, this.gameObject);
    }

}
