/*
 * Sets up the next-problem button when the panel starts, based on the SceneEditor's current
 * problem, category and user.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameButtonsPanel : MonoBehaviour
{
    public Button previousButton;
    public Button undoButton;
    public Button hintButton;
    public Button resetButton;
    public Button nextButton;
    // Start is called before the first frame update
    void Start()
    {
        // On the category's last problem the button is disabled and gets no listener.
        if (SceneEditor.Instance.currentProblem == SceneEditor.Instance.currentCategory.totalProblems)
        {
            nextButton.interactable = false;
        } else
        {
            if (SceneEditor.Instance.currentUser.subscribed) nextButton.onClick.AddListener(LoadNextProblem);
            else
            {
                // Unsubscribed users on problem 10 get the subscription purchase instead of the
                // next problem, while problem 9 still advances normally.
                if (SceneEditor.Instance.currentProblem == 10) nextButton.onClick.AddListener(BuySubscription); 
                else nextButton.onClick.AddListener(LoadNextProblem); 
            }
        }
    }

    void BuySubscription()
    {
        SceneEditor.Instance.GetComponent<Purchaser>().BuySubscription();
    }

    void LoadNextProblem()
    {
        SceneEditor.Instance.LoadNextProblem();
    }
}
