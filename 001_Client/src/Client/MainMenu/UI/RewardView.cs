/*
 * Shows a row of reward slots, one per currency and virtual good, and reveals them one at a time
 * while scrolling the row. Init recycles slots from a pool and lays them out left to right. Show
 * starts a state machine that Update drives each frame: reveal a slot, wait, slide the content
 * left one slot, and repeat, finally easing back to 0 and turning manual scrolling back on.
 * SetButtonType picks the visible action button, and its clicks are raised as events or callbacks.
 */
using System;
using System.Collections.Generic;
using Client.Lobby;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Client.MainMenu.UI
{
    class RewardView : MenuView
    {
        public event Action OnToCustomizeClick;
        public Action onContinueButtonClick;
        public event Action OnNextButtonClick;
        public Action onBackClick;

        RectTransform contentTransform;
        ScrollRect scrollRect;
        readonly float viewPortWidth;

        GameObject toCustomizeButtonObj;
        GameObject nextButtonObj;
        GameObject continueButtonObj;
        Client.UI.ITextMeshProUGUIAdapter headerLabel;
        RectTransform bgRectTransform;
        GameObject backButtonObject;

        const float maxWidth = 1850;
        const float minWidth = 800;
        const float spacing = 60;
        const float padding = 120;

        /// <summary>
        /// Each button type shows exactly one of the next, customize and continue buttons, while
        /// None hides all three; the back button appears only together with the customize button.
        /// </summary>
        public void SetButtonType(ButtonType type)
        {
            nextButtonObj.SetActive(type == ButtonType.NextChest);
            toCustomizeButtonObj.SetActive(type == ButtonType.ToCustomize);
            continueButtonObj.SetActive(type == ButtonType.Continue);
            backButtonObject.SetActive(type == ButtonType.ToCustomize);

            this.type = type;
        }

        public ButtonType GetButtonType()
        {
            return type;
        }

        /// <summary>
        /// Free slots. The template slot from the prefab is pushed first and stays at the bottom,
        /// because GetElement pops only while more than one slot remains and otherwise clones the
        /// top one.
        /// </summary>
        readonly Stack<RewardElement> rewardElementsPool = new Stack<RewardElement>();
        readonly List<RewardElement> activeRewardElements = new List<RewardElement>();

        float elementWidth = -1;

        enum State
        {
            Idle,
            ShowSlots,
            MoveReward,
        }

        enum ContentType
        {
            Currency,
            Consumable
        }

        const float contentMovementSpeed = 10;
        const float contentMoveToCenterSpeed = 2;
        const float moveAnimError = 2;
        /// <summary>
        /// Seconds to wait after revealing a slot before the content starts sliding.
        /// </summary>
        const float rewardsInterval = 1;

        float lastRewardTime;
        /// <summary>
        /// Index of the next slot to reveal; it equals the active count once every slot has been
        /// shown.
        /// </summary>
        int nextElementIdx;
        float nextElementPosX;

        State state;
        float curContentMovementSpeed;

        ButtonType type;

        public enum ButtonType
        {
            None,
            NextChest,
            Continue,
            ToCustomize,
        }

        public RewardView(Transform parent) : base(parent, "Prefabs/UI/MainMenu/RewardView")
        {
            bgRectTransform = (RectTransform)Transform.Find("ContentBg");
            contentTransform = (RectTransform)bgRectTransform.Find("ViewPort/Content");
            headerLabel = Transform.FindChildComponent<Client.UI.ITextMeshProUGUIAdapter>("HeaderText");

            scrollRect = bgRectTransform.FindChildComponent<ScrollRect>("ViewPort");

            // The first child of the content is wrapped as the template slot that all further
            // slots are cloned from.
            rewardElementsPool.Push(new RewardElement(contentTransform.GetChild(0)));
            elementWidth = rewardElementsPool.Peek().transform.sizeDelta.x;
            RectTransform viewPort = (RectTransform)contentTransform.parent.transform;
            viewPortWidth = viewPort.rect.width;

            toCustomizeButtonObj = Transform.Find("ToCustomizeButton").gameObject;
            nextButtonObj = Transform.Find("NextChestButton").gameObject;
            backButtonObject = Transform.Find("ButtonBack").gameObject;
            continueButtonObj = Transform.Find("ContinueButton").gameObject;

            backButtonObject.GetComponent<Button>().onClick.AddListener(() => { onBackClick?.Invoke(); });
            toCustomizeButtonObj.GetComponent<Button>().onClick.AddListener(() => { OnToCustomizeClick?.Invoke(); });
            nextButtonObj.GetComponent<Button>().onClick.AddListener(() => { OnNextButtonClick?.Invoke(); });
            continueButtonObj.GetComponent<Button>().onClick.AddListener(() => { onContinueButtonClick?.Invoke(); });
        }

        /// <summary>
        /// Rebuilds the slot row for one reward. It returns all slots to the pool, sets the header
        /// from the reward reason, places currencies before virtual goods, and then sizes the
        /// content to the row width. A null reward only logs a warning and leaves the previous
        /// slots in place.
        /// </summary>
        public void Init(RewardInfo reward)
        {
            if (reward == null)
            {
                Debug.LogWarning("Reward == null!");
                return;
            }

            Clear();

            headerLabel.Text = LocalizationManager.GetLocalizedValue("rewardReason_" + reward.reason);
            float totalContentWidth = 0;
            int elementNum = 0;

            if (reward.currencies != null)
            {
                for (int i = 0; i < reward.currencies.Length; i++)
                {
                    PlaceReward(reward.currencies[i], ContentType.Currency, ref elementNum, ref totalContentWidth);
                }
            }

            if (reward.VGoods != null)
            {
                for (int i = 0; i < reward.VGoods.Length; i++)
                {
                    PlaceReward(reward.VGoods[i], ContentType.Consumable, ref elementNum, ref totalContentWidth);
                }
            }

            scrollRect.enabled = false;
            contentTransform.sizeDelta = new Vector2(totalContentWidth, contentTransform.sizeDelta.y);
            // Example: three 300-wide slots with 60 spacing give a width of 1020, so x starts at
            // (1020 - 300) / 2 = 360. Each reveal step subtracts 360, reaching 0 and then -360,
            // and the final ease returns to 0.
            contentTransform.anchoredPosition = new Vector2((totalContentWidth - elementWidth) * 0.5f, contentTransform.anchoredPosition.y);

            float newBgWidth = Mathf.Clamp(totalContentWidth + padding * 2, minWidth, maxWidth);
        }

        /// <summary>
        /// Restarts the reveal from the first slot. Only the base call returns early, so the reset
        /// and the state change run even if the view was already visible. With no slots, the state
        /// is left as it was.
        /// </summary>
        public override void Show()
        {
            base.Show();

            nextElementIdx = 0;
            if (activeRewardElements.Count == 0)
            {
                return;
            }

            state = State.ShowSlots;
        }

        public override void Hide()
        {
            base.Hide();

            state = State.Idle;
        }

        /// <summary>
        /// Must be called every frame while the view is open. ShowSlots reveals one slot and
        /// immediately schedules a slide. MoveReward adds up elapsed time and, once more than
        /// rewardsInterval has passed and the view's own animation has stopped, moves the content a
        /// step each frame.
        /// </summary>
        public void Update()
        {
            switch (state)
            {
                case State.Idle:
                    break;
                case State.ShowSlots:
                    // Show enters ShowSlots only when at least one slot is active, and
                    // ProcessMoveSlots comes back here only while unrevealed slots remain.
                    activeRewardElements[nextElementIdx++].Show();
                    SetNextElementPos();
                    lastRewardTime = 0;
                    state = State.MoveReward;
                    break;
                case State.MoveReward:
                    lastRewardTime += Time.deltaTime;
                    if (lastRewardTime > rewardsInterval && !anim.isPlaying)
                    {
                        ProcessMoveSlots();
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs right after a reveal, so nextElementIdx already points past the slot just shown.
        /// While slots remain, the target is one slot width plus spacing left of the current
        /// position, at full speed. After the last slot, the target is 0 at the slower centring
        /// speed.
        /// </summary>
        void SetNextElementPos()
        {
            if (nextElementIdx < activeRewardElements.Count)
            {
                RewardElement curElement = activeRewardElements[nextElementIdx - 1];
                nextElementPosX = contentTransform.anchoredPosition.x - elementWidth - spacing;
                curContentMovementSpeed = contentMovementSpeed;
            }
            else
            {
                curContentMovementSpeed = contentMoveToCenterSpeed;
                nextElementPosX = 0;
            }
        }

        /// <summary>
        /// Takes a slot, gives it the next index in the row and fills it; elementNum and
        /// totalContentWidth carry the row state across calls from Init.
        /// </summary>
        void PlaceReward(RewardInfo.VirtualGood product, ContentType contentType, ref int elementNum, ref float totalContentWidth)
        {
            RewardElement element = GetElement();
            totalContentWidth += elementWidth + spacing;
            var slotWidth = element.transform.rect.width;
            var halfElementWidth = slotWidth * 0.5f;
            // Positions are slot centres measured from the content's left edge. With 300-wide
            // slots and 60 spacing, elements 0, 1 and 2 sit at 150, 510 and 870, and the width
            // becomes the last centre plus half a slot, which is 1020.
            var elementPos = halfElementWidth + (slotWidth + spacing) * elementNum++;
            totalContentWidth = elementPos + halfElementWidth;
            element.Init(product.name, (int)product.quantity, elementPos, contentType);
        }

        void ProcessMoveSlots()
        {
            // A Lerp factor of deltaTime times speed closes a share of the remaining gap each
            // frame, so the motion slows near the target. The slide counts as finished once it is
            // within moveAnimError rather than at an exact match.
            float newPos = Mathf.Lerp(contentTransform.anchoredPosition.x, nextElementPosX, Time.deltaTime * curContentMovementSpeed);
            contentTransform.anchoredPosition = new Vector2(newPos, contentTransform.anchoredPosition.y);
            if (Mathf.Abs(newPos - nextElementPosX) < moveAnimError)
            {
                if (nextElementIdx < activeRewardElements.Count)
                {
                    state = State.ShowSlots;
                }
                else
                {
                    state = State.Idle;
                    scrollRect.enabled = true;
                }
            }
        }

        /// <summary>
        /// Pops only while more than one slot is free; otherwise it clones the last one without
        /// removing it. The returned slot is added to the active list and switched on.
        /// </summary>
        RewardElement GetElement()
        {
            if (rewardElementsPool.Count > 1)
            {
                activeRewardElements.Add(rewardElementsPool.Pop());
            }
            else
            {
                var newElement = (RewardElement)rewardElementsPool.Peek().Clone();
                activeRewardElements.Add(newElement);
            }

            activeRewardElements[activeRewardElements.Count - 1].Enabled = true;
            return activeRewardElements[activeRewardElements.Count - 1];
        }

        /// <summary>
        /// Switches off every active slot, which also makes it transparent, and returns it to the
        /// pool for the next Init.
        /// </summary>
        void Clear()
        {
            foreach (RewardElement element in activeRewardElements)
            {
                element.Enabled = false;
                rewardElementsPool.Push(element);
            }

            activeRewardElements.Clear();
        }

        /// <summary>
        /// Wraps the child objects of one reward slot. The constructor finds them by path under the
        /// given root, so each clone gets its own references.
        /// </summary>
        private class RewardElement : ICloneable
        {
            GameObject gameObject;
            public readonly RectTransform transform;
            Client.UI.ITextMeshProUGUIAdapter headerLabel;
            Client.UI.ITextMeshProUGUIAdapter descrLabel;
            Client.UI.ITextMeshProUGUIAdapter countLabel;
            Image countBg;
            Animation anim;
            CanvasGroup canvasGroup;
            GameClient.UI.MainMenu.DownloadableIcon currencyImg;
            Client.UI.SkillImage skillImage;
            GameObject[] characterIcons;
            GameObject characterIconsBg;
            GameObject[] characterCardIcons;
            GameObject characterCardBg;
            const string showAnimName = "ShowRewardSlot";
            const string showCounterAnimName = "ShowRewardCounter";
            const string currencyIconsPath = "UI/VGoods/";
            const string skillIconsPath = "Sprites/Items/Consumables/";

            /// <summary>
            /// Activity follows the slot's own GameObject. Switching a slot off also zeroes the
            /// alpha of its canvas group, count background and count text, so a slot reused from
            /// the pool starts transparent when switched on again.
            /// </summary>
            public bool Enabled
            {
                get
                {
                    return gameObject.activeSelf;
                }
                set
                {
                    gameObject.SetActive(value);
                    if (!value)
                    {
                        canvasGroup.alpha = 0;
                        countBg.color = new Color(countBg.color.r, countBg.color.g, countBg.color.b, 0);
                        countLabel.Color = new Color(countLabel.Color.r, countLabel.Color.g, countLabel.Color.b, 0);
                    }
                }
            }

            public RewardElement(Transform root)
            {
                gameObject = root.gameObject;
                headerLabel = root.FindChildComponent<Client.UI.ITextMeshProUGUIAdapter>("Mask/HeadText");
                descrLabel = root.FindChildComponent<Client.UI.ITextMeshProUGUIAdapter>("Mask/DescriptionText");
                countLabel = root.FindChildComponent<Client.UI.ITextMeshProUGUIAdapter>("CountText");
                currencyImg = root.FindChildComponent<GameClient.UI.MainMenu.DownloadableIcon>("Mask/CurrencyImageFill/Image");
                skillImage = root.FindChildComponent<Client.UI.SkillImage>("Mask/AbilityImage");
                transform = (RectTransform)gameObject.transform;

                // Anchoring at the left middle makes anchoredPosition.x the distance from the
                // content's left edge, which PlaceReward relies on.
                transform.anchorMax = transform.anchorMin = new Vector2(0, 0.5f);
                anim = root.GetComponent<Animation>();
                canvasGroup = root.GetComponent<CanvasGroup>();
                countBg = root.FindChildComponent<Image>("CountBg");
                characterIconsBg = root.Find("Mask/CharacterBg").gameObject;
                characterCardBg = root.Find("Mask/CharacterCardBg").gameObject;
                Array charactersType = Enum.GetValues(typeof(Game.CharacterType));
                // Holds one entry per CharacterType except Bandit, indexed by the enum's integer
                // value; icons are found by type name and card icons by child index under the card
                // mask.
                characterIcons = new GameObject[charactersType.Length - 1];
                characterCardIcons = new GameObject[charactersType.Length - 1];

                foreach (Game.CharacterType charType in charactersType)
                {
                    if (charType != Game.CharacterType.Bandit)
                    {
                        characterIcons[(int)charType] = root.Find("Mask/" + charType).gameObject;
                        characterCardIcons[(int)charType] = root.Find("Mask/CharacterCardBg/CharacterMask/").GetChild((int)charType).gameObject;
                    }
                }
            }

            /// <summary>
            /// Plays the slot animation and queues the counter animation to start once it
            /// completes.
            /// </summary>
            public void Show()
            {
                anim.Play(showAnimName);
                anim.PlayQueued(showCounterAnimName, QueueMode.CompleteOthers);
            }

            /// <summary>
            /// Currency slots show a downloaded icon and no description. A consumable name is
            /// looked up as a skill. If it is found, the skill image and the icon of the skill's
            /// character type are shown. If not, the name is treated as a character card and only
            /// the card child with that exact name is shown.
            /// </summary>
            public void Init(string rewardName, int rewardCount, float targetPosX, ContentType contentType)
            {
                switch (contentType)
                {
                    case ContentType.Currency:
                        characterIconsBg.SetActive(false);
                        characterCardBg.SetActive(false);
                        headerLabel.Text = LocalizationManager.GetLocalizedValue("currencyName" + rewardName);
                        currencyImg.DownloadIcon(currencyIconsPath + rewardName);
                        for (int i = 0; i < characterIcons.Length; i++)
                        {
                            characterIcons[i].SetActive(false);
                        }
                        break;
                    case ContentType.Consumable:
                        Client.Network.Lobby.Skills.Skill skill;
                        Client.Network.Lobby.Skills.SkillSystem.skills.TryGetValue(rewardName, out skill);
                        characterCardBg.SetActive(skill == null);
                        characterIconsBg.SetActive(skill != null);
                        if (skill == null)
                        {
                            for (int i = 0; i < characterCardIcons.Length; i++)
                            {
                                characterCardIcons[i].SetActive(rewardName.Equals(characterCardIcons[i].name));
                                characterIcons[i].SetActive(false);
                            }
                            headerLabel.Text = LocalizationManager.GetLocalizedValue("characterCardName_" + rewardName);
                            descrLabel.Text = LocalizationManager.GetLocalizedValue("characterCardDescr_" + rewardName);
                        }
                        else
                        {
                            skillImage.SetSkill(skill, false);
                            headerLabel.Text = LocalizationManager.GetLocalizedValue("skillName" + skill.Name);
                            descrLabel.Text = LocalizationManager.GetLocalizedValue("skillDesc" + skill.Name);
                            for (int i = 0; i < characterIcons.Length; i++)
                            {
                                characterIcons[i].SetActive((int)skill.characterType == i);
                            }
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(contentType));
                }

                currencyImg.Enabled = contentType == ContentType.Currency;
                skillImage.gameObject.SetActive(contentType == ContentType.Consumable);
                descrLabel.Enabled = !currencyImg.Enabled;
                countLabel.Text = "x" + rewardCount;
                transform.anchoredPosition = new Vector2(targetPosX, transform.anchoredPosition.y);
            }

            /// <summary>
            /// Copies the slot's GameObject under the same parent and builds a new wrapper, so the
            /// copy gets its own child references and left-middle anchoring.
            /// </summary>
            public object Clone()
            {
                var go = UnityEngine.Object.Instantiate(gameObject);
                go.transform.SetParent(gameObject.transform.parent, false);
                return new RewardElement(go.transform);
            }
        }
    }
}
