using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MelbeTiaGames.Host
{
    /// <summary>
    /// What scene files hold besides scripts: child objects, data assets and blank art.
    /// </summary>
    public static class Objects
    {
        /// <summary>
        /// Registers <paramref name="build"/> as the scene <paramref name="sceneName"/>: the scripts
        /// it creates get their serialized fields as the scene file would hold them.
        /// </summary>
        public static void RegisterScene(string sceneName, Action build)
        {
            SceneManager.RegisterSceneBuilder(
                sceneName,
                () =>
                {
                    build();
                    foreach (GameObject root in SceneManager.GetSceneByName(sceneName).GetRootGameObjects())
                    {
                        Objects.FillScripts(root);
                    }
                });
        }

        /// <summary>
        /// Creates the prefab asset <paramref name="name"/> built by <paramref name="build"/>; its
        /// scripts get their serialized fields as the prefab file would hold them.
        /// </summary>
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            return EngineLoop.CreatePrefab(
                name,
                go =>
                {
                    build(go);
                    Objects.FillScripts(go);
                });
        }

        /// <summary>
        /// Creates the child <paramref name="name"/> of <paramref name="parent"/> (a root when null)
        /// with <paramref name="components"/>.
        /// </summary>
        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            GameObject child = new GameObject(name, components);
            if (parent != null)
            {
                child.transform.SetParent(parent.transform, false);
            }

            return child;
        }

        /// <summary>
        /// Creates the child <paramref name="name"/> of <paramref name="parent"/> holding a
        /// <typeparamref name="T"/> and returns that component.
        /// </summary>
        public static T Add<T>(GameObject parent, string name)
            where T : Component
        {
            return Objects.Child(parent, name).AddComponent<T>();
        }

        /// <summary>
        /// Creates the data asset <paramref name="name"/> of type <typeparamref name="T"/>, its
        /// serialized fields as a newly made asset file holds them.
        /// </summary>
        public static T Asset<T>(string name)
            where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            asset.name = name;
            return asset;
        }

        /// <summary>
        /// A child image showing a blank 1x1 sprite in place of art.
        /// </summary>
        public static Image Image(GameObject parent, string name)
        {
            Image image = Objects.Add<Image>(parent, name);
            image.sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
            return image;
        }

        private static void FillScripts(GameObject root)
        {
            foreach (MonoBehaviour script in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (script.GetType().Assembly == typeof(RBMonoBehaviour).Assembly)
                {
                    script.Filled();
                }
            }
        }
    }
}
