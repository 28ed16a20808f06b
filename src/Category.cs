/*
 * Serializable category node holding display names, a folder, a problem count and nested
 * subcategories, which InitSubCategoryList copies into a list.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

[Serializable]
public class Category
{
    public String name;
    public String name_tr;
    public String folder;
    public int totalProblems;
    public Category[] subcategories;

    public List<Category> subcategoryList;

    public Category(string _name, string _name_tr, string _folder, int _totalProblems, Category[] _subcategories)
    {
        name = _name;
        name_tr = _name_tr;
        folder = _folder;
        totalProblems = _totalProblems;
    }

    public void InitSubCategoryList()
    {
        Debug.Log("InitSubCategoryList");
        Debug.Log(subcategoryList.Count);
        // The list is rebuilt only when the array has entries; with an empty array the previous
        // subcategoryList is left unchanged.
        if (subcategories.Length > 0 )
        {
            subcategoryList = new List<Category>();
            for (int i = 0; i < subcategories.Length; i++)
            {
                subcategoryList.Add(subcategories[i]);
            }
        }
    }

}
