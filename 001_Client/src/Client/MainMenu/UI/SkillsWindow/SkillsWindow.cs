/*
 * Builds the skills screen for one character from a prefab and connects its skill list,
 * active-skill slots and purchase progress panel. Init fills the list with that character's skills
 * and shows the slots for a bought character or the progress panel otherwise. List and slot events
 * become requests to the owner: descriptions, equips, upgrades and character purchase. Possession
 * info is saved as skills are seen, used or dragged. The window is also the drag provider for
 * skill images: it moves a drag image under the pointer and maps the drop point to a slot.
 */
using System;
using Client.Network.Lobby;
using Client.UI;
using UnityEngine;

namespace Client.MainMenu.UI.SkillsWindow
{
    internal class SkillsWindow : MenuView, ISkillImageDragProvider
    {
        private CharacterDescription characterDesc;
        private ActiveSkills activeSkills;
        private SkillsList skillsList;
        private CharacterProgress characterProgress;
        private Canvas canvas;
        public event OpenCharacterAction OnOpenCharacterClick;
        public event Action OnBackClick;
        public event Action OnSkillSelected;
        public event Action<Network.Lobby.Skills.Skill> OnSkillUpgradeClick;
        /// <summary>
        /// Version of the profile's skill set at the last Init; -1 until Init runs.
        /// </summary>
        public int SkillSetVersion { get; private set; } = -1;

        /// <summary>
        /// Set by the owner. It is raised for More clicks, and for clicks on a filled slot when no
        /// skill is in use.
        /// </summary>
        public Action<Network.Lobby.Skills.Skill> onSkillDescriptionRequest;
        /// <summary>
        /// Equip request with a skill and a slot number, coming from a slot click or a drop on a
        /// slot.
        /// </summary>
        public Action<Network.Lobby.Skills.Skill, int> onSkillEquipRequest;

        SkillImage dragImage;
        /// <summary>
        /// Inventory from the last Init, used to read server card counts; saving possession info
        /// relies on Init having run.
        /// </summary>
        Lobby.SkillsInventory skillsInventory;

        /// <summary>
        /// Loads the window prefab under the canvas; the canvas's camera later converts pointer
        /// positions.
        /// </summary>
        public SkillsWindow(Canvas canvas) : base(canvas.transform, "Prefabs/UI/MainMenu/SkillsWindow")
        {
            this.canvas = canvas;
            characterDesc = new CharacterDescription(Transform.Find("CharacterDesc"));
            activeSkills = new ActiveSkills(Transform.Find("ActiveSkills"));
            characterProgress = new CharacterProgress(Transform.Find("CharacterProgress"));
            skillsList = Transform.FindChildComponent<SkillsList>("SkillsList");
            skillsList.OnMoreClick += (s) => onSkillDescriptionRequest?.Invoke(s);
            skillsList.OnUseClick += OnUseClick;
            skillsList.OnSkillCardClick += OnSkillCardClick;
            skillsList.OnSkillRendered += OnSkillRendered;
            skillsList.OnSkillUpgradeClick += (skill) => OnSkillUpgradeClick?.Invoke(skill);
            activeSkills.OnSlotClick += OnSkillSlotClicked;
            characterProgress.OnBuyButtonClick += (cost) => OnOpenCharacterClick?.Invoke(cost);
            dragImage = Transform.FindChildComponent<SkillImage>("DragImage");
            Transform.FindChildComponent<UnityEngine.UI.Button>("BackButton").onClick.AddListener(() => OnBackClick?.Invoke());
        }

        /// <summary>
        /// Slots and progress panel are mutually exclusive. Only the visible one is initialised:
        /// the slots with the profile's skill set, or the progress panel with the character info.
        /// </summary>
        public void Init(Network.Profile localProfile, Game.CharacterType characterType)
        {
            skillsInventory = localProfile.skillsInventory;
            var  characterInfo = localProfile.charactersInfo.GetCharacterInfo(characterType);
            InitCharacterDesc(characterType,characterInfo.typeInfo);
            InitSkillsList(localProfile, characterType,this.skillsInventory);
            SkillSetVersion = localProfile.skillSet.version;
            activeSkills.SetActive(characterInfo.isBought);
            characterProgress.SetActive(!characterInfo.isBought);
            if (characterInfo.isBought)
                activeSkills.Init(localProfile.skillSet);
            else
                characterProgress.Init(characterInfo);
        }

        /// <summary>
        /// The scroll reset and card contraction happen before the base Show. Markers are reset
        /// afterwards, and the list's per-frame checks are turned on.
        /// </summary>
        public override void Show()
        {
            skillsList.ResetScrollRect();
            base.Show();
            skillsList.ResetMarkers();
            skillsList.UpdateEnabled = true;
        }

        public override void Hide()
        {
            base.Hide();
            skillsList.UpdateEnabled = false;
        }

        private void InitCharacterDesc(Game.CharacterType characterType, Network.Lobby.CharacterTypeInfo characterInfo)
        {
            // -1 marks HP and speed as not found; armor stays 0 when no entry sets it.
            int maxHP = -1, startArmor = 0;
            float movSpeed = -1;
            var name = LocalizationManager.GetLocalizedValue("character" + characterType.ToString());
            var descr = LocalizationManager.GetLocalizedValue("characterDescr" + characterType.ToString());
            // The last MaxHP or StartArmor entry wins; other ability types are ignored.
            foreach (var ability in characterInfo.passiveAbilities)
            {
                switch((PassiveAbilityType)ability.type)
                {
                    case PassiveAbilityType.MaxHP:
                        maxHP = (int)ability.quantityAbsolute;
                        break;
                    case PassiveAbilityType.StartArmor:
                        startArmor = (int)ability.quantityAbsolute;
                        break;
                }
            }

            // Speed is computed from the local character settings' passive abilities, not from the
            // profile's type info.
            var passiveAbilities = MonoBehaviours.Settings.Instance.GetCharacterSettings(characterType).passiveAbilities;
            var collection = new Game.Attributes.AttributesContainer();
            collection.AddModifiers(passiveAbilities, 1);
            movSpeed = collection.GetCalculatedValue(Game.Attributes.AttributeType.PlayerVelocity);

            // A value still at -1 was not found and only produces a warning; the description is
            // built anyway.
            if (maxHP == -1)
                Debug.LogWarning("maxHP does not found");
            if (movSpeed == -1)
                Debug.LogWarning("MS does not found");

            characterDesc.Init(name, descr, maxHP, startArmor, movSpeed);
        }

        private void InitSkillsList(Network.Profile localProfile, Game.CharacterType characterType, Lobby.SkillsInventory skillsInventory)
        {
            // The stack is sized for all skills. Its reversed order does not matter, because
            // SkillsList.Init sorts the skills.
            var skills = new System.Collections.Generic.Stack<Network.Lobby.Skills.Skill>(Network.Lobby.Skills.SkillSystem.skills.Count);
            foreach (var skill in Network.Lobby.Skills.SkillSystem.skills)
            {
                if (skill.Value.characterType == characterType)
                    skills.Push(skill.Value);
            }

            skillsList.Init(localProfile, skills, skillsInventory, this);
        }

        /// <summary>
        /// Highlights the slots only while a skill with a level is chosen for use, and saves the
        /// possession info of the expanded skill.
        /// </summary>
        void OnUseClick()
        {
            activeSkills.HighlightEnabled = skillsList.SkillInUse != null && skillsList.SkillInUse.level != 0;
            SavePossessionInfo(skillsList.ExpandedSkill);
        }

        /// <summary>
        /// The list clears SkillInUse on card clicks, so this turns the highlight off before the
        /// owner is notified.
        /// </summary>
        void OnSkillCardClick()
        {
            OnUseClick();
            OnSkillSelected?.Invoke();
        }

        /// <summary>
        /// Skills still marked new are skipped; any other skill that comes into view records the
        /// current server card count.
        /// </summary>
        void OnSkillRendered(Network.Lobby.Skills.Skill skill)
        {
            if (skill.GetPossessionInfo().IsNew)
                return;
            SavePossessionInfo(skill);
        }

        /// <summary>
        /// A null skill, such as no expanded card, is ignored; otherwise the server card count is
        /// stored on the skill.
        /// </summary>
        void SavePossessionInfo(Network.Lobby.Skills.Skill skill)
        {
            if (skill == null)
                return;
            var cardsCountInServer = skillsInventory.GetCardsCount(skill);
            skill.SavePossessionInfo(cardsCountInServer);
        }

        /// <summary>
        /// A level-0 skill in use blocks slot clicks. A usable skill in use is equipped into the
        /// clicked slot. With nothing in use, a filled slot asks for its skill's description.
        /// </summary>
        private void OnSkillSlotClicked(Network.Lobby.Skills.Skill skill, int slotNum)
        {
            if (skillsList.SkillInUse != null && skillsList.SkillInUse.level == 0)
                return;
            if (skillsList.SkillInUse != null)
                onSkillEquipRequest?.Invoke(skillsList.SkillInUse, slotNum);
            else if (skill != null)
                onSkillDescriptionRequest?.Invoke(skill);
        }

        /// <summary>
        /// The passed position is replaced by the pointer position. Starting a drag saves the
        /// skill's possession info, refreshes markers, shows the drag image and highlights the
        /// slots.
        /// </summary>
        public void OnImageDragStart(Vector2 pos, Network.Lobby.Skills.Skill skill)
        {
            pos = GetPointerPos();
            SavePossessionInfo(skill);
            skillsList.ResetMarkers();
            dragImage.gameObject.SetActive(true);
            dragImage.SetSkill(skill, true);
            dragImage.transform.position = pos;
            activeSkills.HighlightEnabled = true;
        }

        public void OnImageDrag(Vector2 pos, Network.Lobby.Skills.Skill skill)
        {
            pos = GetPointerPos();
            dragImage.transform.position = pos;
            activeSkills.ProcessSkillDrag(pos, skill);
        }

        /// <summary>
        /// The drag image and highlight always go away. A drop equips only when the slots panel is
        /// active and the pointer is over a slot, since -1 means no slot.
        /// </summary>
        public void OnImageDragStop(Vector2 pos, Network.Lobby.Skills.Skill skill)
        {
            activeSkills.HighlightEnabled = false;
            dragImage.gameObject.SetActive(false);
            if (!activeSkills.ActiveSelf)
                return;
            int skillPosNum = activeSkills.GetSkillNumByPos(GetPointerPos());
            if (skillPosNum == -1)
                return;
            onSkillEquipRequest.Invoke(skill, skillPosNum);
        }

        /// <summary>
        /// Lowers the mouse position by 25 pixels, so (400, 300) becomes (400, 275), then converts
        /// it to world space with the canvas camera.
        /// </summary>
        Vector2 GetPointerPos()
        {
            var pos = Input.mousePosition;
            pos.y -= 25;
            return canvas.worldCamera.ScreenToWorldPoint(pos);
        }
    }
}
