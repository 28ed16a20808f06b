using System;
using UnityEngine;

public static class JsonHelper
{
    /// <summary>
    /// JsonUtility reads objects only, so the array is read as the field of a wrapper object.
    /// </summary>
    public static T[] FromJson<T>(string json)
    {
        Wrapper<T> wrapper = JsonUtility.FromJson<Wrapper<T>>("{\"items\":" + json + "}");
        return wrapper.items;
    }

    [Serializable]
    class Wrapper<T>
    {
        public T[] items;
    }
}
