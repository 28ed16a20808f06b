/*
 * Button handlers that send back and main-menu navigation to the SceneEditor singleton.
 */
using UnityEngine;

public class BackButton : MonoBehaviour
{

    public void LoadPreviousScene()
    {
        SceneEditor.Instance.LoadPreviousScene();
    }

    public void LoadStartScene()
    {
        SceneEditor.Instance.LoadMainMenu();
    }
}
