using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SelvoTec
{
    /// <summary>Holds the table's redraw while a button is pressed, so the press isn't lost.</summary>
    public class LorvevanPressGuard : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public LorvevanApp Owner;
        public void OnPointerDown(PointerEventData eventData) { if (Owner) { Owner.HoldUI(); } }
        public void OnPointerUp(PointerEventData eventData) { if (Owner) { Owner.ReleaseUI(); } }
    }

    /// <summary>Fills its RawImage's frame with the picture, cropping rather than stretching it.</summary>
    public class LorvevanCoverImage : MonoBehaviour
    {
        /// <summary>The uv rectangle that shows an image of one aspect in a frame of another without distortion.</summary>
        public static Rect Cover(float imageAspect, float frameAspect)
        {
            if (imageAspect > frameAspect)
            {
                var width = frameAspect / imageAspect;
                return new Rect((1f - width) / 2f, 0f, width, 1f);
            }
            var height = imageAspect / frameAspect;
            return new Rect(0f, (1f - height) / 2f, 1f, height);
        }

        private void LateUpdate()
        {
            var image = GetComponent<RawImage>();
            var frame = ((RectTransform)transform).rect;
            if (!image || !image.texture || frame.height <= 0f || image.texture.height <= 0) { return; }
            image.uvRect = Cover((float)image.texture.width / image.texture.height, frame.width / frame.height);
        }
    }
}
