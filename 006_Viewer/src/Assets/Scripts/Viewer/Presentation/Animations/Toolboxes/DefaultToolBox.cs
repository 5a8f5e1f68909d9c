/*
 * A toolbox whose clicks go to the slide manager: a user click runs DoSlideAnimation and an
 * automatic click runs CompleteSlideAnimation.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.Slides;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Toolboxes
{
    public class DefaultToolBox : ToolBox
    {
#pragma warning disable CS0672 // 成員覆寫已過時的成員
        /// <summary>
        /// The parameterless Click overrides an obsolete base member and is treated as a user
        /// click.
        /// </summary>
        public override void Click()
#pragma warning restore CS0672 // 成員覆寫已過時的成員
        {
            Click(false);
        }

        public override void Click(bool autoClick)
        {
            if (!autoClick)
            {
                Singleton<PresentationControlsBehaviour>.Instance.SlideManager.DoSlideAnimation();
            }
            else
            {
                Singleton<PresentationControlsBehaviour>.Instance.SlideManager.CompleteSlideAnimation();
            }
        }
    }
}
