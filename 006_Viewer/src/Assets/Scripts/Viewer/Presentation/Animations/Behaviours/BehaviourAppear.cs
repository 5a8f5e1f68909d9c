/*
 * Shows or hides a RawImage instantly by setting the alpha of its material to 1 or 0, then reports
 * completion at once. Play and Complete run the same step, while Stop and Pause do nothing. The
 * material is copied on first use so the change applies to a per-instance copy, and that copy is
 * destroyed along with the component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    public class BehaviourAppear : BehaviourAnimation, IDefaultBehaviour
    {
        private bool _hide = false;
        private Material _Material;

        /// <summary>
        /// The setter also assigns the material to the RawImage.
        /// </summary>
        private Material m_Material
        {
            get => _Material;
            set
            {
                _Material = value;
                GetComponent<RawImage>().material = value;

            }
        }

        #region Metodos_Invocados_por_CalraTo

        public override void Action()
        {
            if (m_Material == null)
            {
                m_Material = Instantiate(GetComponent<RawImage>().material);
                GetComponent<RawImage>().material = m_Material;
            }

            Color color = this.m_Material.color;

            // SetDefault makes the action hide and SetDefaultReverse makes it show; with neither
            // called, the field's initial value shows the image.
            if (_hide)
            {
                color.a = 0f;
            }
            else
            {
                color.a = 1f;
            }
            this.m_Material.color = color;

            ActionCompleted();
        }

        public override void Stop()
        {
            return;
        }
        #endregion

        public void SetDefault()
        {
            _hide = true;
        }

        public void SetDefaultReverse()
        {
            _hide = false;
        }

        public override void Play()
        {
            Action();
        }

        public override void Pause()
        {
            return;
        }

        public override void Complete()
        {
            Action();
        }

        protected virtual void OnDestroy()
        {
            if (m_Material != null)
            {
                Destroy(m_Material);
                m_Material = null;
            }
        }
    }
}
