using UnityEngine;

namespace Client.UI.Popups
{
    /// <summary>
    /// A popup made from its prefab the first time it is shown; the subclass names the prefab and binds its parts.
    /// </summary>
    abstract class PopupObject : IPopupObject
    {
        protected Transform transform;

        public bool IsVisible
        {
            get { return transform != null && transform.gameObject.activeSelf; }
        }

        public void Show()
        {
            if (transform == null)
                BindGameObjects(Object.Instantiate(DownloadPrefab()));
            transform.gameObject.SetActive(true);
        }

        public void Hide()
        {
            if (transform != null)
                transform.gameObject.SetActive(false);
        }

        public void SetScaleFactor(float scale)
        {
            if (transform != null)
                transform.localScale = new Vector3(scale, scale, scale);
        }

        protected abstract Transform DownloadPrefab();

        protected virtual void BindGameObjects(Transform transform)
        {
            this.transform = transform;
        }
    }
}
