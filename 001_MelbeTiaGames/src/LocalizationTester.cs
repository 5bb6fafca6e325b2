/*
 * Debug helper whose methods each switch the LocalizationManager singleton to one language, then
 * write that language's English name into languageText.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MelbeTiaGames.Tools;

public class LocalizationTester : RBMonoBehaviour
{
	/// <summary>
	/// Must be assigned before any setter is called, since each setter writes to it right after
	/// changing the language.
	/// </summary>
	public TextMeshProUGUI languageText;

	public void SetLanguageEnglish()
	{
		Singleton<LocalizationManager>.Instance.SetLanguage(LocalizedLanguage.English);
		this.languageText.text = "English";
	}

	public void SetLanguageFrench()
	{
		Singleton<LocalizationManager>.Instance.SetLanguage(LocalizedLanguage.French);
		this.languageText.text = "French";
	}

	public void SetLanguageGerman()
	{
		Singleton<LocalizationManager>.Instance.SetLanguage(LocalizedLanguage.German);
		this.languageText.text = "German";
	}

	public void SetLanguageSpanish()
	{
		Singleton<LocalizationManager>.Instance.SetLanguage(LocalizedLanguage.Spanish);
		this.languageText.text = "Spanish";
	}

	public void SetLanguageChinese()
	{
		Singleton<LocalizationManager>.Instance.SetLanguage(LocalizedLanguage.Chinese);
		this.languageText.text = "Chinese";
	}

	public void SetLanguageJapanese()
	{
		Singleton<LocalizationManager>.Instance.SetLanguage(LocalizedLanguage.Japanese);
		this.languageText.text = "Japanese";
	}
}
