/*
 * Base for toolboxes that act on the shape last hit by the 2D camera. SelectedShape caches the
 * Shape of the hit object and refreshes the cache when the hit object changes. PerformAction
 * applies an action to that shape, or to each of its members when it is a group.
 */
using CalraTo.Viewer.Cameras;
using CalraTo.Viewer.Presentation.Slides;

namespace CalraTo.Viewer.Presentation.Animations.Toolboxes
{
    using UnityEngine;

    /// <summary>
    /// Base class for toolboxes which handle input events
    /// </summary>
    public class ToolBox:InputEvents
    {
        private GameObject _oldSelected;
        private Shape _selectedShape;

        /// <summary>
        /// Reads Camera2D's last hit on every access, so a hit with a collider must already have
        /// happened.
        /// </summary>
        public GameObject SelectedGO => Camera2D.Instance.LastHit.collider.gameObject;

        public virtual Shape SelectedShape
        {
            get
            {
                // GetComponent runs again only when the cache is empty, the previous object is
                // null or destroyed, or the hit object has changed. A hit object without a Shape
                // leaves the cache null, so it is looked up again on every access.
                if ((_selectedShape == null) || (_oldSelected == null) || (_oldSelected != SelectedGO))
                {
                    _selectedShape = Camera2D.Instance.LastHit.collider.gameObject.GetComponent<Shape>();
                    _oldSelected = Camera2D.Instance.LastHit.collider.gameObject;
                }
                
                return _selectedShape;
            }
        }

        /// <summary>
        /// 對某 Shape 執行某方法，只能夠在同步運作的方法選用  ，沒有bug 勿改
        /// </summary>
        public void PerformAction(System.Action<Shape> action)
        {
            PerformAction(action, SelectedShape);
        }

        /// <summary>
        /// 對某 Shape 執行某方法，只能夠在同步運作的方法選用  ，沒有bug 勿改
        /// </summary>
        public void PerformAction(System.Action<Shape> action, Shape selectedShape)
        {
            if (selectedShape != null)
            {
                // A grouped shape gets the action on its members only, never on itself.
                if (selectedShape.HasGroupShapes == true)
                {
                    PerformActionOnGroup(action, selectedShape);
                    return;
                }

                else
                    action(selectedShape);
            }
        }

        /// <summary>
        /// 對某 GroupShape 執行某方法，只能夠在同步運作的方法選用  ，沒有bug 勿改
        /// </summary>
        private void PerformActionOnGroup(System.Action<Shape> action, Shape selectedShape)
        {
            if (selectedShape != null)
            {
                if (selectedShape.HasGroupShapes == true && selectedShape.GroupShapes != null)
                {
                    foreach (Shape shape in selectedShape.GroupShapes)
                    {
                        // Unity's null check also skips members whose objects were destroyed.
                        if (shape != null && shape.gameObject != null)
                            action(shape);
                    }
                }
            }
        }
    }
}
