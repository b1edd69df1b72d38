/*
 * Builds the character selection panel. It holds one clickable card per character type other than
 * Bandit, stored at the enum's integer value in a three-slot array, plus a head area with the
 * name, customize, coming-soon and shop controls. Card and button clicks are passed out through
 * events. The owner reports the chosen character back through SelectType, which updates the head
 * and marks as selected the card whose index equals that type. Init fills every card from the
 * ownership data and from per-character skill flags gathered from SkillSystem, and
 * UpdateSkillsInfo later refreshes one card's skill flags without touching its ownership state.
 */
using System;
using System.Linq;
using Client.Game;
using Client.Lobby;
using Client.Network.Lobby.Skills;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;
using CharacterInfo = Client.Lobby.CharacterInfo;

namespace Client.MainMenu.UI
{
	internal class SelectCharacterView: MenuView
	{
		/// <summary>
		/// Indexed by (int)CharacterType, so every type except Bandit must map to 0, 1 or 2.
		/// </summary>
		private CharacterImage[] characterImages = new CharacterImage[3];

		private ITextMeshProUGUIAdapter nameText;
		private GameObject toCustomizeBtnObj;
		private GameObject toCustomizeBtnBg;
		private GameObject comingSoonBg;

		private GameObject openShopButtonObj;
		private Animation headAnim;

		/// <summary>
		/// Last type passed to SelectType, exposed through SelectedType.
		/// </summary>
		private CharacterType selectedType;

		/// <summary>
		/// Tracks head visibility so HideHead and ShowHead play their animations only on an actual
		/// change.
		/// </summary>
		private bool headEnabled = true;

		private CharacterType[] comingSoonCharacters = new CharacterType[] {
			CharacterType.Scout
		};

		public event Action OnToCustomizeButton;
		public event Action<CharacterType> OnSelectCharacterButton;
        public event Action OnOpenShopButton;
        public CharacterType SelectedType => selectedType;

		public SelectCharacterView(Transform parentTransform)
			: base(parentTransform, "Prefabs/UI/MainMenu/Characters")
		{
			foreach (CharacterType characterType in Enum.GetValues(typeof(CharacterType)))
			{
				if (characterType == CharacterType.Bandit)
					continue;
				// Each card's transform is found by the type's enum name, so the prefab's child
				// names must match the CharacterType names.
				characterImages[(int)characterType] = new CharacterImage(Transform.Find(characterType.ToString()));
				// The foreach variable is fresh on each iteration in C#, so every lambda keeps its
				// own type.
				characterImages[(int)characterType].onClick = () => OnSelectCharacterClick(characterType);
			}

			nameText = Transform.FindChildComponent<ITextMeshProUGUIAdapter>("Head/NameText");
			toCustomizeBtnObj = Transform.Find("Head/CustomizeButton").gameObject;
			toCustomizeBtnObj.GetComponent<Button>().onClick.AddListener(OnToCustomizeClick);
			toCustomizeBtnBg = Transform.Find("Head/CustomizeBtnBg").gameObject;
			comingSoonBg = Transform.Find("Head/ComingSoonBg").gameObject;
			headAnim = Transform.FindChildComponent<Animation>("Head");
			
			openShopButtonObj = Transform.Find("OpenShopButton").gameObject;
			openShopButtonObj.GetComponent<Button>().onClick.AddListener(() => OnOpenShopButton?.Invoke());
        }

		public void SelectType(CharacterInfo characterInfo)
		{
			var characterType = (CharacterType)characterInfo.type;
			// Coming-soon is read from settings, not from ownership; it swaps the customize button
			// for the coming-soon background and the name for the locked text.
			bool isComingSoon = Client.MonoBehaviours.Settings.Instance.GetCharacterSettings(characterType).comingSoon;
            int type = characterInfo.type;

            // The shop button shows only for characters not yet bought.
            openShopButtonObj.gameObject.SetActive(!characterInfo.isBought);
            toCustomizeBtnObj.gameObject.SetActive(!isComingSoon);
            toCustomizeBtnBg.gameObject.SetActive(!isComingSoon);
            comingSoonBg.gameObject.SetActive(isComingSoon);
            nameText.Text = LocalizationManager.GetLocalizedValue(isComingSoon ? "characterLocked" : "character"+ characterType.ToString());
            

            for (int i = 0; i < characterImages.Length; i++)
			{
				// Compares each array index with the raw type value, matching the indexing used
				// when the cards were created.
				characterImages[i].Selected = (i == type);
			}

			selectedType = characterType;
		}

		public void Init(CharactersInfo charactersInfo, SkillsInventory skillInventory)
		{
			foreach (CharacterType characterType in Enum.GetValues(typeof(CharacterType)))
			{
				if (characterType == CharacterType.Bandit) continue;
				// A missing info is logged but still passed on; GetCharacterSkillsInfo then
				// reports no flags, and the card shows as not owned.
				var characterInfo = charactersInfo.GetCharacterInfo(characterType);
				if (characterInfo == null)
				{
					Debug.LogWarning("Character info == null, character: " + characterType.ToString());
				}

				bool newSkill;
				bool canUpgradeSkill;
				GetCharacterSkillsInfo(characterInfo, out newSkill, out canUpgradeSkill);
				characterImages[(int)characterType].Init(characterInfo, canUpgradeSkill, newSkill);
			}
		}

		public void UpdateSkillsInfo(CharacterInfo characterInfo)
		{
			if (characterInfo == null)
			{
				Debug.LogWarning("Character info == null, character: ");
				return;
			}

			GetCharacterSkillsInfo(characterInfo, out bool newSkill, out bool canUpgradeSkill);
			// Sets only the skill flags and re-applies the selection view; the ownership and card
			// progress set by Init are kept.
			characterImages[characterInfo.type].NewSkillAvailable = newSkill;
			characterImages[characterInfo.type].SkillUpgradeAvailable = canUpgradeSkill;
			characterImages[characterInfo.type].UpdateView();
		}

		public void HideHead()
		{
			if (!headEnabled) return;
			headAnim.Play("HideMenuAlpha");
			headEnabled = false;
		}
		public void ShowHead()
		{
			if (headEnabled) return;
			headAnim.Play("ShowMenuAlpha");
			headEnabled = true;
		}

		private void OnSelectCharacterClick(CharacterType type)
		{
			if (OnSelectCharacterButton != null)
			{
				OnSelectCharacterButton(type);
			}
		}

		private void OnToCustomizeClick()
		{
			if (OnToCustomizeButton != null)
			{
				OnToCustomizeButton();
			}
		}

		/// <summary>
		/// Получить информацию о перках для данного персонажа - есть ли новый перк, и есть ли перк, который можно прокачать
		/// </summary>
		private void GetCharacterSkillsInfo(CharacterInfo characterInfo, out bool hasNewSkill, out bool canUpgrSkill)
		{
			// Both flags start false, so a null info returns with no new or upgradeable skill.
			hasNewSkill = false;
			canUpgrSkill = false;

			if (characterInfo == null)
				return;

			CharacterType characterType = (CharacterType)characterInfo.type;

			foreach (var skillKV in SkillSystem.skills) // Проходим по всем перкам
			{
				Skill s = skillKV.Value;

				if (s.characterType == characterType) // Если перк для данного персонажа
				{
					if (s.canUpgrade)
						canUpgrSkill = true; // Если данный перк можно прокачать - canUpgrSkill = true

					IMarkerItemInfo markerInfo = s.GetPossessionInfo();
					if (markerInfo != null && markerInfo.IsNew)
						hasNewSkill = true; // Если данный перк новый - hasNewSkill = true

					// Stops scanning once both flags are set, since neither can change back to
					// false.
					if (hasNewSkill == true && canUpgrSkill == true)
						return;
				}
			}

		}

		/// <summary>
		/// Card wrapper holding the background variants, card progress and skill markers for one
		/// character.
		/// </summary>
		private class CharacterImage
		{
			public Action onClick;

			public bool NewSkillAvailable { get; set; }
			public bool SkillUpgradeAvailable { get; set; }

			private Transform transform;

			private GameObject backNorm;
			private GameObject backNormMarker;
			private GameObject backSelected;
			private GameObject backSelectedMarker;
			private GameObject backCharAvailable;
			private GameObject progressbar;
			private Image progressbarFill;
			private ITextMeshProUGUIAdapter cardsCountLabel;
			private GameObject openLabelObject;
			private GameObject upgradeAvailableImg; // Перк можно улучшить

			/// <summary>
			/// True only when the character is bought; the marker backgrounds and the upgrade icon
			/// show only then.
			/// </summary>
			private bool isOpened;

			private bool characterPurchaseAvailable;
			private bool selected;
			public bool Selected
			{
				get
				{
					return selected;
				}

				set
				{
					selected = value;
					// In each selection state exactly one of the plain and marker backgrounds is
					// active: the marker one when the character is opened and has a new skill, the
					// plain one otherwise.
					backNorm.SetActive(!selected && (!NewSkillAvailable || !isOpened));
					backNormMarker.SetActive(!selected && isOpened && NewSkillAvailable);
					backSelected.SetActive(selected && (!NewSkillAvailable || !isOpened));
					backSelectedMarker.SetActive(selected && NewSkillAvailable && isOpened);
					backCharAvailable.SetActive(!isOpened && !selected && characterPurchaseAvailable);
					upgradeAvailableImg.SetActive(SkillUpgradeAvailable && isOpened);
					// Selected cards scale to 1.1 and all others return to 1.
					transform.localScale = selected ? new Vector3(1.1f, 1.1f, 1.1f) : Vector3.one;
				}
			}

			public CharacterImage(Transform transform)
			{
				this.transform = transform;
				backNorm = transform.Find("BackNorm").gameObject;
				backNormMarker = transform.Find("BackNormMarker").gameObject;
				backSelected = transform.Find("BackSelected").gameObject;
				backSelectedMarker = transform.Find("BackSelectedMarker").gameObject;
				backCharAvailable = transform.Find("BackCharAvailable").gameObject;
				progressbar = transform.Find("Progressbar").gameObject;
				progressbarFill = progressbar.FindChildComponent<Image>("Image");
				cardsCountLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("ProgressText");
				openLabelObject = transform.Find("OpenText").gameObject;
				upgradeAvailableImg = transform.Find("LevelUp").gameObject;
				transform.GetComponent<Button>().onClick.AddListener(() => onClick?.Invoke());
			}

			public void Init(CharacterInfo characterInfo, bool skillUpgradeAvailable, bool newSkillAvailable)
			{
				SkillUpgradeAvailable = skillUpgradeAvailable;
				NewSkillAvailable = newSkillAvailable;
				isOpened = characterInfo != null && characterInfo.isBought;
				// A null info counts as 0 of 0 cards, which makes purchase available, hides the
				// progress bar and shows the open label.
				int cards = (characterInfo == null) ? 0 : characterInfo.cardsCount;
				int needCards = (characterInfo == null) ? 0 : characterInfo.needCards;
				// For example, with 3 of 10 cards, purchase is unavailable, the counter shows 3/10
				// and the progress bar is visible at 0.3 fill.
				characterPurchaseAvailable = cards >= needCards;
				// Comes after isOpened and characterPurchaseAvailable are set, because the setter
				// reads them.
				Selected = selected; // Обновляем текущий селект на случай если что-то поменялось
				cardsCountLabel.Enabled = !isOpened && !characterPurchaseAvailable;
				cardsCountLabel.Text = string.Concat(cards.ToString(), "/", needCards.ToString());
				// Hidden when cards equal needCards, e.g. 10 of 10, where the open label shows
				// instead.
				progressbar.SetActive(!isOpened && cards != needCards);
				// The guard makes zero needed cards give 0 fill instead of dividing by zero.
				progressbarFill.fillAmount = needCards == 0 ? 0 : (float)cards / needCards;
				openLabelObject.SetActive(!isOpened && characterPurchaseAvailable);
			}

			public void UpdateView()
			{
				// Reassigning runs the setter again, so changed skill flags reach the backgrounds
				// and the upgrade icon.
				Selected = Selected;
			}
		}
	}

}
