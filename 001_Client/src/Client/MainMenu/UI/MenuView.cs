/*
 * Base for menu screens: loads a prefab from Resources, instantiates it under a parent fully
 * transparent and not yet shown, and switches visibility by playing show or hide clips on the
 * prefab's Animation, with one flag tracking the state.
 */
using UnityEngine;

namespace Client.MainMenu.UI
{
	abstract class MenuView : Client.UI.IMenuView
	{
		protected bool enabled;

		internal bool IsVisible
		{
			get { return enabled; }
		}
		protected Transform Transform
		{
			get;
			private set;
		}
		protected string ShowAnimName
		{
			get;
			set;
		}
		protected string HideAnimName
		{
			get;
			set;
		}

		protected Animation anim;

		public MenuView(Transform parent, string prefabResourcePath)
		{
			Transform = Resources.Load<Transform>(prefabResourcePath);
			var prefabName = Transform.name;
			Transform = UnityEngine.Object.Instantiate<Transform>(Transform, parent, false);
			// Instantiate names the copy after its source plus a "(Clone)" suffix; restoring the
			// prefab name keeps the object's name the same as the prefab's.
			Transform.name = prefabName;
			this.ShowAnimName = "ShowMenuView";
			this.HideAnimName = "HideMenuView";
			anim = Transform.GetComponent<Animation>();

			var canvasGroup = Transform.GetComponent<CanvasGroup>();
			canvasGroup.alpha = 0;
		}

		public virtual void Hide()
		{
			if (!enabled)
				return;

			anim.Play(HideAnimName);

			enabled = false;
		}

		public virtual void Show()
		{
			if (enabled)
				return;

			anim.Play(ShowAnimName);
			enabled = true;
		}
	}
}
