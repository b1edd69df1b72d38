using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class Localization : MonoBehaviour
{
	private void Awake()
	{
		TextMeshProUGUI component = base.GetComponent<TextMeshProUGUI>();
		if (component != null)
		{
			component.text = LocalizationManager.GetLocalizedValue(component.text);
			return;
		}
		Text component2 = base.GetComponent<Text>();
		if (component2 != null)
		{
			component2.text = LocalizationManager.GetLocalizedValue(component2.text);
		}
		else
		{
		Debug.LogWarning("Could not apply localization! GameObject path in hierarchy: " + Client.Utility.GetFullPathFromTransform(transform, true, 0, (Transform)null));
    }
		UnityEngine.Object.Destroy(this);
	}
}
