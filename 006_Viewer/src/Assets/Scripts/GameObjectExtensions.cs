using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;

namespace CalraTo
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Resets a pooled slide asset (its behaviours, children, material and input) for its next use.
        /// </summary>
        public static void Clear(this GameObject gameObject)
        {
            var slideAsset = gameObject.GetComponent<SlideAsset>();
            // Objects without a SlideAsset are left as they are.
            if (slideAsset != null)
            {
                slideAsset.Clear();
            }
        }
    }
}
