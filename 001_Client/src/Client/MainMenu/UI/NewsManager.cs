/*
 * Drives the news banner. Refresh picks the first NewsScreenTheme, in enum order, that
 * MainMenuManager reports as unseen, and shows its localized title under the key "newsTitle" plus
 * the theme. Clicking the banner opens that theme's screen. Update copies the lobby's general
 * newsfeed into the feed label, one entry per line.
 */
using System;
using System.Linq;
using Client.MainMenu.UI.NewsWindow;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    /// <summary>
    /// Баннер новостей на главном экране: первая непрочитанная новость и лента общих новостей; нажатие открывает новость.
    /// </summary>
    internal class NewsManager : MenuView
    {
        private readonly MainMenuManager mainMenuManager;
        private readonly ITextMeshProUGUIAdapter titleLabel;
        private readonly ITextMeshProUGUIAdapter feedLabel;
        private NewsScreenTheme theme;

        public NewsManager(MainMenuManager mainMenuManager) : base(mainMenuManager.canvasTransform, "Prefabs/UI/MainMenu/NewsBanner")
        {
            this.mainMenuManager = mainMenuManager;
            titleLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("TitleText");
            feedLabel = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("FeedText");
            // The lambda reads theme when clicked, so it opens whatever the last Refresh chose.
            Transform.GetComponent<Button>().onClick.AddListener(() => mainMenuManager.OpenNewsScreen(theme));
            Refresh();
        }

        public void Refresh()
        {
            var themes = (NewsScreenTheme[])Enum.GetValues(typeof(NewsScreenTheme));
            // When every theme has been seen, FirstOrDefault gives the enum value 0, so the banner
            // still shows a title and opens that theme.
            theme = themes.FirstOrDefault(t => !mainMenuManager.GetNewsScreenSeen(t));
            titleLabel.Text = LocalizationManager.GetLocalizedValue("newsTitle" + theme);
        }

        public void Update()
        {
            var feed = mainMenuManager.lobbyNetwork.GeneralNewsfeed;
            // A null feed shows an empty label instead of throwing.
            feedLabel.Text = feed == null ? "" : string.Join("\n", feed);
        }
    }
}
