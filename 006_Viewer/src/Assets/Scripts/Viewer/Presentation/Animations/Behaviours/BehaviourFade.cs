/*
 * Fades RawImage components by writing alpha into the color of their material, copying the
 * material first so that changes go to a per-instance copy.
 */
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    /**
     * Deals with the fade (alpha) of an image.
     */
    public class BehaviourFade : BaseFade<RawImage>
    {
        #region Material
        private Material _Material;

        private Material m_Material
        {
            get => _Material;
            set
            {
                _Material = value;
                Components[0].material = value;
            }
        }
        #endregion

        /// <summary>
        /// Returns the copy's alpha, or 0 when no RawImage qualifies.
        /// </summary>
        public override float GetInitial()
        {
            if (HasComponent())
            {
                if (m_Material == null)
                {
                    m_Material = Instantiate(Components[0].material);
                    Components[0].material = m_Material;
                }
                return m_Material.color.a;
            }
            return 0;
        }

        protected override void SetAlpha(float alpha, RawImage p)
        {
            // A copy is made only while m_Material is unset; later components are written through
            // their own material.
            if (m_Material == null)
            {
                m_Material = Instantiate(p.material);
                p.material = m_Material;
            }

            Color color = m_Material.color;
            color.a = alpha;
            // Keeps the material's red, green and blue channels and replaces only alpha.
            p.material.color = new Color(p.material.color.r, p.material.color.g, p.material.color.b, alpha);
        }

        public override bool HasProperty(RawImage component)
        {
            if (m_Material == null)
            {
                m_Material = Instantiate(component.material);
                component.material = m_Material;
            }

            // Only RawImages whose material has a _Color property join the fade list.
            if (component.material.HasProperty("_Color"))
            {
                return true;
            }

                return false;
        }
    }
}
