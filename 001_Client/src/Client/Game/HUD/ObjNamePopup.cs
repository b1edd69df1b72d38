/*
 * A popup that shows an object's name in a Text label, built on the PopupObject base, which loads
 * the prefab and binds its children. The name may be set before or after binding: it is stored and
 * then written once the label exists.
 */
using UnityEngine;
using UnityEngine.UI;

using Client.UI;
using Client.UI.Popups;

namespace Client.Game.HUD
{
    internal class ObjNamePopup : PopupObject
    {
        private Text label;

        private string name;

        protected override Transform DownloadPrefab()
        {
            Transform prefab = Resources.Load<Transform>(ResourcesInfo.objNamePopupPrefabPath);

            // A missing prefab is only logged; null is still returned to the base class.
            if (prefab == null)
            {
                Debug.LogWarning("Can not find prefab at path: " + ResourcesInfo.objNamePopupPrefabPath);
            }

            return prefab;
        }

        public void SetObjName(string name)
        {
            this.name = name;
            // The label is null until BindGameObjects runs, so an early name is only stored and is
            // applied during binding.
            if (label != null)
            {
                ApplyName();
            }
        }

        protected override void BindGameObjects(Transform transform)
        {
            base.BindGameObjects(transform);

            label = transform.FindChildComponent<Text>("Text");

            ApplyName();
        }

        private void ApplyName()
        {
            label.text = name;
        }
    }
}
