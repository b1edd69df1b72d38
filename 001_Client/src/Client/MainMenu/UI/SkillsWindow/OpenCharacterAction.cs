/*
 * Callback signature that receives a float cost.
 */
namespace Client.MainMenu.UI.SkillsWindow
{
    public delegate void OpenCharacterAction(float cost);
}
