/*
 * Extends IUpdatable, so concealers also get Update and SetUpdater. They show or hide an object
 * and expose Unity click events for listeners to the shown and hidden transitions.
 */
using UnityEngine.UI;

namespace Client.UI.Concealers
{
    interface IObjectConcealer : IUpdatable
    {
        bool IsVisible { get; }
        void Show();
        void Hide();
        Button.ButtonClickedEvent OnShownUp { get; }
        Button.ButtonClickedEvent OnHiddenDown { get; }
    }
}
