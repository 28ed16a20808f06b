/*
 * Shows the profile screen. Start asks the current user to sign in again, and the Sign in button
 * hands the typed name and password to signUpUser. SignInSuccessful clears and refills the
 * content, while SignInFailed shows the message.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProfileManager : MonoBehaviour
{
    public InputField userNameInput;
    public InputField passwordInput;
    public Text messageText;
    public GameObject content;
    public Text userNameText;

    // Start is called before the first frame update
    void Start()
    {
        SceneEditor.Instance.currentUser.SignInAgain();
    }

    public void SignIn()
    {
        SceneEditor.Instance.currentUser.signUpUser(userNameInput.text, passwordInput.text);
    }

    public void SignInSuccessful()
    {
        messageText.text = "";
        foreach (Transform child in content.transform) Destroy(child.gameObject);
        SceneEditor.Instance.SetProfileContent(content, userNameText);
    }

    public void SignInFailed(string message)
    {
        messageText.text = message;
    }
}
