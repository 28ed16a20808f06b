/*
 * A category's name with the numbers of its solved problems, a list that starts empty.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ProblemRecord
{
    public string categoryName;
    public List<int> lastSolvedProblems;

    public ProblemRecord(string categoryName)
    {
        this.categoryName = categoryName;
        lastSolvedProblems = new List<int>();
    }
}
