/*
 * A serializable holder for a scene path string, empty by default and read through Path.
 */
using System;
using UnityEngine;

[Serializable]
public class SceneReference
{
    [SerializeField] private string path;

    public SceneReference()
    {
        this.path = string.Empty;
    }

    public string Path
    {
        get
        {
            return this.path;
        }
    }
}
