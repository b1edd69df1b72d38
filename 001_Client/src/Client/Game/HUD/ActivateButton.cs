/*
 * Loads the activate button prefab onto the HUD canvas and wraps it in an alpha-scale concealer
 * that the HUD updates, so callers toggle it with Show and Hide and subscribe to clicks through
 * OnClick.
 */
using Client.Network.Lobby.Skills;
using Client.UI;
using Client.UI.Concealers;
using UnityEngine;
using UnityEngine.UI;

namespace Client.Game.HUD
{
	class ActivateButton
	{
		Button button;
		IObjectConcealer buttonConcealer; 

		internal ActivateButton(HUDView hud)
		{
			var prefab = Resources.Load<Button>("Prefabs/UI/HUD/ActivateButton");
			this.button = Button.Instantiate(prefab, hud.canvas.transform);

			buttonConcealer = new AlphaScaleConcealer(this.button.gameObject, false);
			buttonConcealer.SetUpdater(hud);
		}

		internal void Show() => buttonConcealer.Show();
		internal void Hide() => buttonConcealer.Hide();

		internal Button.ButtonClickedEvent OnClick
		{
			get
			{
				return button.onClick;
			}
		}
	}
}
