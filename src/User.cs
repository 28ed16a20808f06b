/*
 * Keeps the player's profile and solved-problem records in a JSON file and mirrors them to a
 * Firebase Realtime Database. The constructor loads the file or creates an empty profile. Sign-up
 * and sign-in go through Firebase Auth, using the username plus a fixed domain as the email, and
 * every outcome is reported through SceneEditor.Instance.SignInCheck. A successful sign-in fetches
 * the remote record and merges its solved problems into the local ones. Each change goes through
 * saveUserDataJson, which always writes the file and uploads only after a Firebase user has been
 * obtained.
 */
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Unity.Editor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Shape of the local file. JsonUtility writes only [Serializable] types with public fields, and
/// the password field is marked NonSerialized, so it is left out of the JSON text.
/// </summary>
[Serializable]
class UserData {
    public string userName;
    public string firstName;
    public string lastName;
    [NonSerialized] public string password;
    public bool previouslySignedIn;
    public List<ProblemRecord> problemRecordList;
    public bool subscribed;
    public UserData(string userName, string firstName, string lastName, string password, bool previouslySignedIn, List<ProblemRecord> problemRecordList, bool subscribed)
    {
        this.userName = userName;
        this.firstName = firstName;
        this.lastName = lastName;
        this.password = password;
        this.previouslySignedIn = previouslySignedIn;
        this.problemRecordList = problemRecordList;
        this.subscribed = subscribed;
    }
}

/// <summary>
/// Shape of the remote record under users/&lt;UserId&gt;. It leaves out the password and
/// previouslySignedIn.
/// </summary>
[Serializable]
class UserDataForFirebase
{
    public string userName;
    public string firstName;
    public string lastName;
    public List<ProblemRecord> problemRecordList;
    public bool subscribed;
    public UserDataForFirebase(string userName, string firstName, string lastName,List<ProblemRecord> problemRecordList, bool subscribed)
    {
        this.userName = userName;
        this.firstName = firstName;
        this.lastName = lastName;
        this.problemRecordList = problemRecordList;
        this.subscribed = subscribed;
    }
}

/// <summary>
/// The records are keyed by category name, with at most one ProblemRecord per name, each holding
/// the numbers of the problems solved in that category.
/// </summary>
[Serializable]
public class User
{
    public string userName;
    public string firstName;
    public string lastName;
    public string password;
    public bool previouslySignedIn;
    public List<ProblemRecord> problemRecordList;
    /// <summary>
    /// Set once by the constructor and used by every save and by signOutUser.
    /// </summary>
    string userDataPath;
    public bool subscribed;
    /// <summary>
    /// firebaseUser is set only after a sign-up or sign-in succeeds. Until then
    /// saveUserDataToFirebase returns at once, so earlier saves stay local.
    /// </summary>
    FirebaseAuth auth;
    FirebaseUser firebaseUser;

    /// <summary>
    /// Database URL handed to the editor extension before each database access.
    /// </summary>
    string FIREBASE_URL = "https://YOUR-PROJECT-ID.firebaseio.com/";

    /// <summary>
    /// subscribed is reset first and then overwritten by the file if one exists. With no file, an
    /// empty record list is saved; firebaseUser is still null here, so that save only writes the
    /// file.
    /// </summary>
    public User(string _userDataPath)
    {
        Debug.Log("START USER");
        userDataPath = _userDataPath;
        subscribed = false;
        if (!loadDataJson())
        {
            problemRecordList = new List<ProblemRecord>();
            saveUserDataJson(true);
        }
    }

    /// <summary>
    /// Signs in again with the stored name and password, but only when an earlier sign-in was
    /// recorded.
    /// </summary>
    public void SignInAgain()
    {
        if (previouslySignedIn)
        {
            Debug.Log("try signing in to firebase");
            signInUser(userName, password);
        } else
        {
            Debug.Log("don not sign in again");
        }
    }

    /// <summary>
    /// The local password variable hides the field of the same name, which is why the success path
    /// writes this.password.
    /// </summary>
    public void signUpUser(string _userName, string _password)
    {
        string email = _userName + "@example.com";
        string password = _password;
        Debug.Log("sign");
        auth = FirebaseAuth.DefaultInstance;
        Debug.Log("sign2");
        auth.CreateUserWithEmailAndPasswordAsync(email,password).ContinueWith(task =>
        {
            if (task.IsCanceled)
            {
                Debug.LogError("CreateUserWithEmailAndPasswordAsync was canceled.");
                SceneEditor.Instance.SignInCheck("fail");
                return;
            }
            if (task.IsFaulted)
            {
                var aggregateException = task.Exception;
                if (aggregateException != null)
                {
                    Firebase.FirebaseException firebaseEx = null;
                    foreach (var exception in aggregateException.InnerExceptions)
                    {
                        firebaseEx = exception as Firebase.FirebaseException;
                        if (firebaseEx != null)
                        {
                            break;
                        }
                    }
                    // The first FirebaseException among the inner exceptions decides the message.
                    // If there is none, the null code matches no case and "DefaultError" is sent.
                    // An email already in use switches to signInUser with the same credentials, so
                    // sign-up also logs existing accounts in.
                    switch (firebaseEx?.ErrorCode)
                    {
                        case (int)AuthError.MissingPassword:
                            SceneEditor.Instance.SignInCheck("MissingPassword");
                            break;
                        case (int)AuthError.WeakPassword:
                            SceneEditor.Instance.SignInCheck("WeakPassword");
                            break;
                        case (int)AuthError.EmailAlreadyInUse:
                            signInUser(_userName, _password);
                            break;
                        default:
                            SceneEditor.Instance.SignInCheck("DefaultError");
                            break;
                    }
                }
                return;
            }

            // Firebase user has been created.
            firebaseUser = task.Result;

            Debug.LogFormat("Firebase user created successfully: {0} ({1})",
                firebaseUser.DisplayName, firebaseUser.UserId);

            previouslySignedIn = true;
            userName = _userName;
            this.password = _password;
            // firebaseUser is set by now, so this save also uploads the profile.
            saveUserDataJson();
            SceneEditor.Instance.SignInCheck("success");
        });
    }

    /// <summary>
    /// After authentication it reads users/&lt;UserId&gt; and merges the remote records into the
    /// local ones before reporting success. The merged data is saved only to the file, not uploaded
    /// again.
    /// </summary>
    public void signInUser(string _userName, string _password)
    {
        string email = _userName + "@example.com";
        string password = _password;

        auth = FirebaseAuth.DefaultInstance;
        Credential credential = EmailAuthProvider.GetCredential(email, password);
        auth.SignInWithCredentialAsync(credential).ContinueWith(task =>
        {
            if (task.IsCanceled)
            {
                Debug.LogError("SignInWithCredentialAsync was canceled.");
                SceneEditor.Instance.SignInCheck("fail");
                return;
            }
            if (task.IsFaulted)
            {
                var aggregateException = task.Exception;
                if (aggregateException != null)
                {
                    Firebase.FirebaseException firebaseEx = null;
                    foreach (var exception in aggregateException.InnerExceptions)
                    {
                        firebaseEx = exception as Firebase.FirebaseException;
                        if (firebaseEx != null)
                        {
                            break;
                        }
                    }
                    // As in signUpUser, a missing FirebaseException ends in "DefaultError". The
                    // error is logged whether or not a message was sent.
                    switch (firebaseEx?.ErrorCode)
                    {
                        case (int)AuthError.WrongPassword:
                            SceneEditor.Instance.SignInCheck("WrongPassword");
                            break;
                        default:
                            SceneEditor.Instance.SignInCheck("DefaultError");
                            break;
                    }
                }
                Debug.LogError("SignInWithCredentialAsync encountered an error: " + task.Exception);
                return;
            }

            firebaseUser = task.Result;
            Debug.LogFormat("User signed in successfully: {0} ({1})",
                firebaseUser.DisplayName, firebaseUser.UserId);

            previouslySignedIn = true;
            userName = _userName;
            this.password = _password;


            FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, FIREBASE_URL);
            FirebaseDatabase.DefaultInstance
            .GetReference("users/" + firebaseUser.UserId).GetValueAsync().ContinueWith(task2 =>
            {
                if (task2.IsFaulted)
                {
                    SceneEditor.Instance.SignInCheck("fail");
                }
                else if (task2.IsCompleted)
                {
                    DataSnapshot snapshot = task2.Result;
                    string jsonUserData = snapshot.GetRawJsonValue();

                    UserDataForFirebase newUserInfo = JsonUtility.FromJson<UserDataForFirebase>(jsonUserData);
                    // A null result leaves the local records and subscription unchanged.
                    if (newUserInfo != null)
                    {
                        updateProblemRecordList(newUserInfo.problemRecordList);
                        subscribed = newUserInfo.subscribed;
                    }
                    saveUserDataJson(false);
                    SceneEditor.Instance.SignInCheck("success");
                }
            });


        });
    }

    /// <summary>
    /// Merges records by category name. New categories are appended, and existing ones become the
    /// set union of their numbers, old ones first: local [1,3] merged with remote [3,5] gives
    /// [1,3,5].
    /// </summary>
    private void updateProblemRecordList(List<ProblemRecord> newProblemRecordList)
    {
        Debug.Log("RECORD");
        foreach (var newProblemRecord in newProblemRecordList)
        {
            var oldProblemRecord = problemRecordList.Find((x) => x.categoryName == newProblemRecord.categoryName);
            if (oldProblemRecord == null)
            {
                problemRecordList.Add(newProblemRecord);
            } else
            {
                var unionProblemRecord = oldProblemRecord.lastSolvedProblems.Union(newProblemRecord.lastSolvedProblems);

                oldProblemRecord.lastSolvedProblems = unionProblemRecord.ToList();

                Debug.Log(oldProblemRecord.categoryName);
            }
        }
    }


    /// <summary>
    /// Deleting a missing file does not throw. The fields in memory are kept; only the next
    /// constructor starts fresh.
    /// </summary>
    public void signOutUser()
    {
        Debug.Log(userDataPath + " is deleted.");
        File.Delete(userDataPath);
    }

    public void GrantSubscription()
    {
        subscribed = true;
        saveUserDataJson();
    }

    /// <summary>
    /// Clearing previouslySignedIn as well stops SignInAgain from logging back in.
    /// </summary>
    public void RemoveSubscription()
    {
        subscribed = false;
        previouslySignedIn = false;
        saveUserDataJson();
    }

    /// <summary>
    /// Replaces the whole users/&lt;UserId&gt; node with the given JSON. The returned task is not
    /// awaited or checked.
    /// </summary>
    void saveUserDataToFirebase(string jsonString)
    {
        if (firebaseUser == null) return;
        FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, FIREBASE_URL);
        DatabaseReference reference = FirebaseDatabase.DefaultInstance.RootReference;

        Debug.Log("saveUserDataToFirebase");

        reference.Child("users").Child(firebaseUser.UserId).SetRawJsonValueAsync(jsonString);
    }

    /// <summary>
    /// Copies the saved fields into this object and returns true; returns false when there is no
    /// file, which tells the constructor to create one. The using declaration closes the reader
    /// when the method returns.
    /// </summary>
    bool loadDataJson()
    {
        Debug.Log(userDataPath);
        if (File.Exists(userDataPath))
        {
            using StreamReader reader = new StreamReader(userDataPath);
            string jsonString = reader.ReadToEnd();

            UserData loadedData = JsonUtility.FromJson<UserData>(jsonString);
            userName = loadedData.userName;
            password = loadedData.password;
            previouslySignedIn = loadedData.previouslySignedIn;
            problemRecordList = loadedData.problemRecordList;
            subscribed = loadedData.subscribed;
            return true;
        }
        return false;
    }



    /// <summary>
    /// Saves only when something changes. A new category gets a record holding this number, and a
    /// number already in the list is ignored, so each list stays free of duplicates.
    /// </summary>
    public void addProblemRecord(string categoryName, int problemNo)
    {
        ProblemRecord problemRecord = problemRecordList.Find((x) => x.categoryName == categoryName);
        if (problemRecord == null)
        {
            Debug.Log("ADD_NEW_RECORD");
            problemRecord = new ProblemRecord(categoryName);
            problemRecord.lastSolvedProblems.Add(problemNo);
            problemRecordList.Add(problemRecord);
            saveUserDataJson();
        }
        else
        {
            if (!problemRecord.lastSolvedProblems.Contains(problemNo))
            {
                Debug.Log("UPDATE_RECORD");
                problemRecord.lastSolvedProblems.Add(problemNo);
                saveUserDataJson();
            }
        }
    }

    public bool solvedProblem(string categoryName, int problemNo)
    {
        ProblemRecord problemRecord = problemRecordList.Find((x) => x.categoryName == categoryName);
        if (problemRecord != null)
        {
            if (problemRecord.lastSolvedProblems.Contains(problemNo))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the size of the category's list, which the duplicate checks in addProblemRecord and
    /// the union merge keep equal to the number of distinct problems solved; an unknown category
    /// gives 0.
    /// </summary>
    public int totalSolvedProblemsInCategory(string categoryName)
    {
        ProblemRecord problemRecord = problemRecordList.Find((x) => x.categoryName == categoryName);
        if (problemRecord != null)
        {
            return problemRecord.lastSolvedProblems.Count;
        }

        return 0;
    }

    /// <summary>
    /// Always writes the local file. Uploading happens only when sendToFirebase is true and a
    /// Firebase user is signed in. Both data objects share the same problemRecordList instance.
    /// </summary>
    public void saveUserDataJson(bool sendToFirebase = true)
    {
        Debug.Log("saveUserDataJson");
        UserData userData = new UserData(userName, firstName, lastName, password, previouslySignedIn, problemRecordList, subscribed);
        string jsonString = JsonUtility.ToJson(userData);
        File.WriteAllText(userDataPath, jsonString);

        UserDataForFirebase userDataFirebase = new UserDataForFirebase(userName, firstName, lastName, problemRecordList, subscribed);
        if (sendToFirebase)
        {
            string jsonStringFirebase = JsonUtility.ToJson(userDataFirebase);
            saveUserDataToFirebase(jsonStringFirebase);
        }
    }
}
