/*
 * Pairs a Button with child objects named Enabled and Disabled; setting Enabled shows one child
 * and hides the other, and reading it returns the Enabled child's own active flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
	internal class SelectionButton
	{
		public SelectionButton(Transform transform)
		{
			button = transform.GetComponent<Button>();
			enabledObj = transform.Find("Enabled").gameObject;
			disabledObj = transform.Find("Disabled").gameObject;
		}

		public bool Enabled
		{
			get
			{
				return enabledObj.activeSelf;
			}
			set
			{
				enabledObj.SetActive(value);
				disabledObj.SetActive(!value);
			}
		}

		GameObject enabledObj;
		GameObject disabledObj;

		public Button button;
	}
}
