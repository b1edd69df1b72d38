/*
 * Receives the three stages of dragging a skill image: start, move and stop. Each call gets the
 * pointer position and the dragged Skill.
 */
using Client.Network.Lobby.Skills;
using UnityEngine;

namespace Client.UI
{
    public interface ISkillImageDragProvider
    {
        void OnImageDragStart(Vector2 pos, Skill skill);
        void OnImageDrag(Vector2 pos, Skill skill);
        void OnImageDragStop(Vector2 pos, Skill skill);
    }
}
