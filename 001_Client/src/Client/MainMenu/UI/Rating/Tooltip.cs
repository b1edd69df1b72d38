/*
 * Wraps a tooltip's background image, label and CanvasGroup: Alpha drives the CanvasGroup and
 * Pivot drives the rect's pivot. SetText sizes the background to the text plus Offset, then places
 * it again. SetPosition moves the tooltip back on screen when its bottom or left edge would fall
 * below zero, and SetMousePosition places it at the cursor.
 */
using Client.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Client.MainMenu.UI.Rating
{
    class Tooltip
    {
        private ITextMeshProUGUIAdapter label;
        private RectTransform imageTransform;
        private Image image;
        private CanvasGroup canvasGroup;

        public Vector2 Pivot
        {
            get => imageTransform.pivot;
            set => imageTransform.pivot = value;
        }

        public float Alpha
        {
            get => canvasGroup.alpha;
            set => canvasGroup.alpha = value;
        }

        public Vector2 Offset { get; set; } = new Vector2(20, 30);

        public Tooltip(Transform transform)
        {
            label = transform.FindChildComponent<ITextMeshProUGUIAdapter>("Text");
            imageTransform = (RectTransform)transform;
            image = imageTransform.GetComponent<Image>();
            canvasGroup = transform.GetComponent<CanvasGroup>();
        }
        public void SetText(string text)
        {
            label.Text = text;
            var size = label.GetSize();
            
            imageTransform.sizeDelta = size + Offset;

            // The tooltip is placed again at its current spot because the new size can push an
            // edge off screen.
            SetPosition(imageTransform.position);
        }
        public void SetPosition(Vector2 position)
        {
            var camera = image.canvas.worldCamera;
            if (camera)
            {
                var screenPoint = camera.WorldToScreenPoint(position) / image.canvas.scaleFactor;
                // rect.yMin is the bottom edge relative to the pivot, compared in canvas units
                // after dividing by scaleFactor. For example, a screen y of 10 and a yMin of -50
                // sum to -40, so position.y grows by 40.
                if (screenPoint.y + imageTransform.rect.yMin < 0)
                {
                    position.y -= imageTransform.rect.yMin + screenPoint.y;
                }
                if (screenPoint.x + imageTransform.rect.xMin < 0)
                {
                    position.x -= imageTransform.rect.xMin + screenPoint.x;
                }
            }
            image.transform.position = position;
        }
        public void SetMousePosition()
        {
            var position = Input.mousePosition;
            position.z = 0;
            var camera = image.canvas.worldCamera;
            // Without a world camera, as with an overlay canvas, the mouse's pixel coordinates are
            // used as the position directly.
            if (camera)
            {
                position = camera.ScreenToWorldPoint(position);
            }
            SetPosition(position);
        }
    }
}
