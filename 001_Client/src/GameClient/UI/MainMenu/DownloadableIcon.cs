/*
 * Shows a sprite loaded from Resources by path on the Image of the same object, and shows or hides
 * that Image. The Image is looked up once and then cached.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameClient.UI.MainMenu
{
    /// <summary>
    /// An image whose sprite is loaded by path (from Resources).
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class DownloadableIcon : MonoBehaviour
    {
        Image image;

        Image Image
        {
            // Unity's bool test on an object is false when it is unassigned or destroyed, so the
            // lookup runs again in those cases.
            get { return image ? image : image = GetComponent<Image>(); }
        }

        public bool Enabled
        {
            get { return Image.enabled; }
            set { Image.enabled = value; }
        }

        public void DownloadIcon(string path)
        {
            // A path with no Sprite under Resources gives null, which clears the shown sprite.
            Image.sprite = Resources.Load<Sprite>(path);
        }
    }
}
