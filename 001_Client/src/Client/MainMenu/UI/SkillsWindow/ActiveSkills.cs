/*
 * Manages the three equipped-skill slots of the skills window. Init gives the skill set's skills
 * to the slot images, and a slot click raises OnSlotClick with that slot's skill and index. While
 * a skill is dragged, ProcessSkillDrag uses GetSkillNumByPos to find the slot under the pointer
 * and light its highlight.
 */
using System;
using Client.Network.Lobby.Skills;
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.SkillsWindow
{
    /// <summary>
    /// The three slots of equipped skills ("Slot0".."Slot2": a button, "AbilityImage", "Highlight").
    /// </summary>
    class ActiveSkills
    {
        const int slotsCount = 3;

        readonly Transform transform;
        readonly RectTransform[] slots = new RectTransform[slotsCount];
        readonly SkillImage[] images = new SkillImage[slotsCount];
        readonly GameObject[] highlights = new GameObject[slotsCount];
        Skill[] skills = new Skill[slotsCount];

        public event Action<Skill, int> OnSlotClick;

        public bool ActiveSelf
        {
            get { return transform.gameObject.activeSelf; }
        }

        public bool HighlightEnabled
        {
            set
            {
                foreach (var highlight in highlights)
                    highlight.SetActive(value);
            }
        }

        public ActiveSkills(Transform transform)
        {
            this.transform = transform;
            for (int i = 0; i < slotsCount; i++)
            {
                // Copy of i so each click handler keeps its own slot index.
                var slotNum = i;
                slots[i] = (RectTransform)transform.Find("Slot" + i);
                images[i] = slots[i].FindChildComponent<SkillImage>("AbilityImage");
                highlights[i] = slots[i].Find("Highlight").gameObject;
                highlights[i].SetActive(false);
                // The skill set may hold fewer than three skills, so a slot past its end reports a
                // null skill.
                slots[i].GetComponent<Button>().onClick.AddListener(() => OnSlotClick?.Invoke(slotNum < skills.Length ? skills[slotNum] : null, slotNum));
            }
        }

        public void SetActive(bool value)
        {
            transform.gameObject.SetActive(value);
        }

        public void Init(SkillSet skillSet)
        {
            skills = skillSet.skills;
            for (int i = 0; i < slotsCount; i++)
                images[i].SetSkill(i < skills.Length ? skills[i] : null);
        }

        /// <summary>
        /// While a skill is dragged, only the slot under it is highlighted.
        /// </summary>
        public void ProcessSkillDrag(Vector2 pos, Skill skill)
        {
            var slotNum = GetSkillNumByPos(pos);
            // When the pointer is over no slot (-1), all three highlights stay on; over slot 1,
            // only highlight 1 is on.
            for (int i = 0; i < slotsCount; i++)
                highlights[i].SetActive(slotNum == -1 || slotNum == i);
        }

        public int GetSkillNumByPos(Vector2 pos)
        {
            for (int i = 0; i < slotsCount; i++)
            {
                // Converts pos into the slot's local space and tests it against the slot's rect.
                // The first slot that contains it wins, and -1 means none.
                if (slots[i].rect.Contains(slots[i].InverseTransformPoint(pos)))
                    return i;
            }
            return -1;
        }
    }
}
