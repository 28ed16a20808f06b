/*
 * UI button handlers that open a problems scene through the SceneEditor, keyed either by this
 * button's name string or by its Category object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CategoryButton : MonoBehaviour
{

    public string name;
    public Category category;
    public List<GameObject> subItems;

    public void LoadProblemsScene(GameObject textGo)
    {
        SceneEditor.Instance.LoadProblemsScene(name);
    }

    public void LoadSubcategoryProblemsScene()
    {
        SceneEditor.Instance.LoadSubcategoryProblemsScene(category);
    }

}
