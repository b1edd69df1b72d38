/*
 * Shows the popup announcing a new league. The constructor binds the prefab's children by path and
 * wires the continue button to OnContinueClick. Init picks the icon, chest, text and particle
 * visibility for one league change, and Hide also switches off both particle effects.
 */
using Client.UI;
using GameClient.UI.MainMenu;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.NewLeagueWindow
{
    class NewLeagueWindow : MenuView
    {
        public event Action OnContinueClick;

        private GameObject chestGameObject;
        private LeagueIcon leagueIcon;
        private GameObject rankDecreasedTextObj;

        const string leagueIconsPath = "";

        private GameObject progressParticle, regressParticle;

        private LeagueIcon leagueIconMask;

        public NewLeagueWindow(Transform parent)
            : base(parent, "Prefabs/UI/MainMenu/NewLeagueWindow") 
        {
            chestGameObject = Transform.Find("WindowBg/Chest").gameObject;
            var downloadableIcon = Transform.FindChildComponent<DownloadableIcon>("WindowBg/LeagueImgFill/Image");
            var downloadableIconFill = Transform.FindChildComponent<DownloadableIcon>("WindowBg/LeagueBgImgFill/Image");
            leagueIcon = new LeagueIcon(downloadableIcon, downloadableIconFill);

            rankDecreasedTextObj = Transform.Find("WindowBg/RankDecreasedText").gameObject;

            var button = Transform.FindChildComponent<Button>("WindowBg/Button");
            // The null-conditional invoke lets the button be pressed while nothing is subscribed.
            button.onClick.AddListener(()=> OnContinueClick?.Invoke());

            progressParticle = Transform.Find("WindowBg/ProgressParticle").gameObject;
            regressParticle = Transform.Find("WindowBg/RegressParticle").gameObject;

            leagueIconMask = new LeagueIcon(Transform.FindChildComponent<DownloadableIcon>("WindowBg/LeagueBlick/Mask"), null);
            ShowAnimName = "ShowNewLeagueWindow";
        }

        public void Init(int rankNum, int leagueNum, string headerText, bool chestReceived, bool leagueIncreased)
        {
            leagueIcon.LoadIcon(rankNum, leagueNum);
            chestGameObject.SetActive(chestReceived);
            // One flag drives both branches. An increase shows the progress particle; anything
            // else shows the rank-decreased text and the regress particle, so exactly one particle
            // is active after Init.
            rankDecreasedTextObj.SetActive(!leagueIncreased);

            progressParticle.SetActive(leagueIncreased);
            regressParticle.SetActive(!leagueIncreased);

            leagueIconMask.LoadIcon(rankNum, leagueNum, false);
        }

        public override void Hide()
        {
            base.Hide();

            // Both particles are cleared on hide so neither keeps playing while hidden; the next
            // Init chooses which one comes back.
            progressParticle.SetActive(false);
            regressParticle.SetActive(false);
        }
    }
}
