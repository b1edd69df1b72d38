/*
 * Shows a set of skills as a vertical scrolling list of cards and reuses card objects through a
 * pool. Init sorts the skills, binds one card per skill, returns spare cards to the pool and lays
 * the cards out from the top. Clicking a card toggles its expansion, clicking its image toggles
 * the skill chosen for use, and both raise events for the owning window. LateUpdate re-lays the
 * list while a card animates and, about five times a second, reports cards that have come into
 * view since markers were last reset.
 */
using System;
using System.Collections.Generic;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.SkillsWindow
{
    internal class SkillsList : MonoBehaviour
    {
        /// <summary>
        /// Layout in content units: the first card sits 8 below the top, and each following card
        /// sits 13 below the previous one.
        /// </summary>
        private const float paddingTop = 8, spacing = 13;

        /// <summary>
        /// Sorted copy of the skills from the last Init; card i shows skills[i].
        /// </summary>
        private List<Network.Lobby.Skills.Skill> skills = new List<Network.Lobby.Skills.Skill>();
        /// <summary>
        /// Cards in use, in display order; surplus cards move from here to the pool.
        /// </summary>
        private List<SkillCard> skillCards = new List<SkillCard>();
        /// <summary>
        /// Cards parked off-screen, which GetSkillCard reuses before it clones the template.
        /// </summary>
        private Stack<SkillCard> skillCardsPool = new Stack<SkillCard>();
        private RectTransform contentParent, viewPort;
        private ScrollRect scrollRect;
        private SkillCard skillCardPrefab;
        /// <summary>
        /// Seconds between visibility checks in LateUpdate; lastRenderCheckTime adds up frame time
        /// toward this value.
        /// </summary>
        const float renderCheckInterval = .2f;
        float lastRenderCheckTime;
        public event System.Action OnUseClick;
        public event System.Action<Network.Lobby.Skills.Skill> OnMoreClick;
        public event System.Action OnSkillCardClick;
        public event System.Action<Network.Lobby.Skills.Skill> OnSkillRendered;
        public event System.Action<Network.Lobby.Skills.Skill> OnSkillUpgradeClick;
        /// <summary>
        /// Skill chosen by an image click; it is toggled per card and cleared by Init and by any
        /// card click.
        /// </summary>
        public Network.Lobby.Skills.Skill SkillInUse { get; private set; }
        /// <summary>
        /// Skill of the expanded card; Init matches it by Name, so a card for the same-named skill
        /// starts expanded again.
        /// </summary>
        public Network.Lobby.Skills.Skill ExpandedSkill { get; private set; }
        /// <summary>
        /// Gates LateUpdate; the window turns it on in Show and off in Hide.
        /// </summary>
        public bool UpdateEnabled { get; set; }

        /// <summary>
        /// Passed every frame to each card's UpdateMarkerNewPos.
        /// </summary>
        private Transform markerNewMinPosObj;

        /// <summary>
        /// Resolves the hierarchy. The first child of Content becomes the template that
        /// GetSkillCard clones when the pool is empty. Init, layout and LateUpdate all depend on
        /// these references, so Awake must run before them.
        /// </summary>
        private void Awake()
        {
            contentParent = (RectTransform)transform.Find("ViewPort/Content");
            skillCardPrefab = new SkillCard(contentParent.GetChild(0));
            scrollRect = transform.FindChildComponent<ScrollRect>("ViewPort");
            viewPort = (RectTransform)scrollRect.transform;
            markerNewMinPosObj = transform.Find("MarkerMinPos");
        }

        public void Init(Network.Profile localProfile,IEnumerable<Network.Lobby.Skills.Skill> skills, Lobby.SkillsInventory skillsInventory, ISkillImageDragProvider skillDragProvider)
        {
            this.skills.Clear();
            this.skills.AddRange(skills);
            // Skills with a level come before level-0 skills, then skills are ordered by type,
            // then by Name; with levels 2, 0 and 1, the level-0 skill ends last and the other two
            // are ordered by type.
            this.skills.Sort(delegate (Network.Lobby.Skills.Skill s1, Network.Lobby.Skills.Skill s2)
            {
                if (s1.level == 0 && s2.level != 0) return 1;
                if (s1.level != 0 && s2.level == 0) return -1;
                var res = s1.type.CompareTo(s2.type);
                if (res != 0) return res;
                return s1.Name.CompareTo(s2.Name);
            });
            // With no skills every card goes back to the pool, and SkillInUse and the layout are
            // left unchanged.
            if (this.skills.Count == 0)
            {
                ClearCards(0, skillCards.Count - 1);
                return;
            }
            var _expandedFound = false;
            for (int i = 0; i < this.skills.Count; i++)
            {
                var skill = this.skills[i];
                SkillCard _skillCard;
                // Cards already in place are reused by index; extra ones come from the pool or a
                // new clone.
                if (i < skillCards.Count)
                    _skillCard = skillCards[i];
                else
                {
                    _skillCard = GetSkillCard();
                    skillCards.Add(_skillCard);
                }
                // Callbacks are assigned, not added, so a reused card keeps exactly one handler
                // for each.
                _skillCard.OnClick = OnSkillClick;
                _skillCard.OnMoreClick = (s) => OnMoreClick?.Invoke(s);
                _skillCard.OnUseClick = (s) =>
                {
                    // Clicking the image of the skill already in use clears the choice; any other
                    // skill replaces it.
                    if (SkillInUse != s)
                        SkillInUse = s;
                    else
                        SkillInUse = null;
                    OnUseClick?.Invoke();
                };
                _skillCard.OnUpgradeClick = (s) => OnSkillUpgradeClick?.Invoke(s);
                // Only the first card whose skill Name equals ExpandedSkill's starts expanded;
                // every other card starts contracted.
                var _expanded = !_expandedFound && ExpandedSkill != null && ExpandedSkill.Name == skill.Name;
                if (!_expandedFound)
                    _expandedFound = _expanded;
                _skillCard.Init(localProfile,skill, skillsInventory, skillDragProvider, _expanded);
            }
            // Cards past the last skill go back to the pool. skillCards.Count is at least
            // skills.Count here, so the range is valid or empty.
            ClearCards(this.skills.Count, skillCards.Count - 1);
            SkillInUse = null;
            // Lays the cards out. ResetMarkers then lays them out again and clears each card's
            // seen flag, so visibility reporting starts over.
            ResetCardsPositions();
            ResetMarkers();
        }

        /// <summary>
        /// Scrolls to the top (normalized position 1) and asks every card to contract; a card whose
        /// clip is still playing ignores the request.
        /// </summary>
        public void ResetScrollRect()
        {
            scrollRect.verticalNormalizedPosition = 1;
            if (skillCards != null)
                foreach (SkillCard card in skillCards)
                {
                    card.Expanded = false;
                }
        }

        /// <summary>
        /// Re-lays the list, then clears every card's seen flag and hides the new-marker of skills
        /// that are no longer new.
        /// </summary>
        public void ResetMarkers()
        {
            if (skillCards == null)
                return;
            ResetCardsPositions();
            foreach (var card in skillCards)
                card.ResetMarkers();
        }

        /// <summary>
        /// If any card is animating, the whole list is re-laid this frame and the remaining cards
        /// are skipped. Otherwise, every 0.2 seconds each card not yet seen is tested against the
        /// viewport and reported once through OnSkillRendered.
        /// </summary>
        private void LateUpdate()
        {
            if (!UpdateEnabled || skillCards == null)
                return;
            lastRenderCheckTime += Time.deltaTime;
            var _checkRenderNeeded = false;
            // Frame time adds up until it passes 0.2 s; that frame then checks visibility and the
            // counter restarts from zero.
            if(lastRenderCheckTime > renderCheckInterval)
            {
                _checkRenderNeeded = true;
                lastRenderCheckTime = 0;
            }
            for (int i = 0; i < skillCards.Count; i++)
            {
                var card = skillCards[i];
                if (card.IsResizing)
                {
                    ResetCardsPositions();
                    return;
                }
                // GetWasInsideRect short-circuits the test and GetIsInsideRect latches the flag,
                // so a card fires OnSkillRendered once until ResetMarkers clears the flag.
                if (_checkRenderNeeded && !card.GetWasInsideRect() && card.GetIsInsideRect(viewPort))
                    OnSkillRendered?.Invoke(card.Skill);
                skillCards[i].UpdateMarkerNewPos(markerNewMinPosObj);
            }
        }

        /// <summary>
        /// Moves the cards from 'from' to 'to', both included, into the pool. When 'to' is one less
        /// than 'from', as Init passes for an empty tail, nothing is removed. Pooled cards are
        /// shifted off-screen, not deactivated.
        /// </summary>
        private void ClearCards(int from, int to)
        {
            if (skillCards == null)
                return;
            for (int i = from; i <= to && i < skillCards.Count; i++)
            {
                var card = skillCards[i];
                card.SetActive(false);
                skillCardsPool.Push(card);
            }
            skillCards.RemoveRange(from, to - from + 1);
        }

        /// <summary>
        /// Pops a pooled card or clones the template, then brings it back on-screen.
        /// </summary>
        SkillCard GetSkillCard()
        {
            SkillCard card;
            if (skillCardsPool.Count != 0)
                card = skillCardsPool.Pop();
            else card = skillCardPrefab.Clone();
            card.SetActive(true);
            return card;
        }

        /// <summary>
        /// Stacks the cards downward and sizes the content to fit. With heights 100 and 120, the
        /// cards go to -8 and -121 (8 + 100 + 13), and the content height becomes 254 (121 + 120 +
        /// 13).
        /// </summary>
        private void ResetCardsPositions()
        {
            var y = paddingTop;
            foreach (var card in skillCards)
            {
                card.SetPosition(-y);
                y += card.GetHeight() + SkillsList.spacing;
            }
            contentParent.sizeDelta = new Vector2(contentParent.sizeDelta.x, y);
        }

        /// <summary>
        /// Toggles the clicked card, contracts all the others and drops SkillInUse. ExpandedSkill
        /// becomes the clicked skill when its card opens and null when it closes. Opening a card
        /// also hides its new-marker. OnSkillCardClick is raised once, for the clicked card.
        /// </summary>
        private void OnSkillClick(SkillCard card)
        {
            SkillInUse = null;
            foreach (var current in skillCards)
            {
                var isSelected = card == current;
                var newState = card == current && !card.Expanded;
                current.Expanded = newState;
                if (isSelected)
                {
                    if (newState)
                    {
                        ExpandedSkill = current.Skill;
                        current.DisableMarkerNew();
                        current.ResetMarkers();
                    }
                    else
                        ExpandedSkill = null;
                    OnSkillCardClick?.Invoke();
                }
            }
        }

        /// <summary>
        /// Wraps one card's hierarchy: labels, upgrade progress bar or button, skill image, and an
        /// Animation whose clips drive expansion and upgrade feedback. The list owns its lifetime
        /// and layout.
        /// </summary>
        private class SkillCard
        {
            private static string expandAnimName = "Expand", contractAnimName = "Contract";
            private static readonly Color AvailableUpgradeColor = new Color32(255, 255, 255, 255);
            /// <summary>
            /// The cost text turns this red when GetCanUpgrade reports false.
            /// </summary>
            private static readonly Color UnavailableUpgradeColor = new Color32(255, 96, 96, 255);
            public System.Action<SkillCard> OnClick;
            public System.Action<Network.Lobby.Skills.Skill> OnMoreClick;
            public System.Action<Network.Lobby.Skills.Skill> OnUseClick;
            public System.Action<Network.Lobby.Skills.Skill> OnUpgradeClick;
            private int needCardsForUpgrade;
            private ITextMeshProUGUIAdapter nameLabel, descrFullLabel,descrShortLabel,levelCurLabel, levelNextLabel, cardsCountLabel, silverCountLabel, levelLabel;
            private Image progressFillImg;
            private ExtendedSkillImage skillImage;
            private RectTransform transform;
            private Animation anim;
            private Button moreButton, upgradeButton;
            private GameObject progressbarObj;
            /// <summary>
            /// wasInsideRect latches visibility. showUpgradeButton and skillLevel remember the
            /// previous Init, so an upgrade of the same skill can be detected.
            /// </summary>
            private bool expanded, showUpgradeButton, wasInsideRect;
            private int skillLevel;
            /// <summary>
            /// Level-0 skills show their texts at alpha 127, about half opacity.
            /// </summary>
            private Color32 unlockedTextColor = Color.white, lockedTextColor = new Color32(255, 255, 255, 127);
            public Network.Lobby.Skills.Skill Skill { get; private set; }

            /// <summary>
            /// Ignored while any clip plays, so no upgrade is requested during an animation.
            /// </summary>
            void OnUpgradeSkillPressed()
            {
                if (anim.isPlaying)
                    return;
                OnUpgradeClick?.Invoke(Skill);
            }

            /// <summary>
            /// Finds widgets by fixed child paths. The image click goes to OnUseClick, the card's
            /// own button to OnClick, the More button to OnMoreClick, and the upgrade button
            /// through OnUpgradeSkillPressed.
            /// </summary>
            public SkillCard(Transform transform)
            {
                this.nameLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Name");
                this.descrFullLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Full/Descr");
                this.descrShortLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Short/Descr");
                this.levelCurLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("BottomImage/Scrollbar/LvlCur");
                this.levelNextLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("BottomImage/Scrollbar/LvlNext");
                this.cardsCountLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("BottomImage/Scrollbar/Points");
                levelLabel = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Level");
                this.progressFillImg = transform.FindChildComponent<Image>("BottomImage/Scrollbar/ProgressFill");
                this.skillImage = transform.FindChildComponent<ExtendedSkillImage>("AbilityImage");
                this.transform = transform as RectTransform;
                this.anim = transform.GetComponent<Animation>();
                this.moreButton = transform.FindChildComponent<Button>("Full/MoreButton");
                this.upgradeButton = transform.FindChildComponent<Button>("BottomImage/UpgradeButton");
                this.silverCountLabel = upgradeButton.transform.FindChildComponent<ITextMeshProUGUIAdapter>("Cost");
                this.progressbarObj = transform.Find("BottomImage/Scrollbar").gameObject;
                skillImage.onClick += (s) => OnUseClick?.Invoke(s);
                transform.GetComponent<Button>().onClick.AddListener(() => OnClick?.Invoke(this));
                moreButton.onClick.AddListener(() => OnMoreClick?.Invoke(Skill));
                upgradeButton.onClick.AddListener(OnUpgradeSkillPressed);
                
            }

            /// <summary>
            /// Setting the property plays Expand or Contract only when the value changes and no
            /// clip is playing; otherwise the new value is dropped and the getter still returns the
            /// old state.
            /// </summary>
            public bool Expanded
            {
                get { return expanded; }
                set
                {
                    if (value == expanded)
                        return;
                    if (anim.isPlaying)
                        return;
                    expanded = value;
                    if (value)
                        anim.Play(expandAnimName);
                    else
                        anim.Play(contractAnimName);
                }
            }

            /// <summary>
            /// The list treats any playing clip as a change of height and keeps re-laying the cards
            /// while it runs.
            /// </summary>
            public bool IsResizing { get { return anim.isPlaying; } }

            public void Init(Network.Profile localProfile, Network.Lobby.Skills.Skill skill, Lobby.SkillsInventory skillsInventory, ISkillImageDragProvider skillDragProvider,bool expanded = false)
            {
                // True when this is the same skill object as last time; together with a level
                // change below, it marks an upgrade that just finished.
                var wasSkill = Skill == skill;
                Skill = skill;
                nameLabel.Text = LocalizationManager.GetLocalizedValue("skillName" + skill.Name);
                descrFullLabel.Text = LocalizationManager.GetLocalizedValue("skillDescFull" + skill.Name);
                descrShortLabel.Text= LocalizationManager.GetLocalizedValue("skillDesc" + skill.Name);
                levelCurLabel.Text = skill.level.ToString();
                levelNextLabel.Text = (skill.level + 1).ToString();
                var markerItemInfo = skill.GetPossessionInfo();
                var cardsObtained = (markerItemInfo.CurrentCount - markerItemInfo.LastCount);
                cardsCountLabel.Text = cardsObtained.ToString();
                var cardsCountInServer = skillsInventory.GetCardsCount(skill);
                int cardBuyCost;
                // Fills cardBuyCost and needCardsForUpgrade. canUpgrade only sets the colour of
                // the cost text, while nowCanUpgrade decides between button and bar.
                var canUpgrade = skillsInventory.GetCanUpgrade(skill, (int)localProfile.silver, out cardBuyCost, out needCardsForUpgrade);
                // The button is shown once the server card count reaches the requirement, for
                // example 10 of 10; a requirement of 0 never counts as upgradeable.
                var nowCanUpgrade = needCardsForUpgrade > 0 && cardsCountInServer >= needCardsForUpgrade;
                var shouldAnimate = false;
                // After an upgrade of the same skill while the button was shown, the bar is hidden
                // and a clip plays: Glimpse if another upgrade is ready, otherwise ShowProgress,
                // which also keeps the old cost text.
                if(wasSkill && showUpgradeButton && skillLevel != skill.level)
                {
                    progressbarObj.SetActive(false);
                    if (nowCanUpgrade)
                        anim.Play("Glimpse");
                    else
                    {
                        anim.Play("ShowProgress");
                        shouldAnimate = true;
                    }
                }
                else
                {
                    // Without an upgrade transition, both groups are set fully opaque and exactly
                    // one of bar and button is shown.
                    progressbarObj.GetComponent<CanvasGroup>().alpha = 1;
                    upgradeButton.gameObject.GetComponent<CanvasGroup>().alpha = 1;
                    progressbarObj.SetActive(!nowCanUpgrade);
                    upgradeButton.gameObject.SetActive(nowCanUpgrade);
                }
                showUpgradeButton = nowCanUpgrade;
                skillLevel = skill.level;
                // The final label shows the server count over the requirement, for example "3/10".
                cardsCountLabel.Text = $"{cardsCountInServer.ToString()}/{needCardsForUpgrade.ToString()}";
                // 3 of 10 cards fills 0.3 of the bar.
                progressFillImg.fillAmount = cardsCountInServer / (float)needCardsForUpgrade;
                if(!shouldAnimate)
                {
                    silverCountLabel.Text = cardBuyCost.ToString();
                    silverCountLabel.Color = (canUpgrade) ? AvailableUpgradeColor : UnavailableUpgradeColor;
                }
                skillImage.SetSkill(skill);
                skillImage.dragProvider = skillDragProvider;
                var textColor = skill.level == 0 ? lockedTextColor : unlockedTextColor;
                levelLabel.Enabled = skill.level != 0;
                if (levelLabel.Enabled)
                    levelLabel.Text = LocalizationManager.GetFormat("skillsListLvlLabel", skill.level.ToString());
                nameLabel.Color = descrShortLabel.Color = descrFullLabel.Color = textColor;
                // Moves the clip for the requested state to its end. The Expanded setter then
                // plays a clip only if this state differs from the card's current one.
                if (expanded)
                    anim[expandAnimName].normalizedTime = 1;
                else
                    anim[contractAnimName].normalizedTime = 1;
                this.Expanded = expanded;
            }

            public void DisableMarkerNew()
            {
                skillImage.DisableMarkerNew();
            }

            /// <summary>
            /// Clears the seen flag so LateUpdate can report the card again, and hides the
            /// new-marker unless the skill is still new.
            /// </summary>
            public void ResetMarkers()
            {
                wasInsideRect = false;
                var markerItemInfo = Skill.GetPossessionInfo();
                if (!markerItemInfo.IsNew)
                    DisableMarkerNew();
            }

            /// <summary>
            /// Tests the card's pivot position, not its whole rect, against the given rect. A hit
            /// latches wasInsideRect, which stays set until ResetMarkers.
            /// </summary>
            public bool GetIsInsideRect(RectTransform rect)
            {
                var isInside = RectTransformUtility.RectangleContainsScreenPoint(rect, this.transform.position);
                if (!wasInsideRect)
                    wasInsideRect = isInside;
                return isInside;
            }

            public bool GetWasInsideRect()
            {
                return wasInsideRect;
            }

            /// <summary>
            /// Instantiates a copy under the same parent with its local transform values kept, and
            /// wraps it in a new card.
            /// </summary>
            public SkillCard Clone()
            {
                return new SkillCard(GameObject.Instantiate(transform, transform.parent, false));
            }
            
            public void SetPosition(float y)
            {
                this.transform.anchoredPosition = new Vector2(transform.anchoredPosition.x, y);
            }

            public float GetHeight()
            {
                return this.transform.sizeDelta.y;
            }
            /// <summary>
            /// Pooled cards stay active GameObjects and are moved 10000 units to the right.
            /// Activation puts x back to 0 and re-enables the object if it was inactive.
            /// </summary>
            public void SetActive(bool active)
            {
                var posX = active ? 0 : 0 + 1e4f;
                if (this.transform.gameObject.activeSelf == false && active == true)
                    this.transform.gameObject.SetActive(true);
                this.transform.anchoredPosition = new Vector2(posX, this.transform.anchoredPosition.y);
            }

            /// <summary>
            /// Drops the click callbacks and destroys the card's GameObject.
            /// </summary>
            public void Destroy()
            {
                OnClick = null;
                OnMoreClick = null;
                OnUseClick = null;
                GameObject.Destroy(transform.gameObject);
            }

            public void UpdateMarkerNewPos(Transform minPosObj)
            {
                skillImage.UpdateNewMarker(minPosObj);
            }
        }
    }
}
