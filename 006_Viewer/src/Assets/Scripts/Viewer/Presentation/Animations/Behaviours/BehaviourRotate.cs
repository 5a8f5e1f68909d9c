/*
 * Rotates the target toward a tweened Euler angle, turning it each frame by the difference from
 * its current rotation, either in place or around a pivot object.
 */
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourRotate : BaseBehaviourAnimation<Vector3>
    {
        public GameObject _centerOfRotation;
        private RectTransform _centerOfRotationRT;

        /// <summary>
        /// Creates the pivot on first read as a child of Target at local (10, 10, 0); Tween uses a
        /// pivot only once one exists.
        /// </summary>
        public GameObject CenterOfRotation
        {
            get
            {
                if(_centerOfRotation == null)
                {
                    _centerOfRotation = new GameObject("RotateAroundPoint");

                    var rectTransform = _centerOfRotation.AddComponent<RectTransform>();
                    rectTransform.SetParent(Target);

                    rectTransform.localPosition = new Vector3(10, 10, 0);
                    rectTransform.localRotation = Quaternion.identity;
                    rectTransform.localScale = Vector3.one;
                }

                return _centerOfRotation;
            }
        }

        private RectTransform m_CenterOfRotationRT
        {
            get
            {
                if (_centerOfRotationRT == null)
                {
                    _centerOfRotationRT = _centerOfRotation.GetComponent<RectTransform>();
                }

                return _centerOfRotationRT;
            }
        }

        public override Vector3 GetInitial()
        {
            return TargetRotation;
        }

        protected override void Tween(Vector3 rotation)
        {
            // RotateAround uses the pivot's world position and world axes.
            if(_centerOfRotation != null)
            {
                // Each axis step rereads TargetRotation after the previous turn, e.g. a current z
                // of 30 and a tween value z of 90 turn by 60.
                Target.transform.RotateAround(_centerOfRotation.transform.position, new Vector3(1, 0, 0), rotation.x - TargetRotation.x);
                Target.transform.RotateAround(_centerOfRotation.transform.position, new Vector3(0, 1, 0), rotation.y - TargetRotation.y);
                Target.transform.RotateAround(_centerOfRotation.transform.position, new Vector3(0, 0, 1), rotation.z - TargetRotation.z);
            }
           else
            {
                // Without a pivot, Rotate turns around the target's own axes.
                Target.transform.Rotate(new Vector3(1, 0, 0), rotation.x - TargetRotation.x);
                Target.transform.Rotate(new Vector3(0, 1, 0), rotation.y - TargetRotation.y);
                Target.transform.Rotate(new Vector3(0, 0, 1), rotation.z - TargetRotation.z);
            }
        }
    }

}
