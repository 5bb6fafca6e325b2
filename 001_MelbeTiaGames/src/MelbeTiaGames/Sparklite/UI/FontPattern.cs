/*
 * Stores one array of font layers per supported language as an editor-created asset and hands back
 * the set for a given language or the current one. CurrentLayerSet asks the LocalizationManager
 * singleton for the active language and defers to GetLayerSet, which maps each of seven languages
 * to its serialized array.
 */
namespace MelbeTiaGames.Sparklite.UI
{
    using System;
    using TMPro;
    using MelbeTiaGames.Tools;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Font Pattern holds the set of font layers used for each supported language.
    /// </summary>
    [CreateAssetMenu(fileName = "FontPattern", menuName = "Studio/Font Pattern")]
    public class FontPattern : ScriptableObject
    {
        [SerializeField]
        private FontLayer[] english;

        [SerializeField]
        private FontLayer[] spanish;

        [SerializeField]
        private FontLayer[] french;

        [SerializeField]
        private FontLayer[] german;

        [SerializeField]
        private FontLayer[] chinese;

        [SerializeField]
        private FontLayer[] traditionalChinese;

        [SerializeField]
        private FontLayer[] japanese;

        /// <summary>
        /// Falls back to the English set when no LocalizationManager instance exists, so the asset
        /// can still be read without one.
        /// </summary>
        public FontLayer[] CurrentLayerSet
        {
            get
            {
                if (Singleton<LocalizationManager>.Instance != null)
                {
                    return this.GetLayerSet(Singleton<LocalizationManager>.Instance.CurrentLanguage);    
                }
                else
                {
                    return this.GetLayerSet(LocalizedLanguage.English);
                }
                
            }
        }

        /// <summary>
        /// A language outside the seven cases throws ArgumentException rather than returning null;
        /// the array returned is the serialized field itself, so changing its elements changes the
        /// asset's data.
        /// </summary>
        public FontLayer[] GetLayerSet(LocalizedLanguage language)
        {
            switch (language)
            {
                case LocalizedLanguage.English:
                    return this.english;
                case LocalizedLanguage.French:
                    return this.french;
                case LocalizedLanguage.German:
                    return this.german;
                case LocalizedLanguage.Spanish:
                    return this.spanish;
                case LocalizedLanguage.Chinese:
                    return this.chinese;
                case LocalizedLanguage.TraditionalChinese:
                    return this.traditionalChinese;
                case LocalizedLanguage.Japanese:
                    return this.japanese;
                default:
                    throw new ArgumentException(string.Format("Trying to GetLayerSet [{0}] but language not defined in FontStyle", language));
            }
        }

        /// <summary>
        /// Defines a layer that belongs to a pattern. 
        /// Definitions are kept in FontPattern for reuse. The layers combine to create 
        /// an entire text style.
        /// </summary>
        [System.Serializable]
        public class FontLayer
        {
            public string Name;

            // Font
            public TMP_FontAsset Font;
            public FontStyle Style;

            // Materials
            public Material FontMaterial;
            /// <summary>
            /// Starts as Unity's default ColorBlock so a layer added in the inspector gets usable
            /// state colours instead of the all-zero struct default.
            /// </summary>
            public ColorBlock Colors = ColorBlock.defaultColorBlock;
        }
    }
}
