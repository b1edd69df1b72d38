/*
 * Wraps one news page, which scrolls to the top and records a seen flag in PlayerPrefs when
 * enabled. Its optional link button forwards the page's theme. The flag's key is a fixed prefix
 * plus a hash of the page's text, so changed text reads as unseen again.
 */
using Client.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.NewsWindow
{
    class NewsScreen
    {
        private Transform transform;
        private NewsScreenTheme theme;
        private ScrollRect scrollRect;

        public Action<NewsScreenTheme> OnLinkClick { get; set; }

        public NewsScreen(Transform transform, NewsScreenTheme theme)
        {
            this.transform = transform;
            this.theme = theme;
            scrollRect = transform.FindChildComponent<ScrollRect>("ViewPort");
            var button = transform.Find("ViewPort/Content/Button");
            playerPrefsKey = $"{playerPrefsKeyPrefix}{Animator.StringToHash(transform.FindChildComponent<ITextMeshProUGUIAdapter>("ViewPort/Content/Text").Text)}";
            // Pages without a Button child get no link, because Unity's object bool check skips
            // the wiring for a missing child.
            if (button)
            {
                button.GetComponent<Button>().onClick.AddListener(() => {
                    OnLinkClick?.Invoke(theme);
                });
            }
        }

        public NewsScreenTheme GetTheme()
        {
            return theme;
        }

        public bool Enabled
        {
            get => transform.gameObject.activeSelf;
            set
            {
                // Only enabling marks the page seen. A vertical normalized position of 1 is the
                // top of the scroll view.
                if (value)
                {
                    PlayerPrefs.SetInt(playerPrefsKey, 1);
                    scrollRect.verticalNormalizedPosition = 1;
                }
                transform.gameObject.SetActive(value);
            }
        }

        const string playerPrefsKeyPrefix = "NewsScreenSeen_";
        string playerPrefsKey;
        public bool GetIsSeen()
        {
            return Convert.ToBoolean(PlayerPrefs.GetInt(playerPrefsKey, 0));
        }
    }
}
