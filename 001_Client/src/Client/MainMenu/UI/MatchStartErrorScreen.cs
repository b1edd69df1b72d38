/*
 * Creates the error screen prefab under the given canvas once and toggles it by animation only:
 * Show and Hide play the "ShowMenuView" and "HideMenuView" clips, and clicking either the screen
 * itself or its child button hides it.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    public class MatchStartErrorScreen
    {
        private Animation animation;

        public MatchStartErrorScreen(Transform canvasTransform)
        {
            var prefab = Resources.Load<Transform>("Prefabs/UI/MainMenu/ErrorScreen");
            var errorScreen = Object.Instantiate(prefab, canvasTransform, false);
            errorScreen.GetComponent<Button>().onClick.AddListener(Hide);
            errorScreen.FindChildComponent<Button>("Button").onClick.AddListener(Hide);
            animation = errorScreen.GetComponent<Animation>();
        }

        public void Hide()
        {
            animation.Play("HideMenuView");
        }

        public void Show()
        {
            animation.Play("ShowMenuView");
        }
    }
}
