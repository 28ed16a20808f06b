using UnityEngine;

public class CategoryContent : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Fills this object with whatever category list SceneEditor currently holds, once on
        // start.
        SceneEditor.Instance.SetCategoryContent(this.gameObject, SceneEditor.Instance.currentCategoryList);
    }
    
}
