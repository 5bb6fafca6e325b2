// Stand-in for the Unity engine's ScriptableObject: a data asset created from code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base class of data assets.
    /// </summary>
    public class ScriptableObject : Object
    {
        /// <summary>Creates an instance of the asset type T, its serialized fields filled.</summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            ObjectCloner.Fill(asset);
            return asset;
        }
    }
}
