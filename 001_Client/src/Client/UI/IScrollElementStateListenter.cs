/*
 * Receives a notice when a SkillImage element becomes active.
 */
namespace Client.UI
{
    public interface IScrollElementStateListenter
    {
        void OnElementActive(SkillImage image);
    }
}
