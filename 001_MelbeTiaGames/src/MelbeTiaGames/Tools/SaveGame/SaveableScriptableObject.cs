namespace MelbeTiaGames.Tools.SaveGame
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using UnityEngine;

    /// <summary>
    /// An asset that saves refer to by its <see cref="SaveableGUID"/>. An asset made without one
    /// (no asset file assigned it) gets a GUID the first time it is asked, derived from its type
    /// and name so that it is the same on every run; an unnamed one gets a random GUID. Copies made
    /// by Instantiate keep the original's.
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
                    Guid guid = Guid.NewGuid();
                    if (!string.IsNullOrEmpty(this.name))
                    {
                        using (MD5 md5 = MD5.Create())
                        {
                            guid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(this.GetType().FullName + "/" + this.name)));
                        }
                    }

                    this.saveableGUID = new SaveableGUID(guid.ToString());
                }

                return this.saveableGUID;
            }
        }
    }
}
