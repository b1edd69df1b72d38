using Client.UI;
using UnityEngine;

namespace Client.Game.HUD
{
    /// <summary>
    /// The panel that tells what a skill does (its "Title" and "Text"); hidden until shown.
    /// </summary>
    public class Description : MonoBehaviour
    {
        void Awake()
        {
            gameObject.SetActive(false);
        }

        public void Show(string title, string text)
        {
            transform.FindChildComponent<ITextMeshProUGUIAdapter>("Title").Text = title;
            transform.FindChildComponent<ITextMeshProUGUIAdapter>("Text").Text = text;
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
