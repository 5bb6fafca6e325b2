namespace MelbeTiaGames.Tools.SaveGame
{
    using UnityEngine;

    /// <summary>
    /// An asset that saves refer to by its <see cref="SaveableGUID"/>. An asset without one gets a
    /// new GUID the first time it is asked; copies made by Instantiate keep the original's.
    /// </summary>
    public abstract class SaveableScriptableObject : ScriptableObject
    {
        [SerializeField]
        private SaveableGUID saveableGUID;

        public SaveableGUID SaveableGUID
        {
            get
            {
                if (!this.saveableGUID.IsSet)
                {
                    this.saveableGUID = new SaveableGUID(System.Guid.NewGuid().ToString());
                }

                return this.saveableGUID;
            }
        }
    }
}
