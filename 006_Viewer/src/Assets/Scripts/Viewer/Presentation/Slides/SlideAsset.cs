/*
 * Resets a pooled slide object so it can be reused. Clear puts the transform back to identity and
 * strips every component that is not of a kept type. It then gives the RawImage a blank
 * transparent material, sends child slide objects back to the PoolingSystem and destroys other
 * children, and clears any InputToolBox. Update and Clear both make sure a FixMaterial component
 * is present.
 */
using CalraTo.PoolingSystemNS;
using SuperPowerXML.Model;
using UnityEngine;
using UnityEngine.UI;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;

namespace CalraTo.Viewer.Presentation.Slides
{
    public class SlideAsset : MonoBehaviour
    {
        /// <summary>
        /// Runs every frame, so a FixMaterial removed at runtime is added back by the next frame.
        /// </summary>
        private void Update()
        {
            if (this.gameObject.GetComponent<FixMaterial>() == null)
            {
                this.gameObject.AddComponent<FixMaterial>();
            }
        }

        private Material _DefaultMaterial { get; set; }

        /// <summary>
        /// Created lazily once per instance from the built-in "UI/Default" shader and tinted white
        /// with alpha 0, so an image using it renders fully transparent while that tint stays.
        /// </summary>
        private Material m_DefaultMaterial
        {
            get
            {
                if (_DefaultMaterial == null)
                {
                    _DefaultMaterial = new Material(Shader.Find("UI/Default"));
                    _DefaultMaterial.color = new Color(1, 1, 1, 0);
                }
                return _DefaultMaterial;
            }
        }

        public void Clear()
        {
            this.transform.localPosition = Vector3.zero;
            this.transform.localRotation = Quaternion.identity;
            this.transform.localScale = Vector3.one;
            // Unity's Destroy only takes effect at the end of the frame, so the removed components
            // are still attached while the rest of Clear runs.
            ClearBehaviours();
            var image = this.GetComponent<RawImage>();
            // This tints the material the image held before; ClearShader below then replaces it
            // with the transparent default and drops the texture.
            image.material.color = Color.white;
            image.enabled = true;
            this.gameObject.tag = "Untagged";
            ClearChildren();
            ClearShader(image);
            ClearInput();
            this.transform.name = "SlideAsset";

            if (this.gameObject.GetComponent<FixMaterial>() == null)
            {
                this.gameObject.AddComponent<FixMaterial>();
            }
        }

        private void ClearInput()
        {
            var inputToolbox = this.gameObject.GetComponent<InputToolBox>();
            if (inputToolbox != null)
            {
                inputToolbox.Clear();
            }
        }

        private void ClearChildren()
        {
            int count = this.transform.childCount;
            // Walks from the last child to the first, so returning a child to the pool or
            // destroying it cannot shift the index of a child still to be visited.
            while (count-- > 0)
            {
                var child = this.transform.GetChild(count);
                var slideAsset = child.GetComponent<SlideAsset>();
                if (slideAsset)
                {
                    // Child slide assets are reset recursively in the same way before they go back
                    // to the pool; any other child object is destroyed.
                    slideAsset.Clear();
                    Singleton<PoolingSystem<SlideAsset>>.Instance.ReturnToPool(slideAsset);
                }
                else
                {
                    Destroy(child.gameObject);
                }
            }
        }

        private void ClearShader(RawImage image)
        {
            image.material = m_DefaultMaterial;
            image.texture = null;
        }

        private void ClearBehaviours()
        {
            var inputDataBindingObject = this.GetComponent<InputDataBindingObject>();
            // Any exception from this Destroy is swallowed so the rest of the reset still runs.
            try
            {
                if (inputDataBindingObject != null)
                {
                    Destroy(inputDataBindingObject);
                }
            }
            catch { }

            var questionnaireControl = this.GetComponent<UserInput.Questionnaires.QuestionnaireControl>();
            if (questionnaireControl != null)
            {
                Destroy(questionnaireControl);
            }

            // Each component whose exact runtime type is not in this list is destroyed; the check
            // is exact type equality, so a subclass of a kept type is removed too.
            foreach (var component in this.gameObject.GetComponents<Component>())
            {
                if (component.GetType() != typeof(GameObject) &&
                    component.GetType() != typeof(SlideAsset) &&
                    component.GetType() != typeof(Shape) &&
                    component.GetType() != typeof(CanvasRenderer) &&
                    component.GetType() != typeof(RectTransform) &&
                    component.GetType() != typeof(Material) &&
                    component.GetType() != typeof(RawImage) &&
                    component.GetType() != typeof(FixMaterial) &&
                    component.GetType() != typeof(BoxCollider) &&
                    component.GetType() != typeof(InputToolBox)
                    )
                {
                    Destroy(component);
                }
            }
        }

        private void ClearColliders()
        {
            foreach (var collider in this.GetComponents<Collider>())
            {
                Destroy(collider);
            }
        }
    }
}
