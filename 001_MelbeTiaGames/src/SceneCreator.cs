/*
 * Builds an empty runtime scene with the given name, fills it with a clone of each configured
 * prefab, and returns it; SceneLoader uses this when it is given a creator.
 */
using BitStrap;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneCreator : Singleton<SceneCreator>
{
    [SerializeField]
    [Tooltip("The GameObjects or prefabs to clone into new scenes.")]
    private GameObject[] defaultPrefabsInScene;

    public Scene CreateScene(string sceneName)
    {
        Scene newScene = SceneManager.CreateScene(sceneName);
        foreach (GameObject prefab in this.defaultPrefabsInScene)
        {
            // Instantiate puts the clone in the active scene, so it has to be moved into the new
            // scene explicitly.
            SceneManager.MoveGameObjectToScene(GameObject.Instantiate(prefab), newScene);
        }

        return newScene;
    }
}
