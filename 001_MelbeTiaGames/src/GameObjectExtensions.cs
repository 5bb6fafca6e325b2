using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers on GameObjects (the Component versions in MelbeTiaGames.Tools.ComponentExtensions
/// forward here).
/// </summary>
public static class GameObjectExtensions
{
    /// <summary>
    /// Gets a component that must be on the object, throwing a MissingComponentException naming
    /// the object when it is not.
    /// </summary>
    public static T GetExpectedComponent<T>(this GameObject gameObject)
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            throw new MissingComponentException(string.Format("Expected a {0} on GameObject [{1}].", typeof(T).Name, gameObject.name));
        }

        return component;
    }

    /// <summary>
    /// Gets a component that must be on the object or one of its children, throwing a
    /// MissingComponentException when none is.
    /// </summary>
    public static T GetExpectedComponentInChildren<T>(this GameObject gameObject, bool includeInactive = false)
    {
        T component = gameObject.GetComponentInChildren<T>(includeInactive);
        if (component == null)
        {
            throw new MissingComponentException(string.Format("Expected a {0} in the children of GameObject [{1}].", typeof(T).Name, gameObject.name));
        }

        return component;
    }

    public static bool HasComponent<T>(this GameObject gameObject)
    {
        return gameObject.GetComponent<T>() != null;
    }

    /// <summary>
    /// Gets the component, adding it first if the object has none.
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            component = gameObject.AddComponent<T>();
        }

        return component;
    }

    /// <summary>
    /// Gets the components of the object and its children in a list from ListPool, which the
    /// caller frees.
    /// </summary>
    public static List<T> GetComponentsInChildrenPooled<T>(this GameObject gameObject, bool includeInactive = false)
    {
        List<T> list = ListPool.Allocate<T>();
        gameObject.GetComponentsInChildren<T>(includeInactive, list);
        return list;
    }

    /// <summary>
    /// Gets a value indicating whether the object lives in the scene of the objects kept across
    /// scene loads.
    /// </summary>
    public static bool IsDontDestroyOnLoad(this GameObject gameObject)
    {
        return gameObject.scene.name == "DontDestroyOnLoad";
    }

    /// <summary>
    /// Gets the WorldObject that this object is part of: the nearest one on it or its parents,
    /// or null.
    /// </summary>
    public static WorldObject GetRootWorldObject(this GameObject gameObject)
    {
        return gameObject.GetComponentInParent<WorldObject>();
    }

    /// <summary>
    /// Destroys the object, at once when the game is not playing (in the editor's edit mode).
    /// <paramref name="allowDestroyingAssets"/> only matters there.
    /// </summary>
    public static void DestroyEditorSafe(this GameObject gameObject, bool allowDestroyingAssets = false)
    {
        if (Application.isPlaying)
        {
            Object.Destroy(gameObject);
        }
        else
        {
            Object.DestroyImmediate(gameObject);
        }
    }

    /// <summary>
    /// Instantiates a prefab at <paramref name="position"/> (the editor would keep the link to
    /// the prefab; a played game makes a plain copy).
    /// </summary>
    public static GameObject InstantiateAsPrefabEditorSafe(this GameObject prefab, Vector3 position)
    {
        return prefab.InstantiateAsPrefabEditorSafe(position, Quaternion.identity, true);
    }

    /// <summary>
    /// Instantiates a prefab at <paramref name="position"/> and <paramref name="rotation"/>;
    /// <paramref name="keepPrefabLink"/> only matters in the editor.
    /// </summary>
    public static GameObject InstantiateAsPrefabEditorSafe(this GameObject prefab, Vector3 position, Quaternion rotation, bool keepPrefabLink)
    {
        return Object.Instantiate(prefab, position, rotation);
    }
}
