/*
 * SetSkill stores the skill for subclasses and updates the Image: it is hidden for null, and
 * otherwise shows the sprite named after the skill's Name.
 */
using Client.Network.Lobby.Skills;
using UnityEngine;
using UnityEngine.UI;

namespace Client.UI
{
    /// <summary>
    /// Иконка скила.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class SkillImage : MonoBehaviour
    {
        protected Skill skill;

        public virtual void SetSkill(Skill skill, bool dragged = false)
        {
            this.skill = skill;
            var image = GetComponent<Image>();
            image.enabled = skill != null;
            // Resources.Load gives null when no sprite matches Name, which leaves the image
            // enabled but without a sprite.
            image.sprite = skill == null ? null : Resources.Load<Sprite>("Sprites/Skills/" + skill.Name);
            image.color = new Color(1, 1, 1, dragged ? 0.5f : 1); // the dragged copy is half transparent
        }
    }
}
