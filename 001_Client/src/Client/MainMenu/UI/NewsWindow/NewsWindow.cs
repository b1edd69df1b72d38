/*
 * Builds a tabbed news window by pairing the i-th child of Buttons with the i-th child of Screens
 * and the NewsScreenTheme whose value is i. SetScreen activates one pair, which also marks that
 * page seen, and raises OnScreenOpened. Link clicks from any page are re-raised as
 * OnScreenLinkClick. Show reopens the last selected page, starting with FastLoading.
 */
using System;
using UnityEngine;

namespace Client.MainMenu.UI.NewsWindow
{
    class NewsWindow : MenuView
    {
        public event Action<NewsScreenTheme> OnScreenLinkClick;

        public event Action<NewsScreenTheme> OnScreenOpened;

        private SelectionButton[] screenButtons;
        private NewsScreen[] screens;

        private NewsScreenTheme curScreen = NewsScreenTheme.FastLoading;

        public NewsWindow(Transform parent) : base(parent, "Prefabs/UI/MainMenu/NewsWindow")
        {
            var buttonsTransform = Transform.Find("Buttons");
            var screensTransform = Transform.Find("Screens");

            // Both checks run before any page is built, so a prefab and enum that disagree fail at
            // construction rather than tying a button to the wrong page.
            if (buttonsTransform.childCount != screensTransform.childCount)
                throw new NotImplementedException("Buttons count must be equals screens count");

            int buttonsCount = buttonsTransform.childCount;
            screenButtons = new SelectionButton[buttonsCount];
            screens = new NewsScreen[buttonsCount];

            for (int i = 0; i < buttonsCount; i++)
            {
                if (!Enum.IsDefined(typeof(NewsScreenTheme), i))
                {
                    throw new NotImplementedException("NewsScreenTheme enum must contain a value for each screen number");
                }
                // theme is declared inside the loop body, so each button listener captures its own
                // value instead of a shared index.
                var theme = (NewsScreenTheme)i;
                screenButtons[i] = new SelectionButton(buttonsTransform.GetChild(i));
                screens[i] = new NewsScreen(screensTransform.GetChild(i), theme);
                screenButtons[i].button.onClick.AddListener(() => SetScreen(theme));
                screens[i].OnLinkClick = (thm) => 
                {
                    OnScreenLinkClick?.Invoke(thm);
                };
            }
        }

        public bool GetScreenSeen(NewsScreenTheme theme)
        {
            var index = (int)theme;
            // A theme past the last built page counts as unseen.
            if (index >= screens.Length)
                return false;
            return screens[index].GetIsSeen();
        }

        public void SetScreen(NewsScreenTheme theme)
        {
            int index = (int)theme;
            for (int i = 0; i < screenButtons.Length; i++)
            {
                // The chained assignment gives the button and the page the same flag. Enabling the
                // page stores its seen mark before OnScreenOpened runs, so listeners already see
                // it as seen.
                screenButtons[i].Enabled = screens[i].Enabled = (i == index);
            }
            curScreen = theme;
            OnScreenOpened?.Invoke(theme);
        }

        public override void Show()
        {
            SetScreen(curScreen);
            base.Show();
        }

        public bool GetHasUnseenScreen()
        {
            foreach (var screen in screens)
            {
                if (!screen.GetIsSeen())
                    return true;
            }
            return false;
        }
    }
}
