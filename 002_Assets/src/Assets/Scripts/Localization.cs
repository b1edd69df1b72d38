/*
 * On Awake, treats the text already on this object's TextMeshProUGUI, or else its legacy Text, as
 * a lookup key and replaces it with LocalizationManager's value for that key.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class Localization : MonoBehaviour
{
	private void Awake()
	{
		TextMeshProUGUI textMeshPro = GetComponent<TextMeshProUGUI>();
		if (textMeshPro != null)
		{
			textMeshPro.text = LocalizationManager.GetLocalizedValue(textMeshPro.text);
			return;
		}
		Text text = GetComponent<Text>();
		if (text != null)
		{
			text.text = LocalizationManager.GetLocalizedValue(text.text);
		}
		else
		{
			// Neither text component is present, so the object's hierarchy path is logged to help
			// find it.
			Debug.LogWarning("Could not apply localization! GameObject path in hierarchy: " + Client.Utility.GetFullPathFromTransform(transform, true, 0, null));
		}
		UnityEngine.Object.Destroy(this);
	}
}
