/*
 * A ScriptableObject whose asset name serves as its save lookup key; Create builds one at runtime
 * from a string.
 */
using BitStrap;
using UnityEngine;

public class SaveGameKey : ScriptableObject
{
    public string Key => this.name;

    public static SaveGameKey Create(string key)
    {
        SaveGameKey newKey = ScriptableObject.CreateInstance<SaveGameKey>();
        newKey.name = key;
        return newKey;
    }
}
