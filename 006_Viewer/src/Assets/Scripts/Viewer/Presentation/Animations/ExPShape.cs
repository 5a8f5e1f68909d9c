/*
 * Extension methods that turn a shape's model settings into components on its Unity object.
 * MapToolBox reads the model toolbox and copies its Lock onto the shape's InputToolBox. Depending
 * on the toolbox type it may attach a ToolBox or flag the slide as holding a 3D model, and it
 * hands back the ids of grouped shapes. MapHyperLink adds a go-to-slide or go-to-URL behaviour.
 */
using CalraTo.Viewer.Presentation.Animations.Behaviours;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;
using CalraTo.Viewer.Presentation.Controls;
using CalraTo.Viewer.Presentation.Slides;
using CalraTo.Shared;

namespace CalraTo.Viewer.Presentation.Animations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using SuperPowerXML.Model;
    using UnityEngine;

    public static class ExPShape
    {


        /// <summary>
        /// groupShapesIDs stays null unless the InputToolBox ends with a DefaultToolBox set, so
        /// callers must handle null.
        /// </summary>
        public static void MapToolBox(this PShape pshape, Shape shape, out List<int> groupShapesIDs)
        {
            groupShapesIDs = null;

            if (pshape.ToolBox == null)
            {
                InputToolBox toolbox = shape.gameObject.GetComponent<InputToolBox>();

                return;
            }


            // GetComponent returns null when the object has no InputToolBox, so the next line
            // requires one to be present.
            InputToolBox inputToolBox = shape.gameObject.GetComponent<InputToolBox>();
            inputToolBox.Lock = pshape.ToolBox.Lock;

            GameObject go = shape.gameObject;

            switch (pshape.ToolBox.Type)
            {
                case PDefaultToolBox.ToolBoxType.Edit:
                    Debug.LogError("MISSING: PDefaultToolBox.ToolBoxType.Edit");
                    break;
                case PDefaultToolBox.ToolBoxType.Explosion:
                    Debug.LogError("MISSING: PDefaultToolBox.ToolBoxType.Explosion");
                    break;
                case PDefaultToolBox.ToolBoxType.Vanish:
                    Debug.LogError("MISSING: PDefaultToolBox.ToolBoxType.Vanish");
                    PVanishToolBox vanish = pshape.ToolBox as PVanishToolBox;

                    switch (vanish.VanishType)
                    {
                        case PVanishToolBox.EnVanishType.Ascend:
                            Debug.LogError("MISSING: PVanishToolBox.EnVanishType.Ascend");
                            break;
                        case PVanishToolBox.EnVanishType.Fade:
                            Debug.LogError("MISSING: PVanishToolBox.EnVanishType.Fade");
                            break;
                        case PVanishToolBox.EnVanishType.ScaleAndTurn:
                            Debug.LogError("MISSING: PVanishToolBox.EnVanishType.ScaleAndTurn");
                            break;
                        case PVanishToolBox.EnVanishType.ScaleAndFade:
                            Debug.LogError("MISSING: PVanishToolBox.EnVanishType.ScaleAndFade");
                            break;
                    }

                    break;
                case PDefaultToolBox.ToolBoxType.QuizLink:
                    Debug.LogError("MISSING: PDefaultToolBox.ToolBoxType.Edit");
                    break;
                case PDefaultToolBox.ToolBoxType.InlineQuiz:
                    Debug.LogError("MISSING: PDefaultToolBox.ToolBoxType.Edit");
                    break;
                case PDefaultToolBox.ToolBoxType.ImagePreview:
                    Debug.LogError("MISSING: PDefaultToolBox.ToolBoxType.Edit");
                    break;
                case PDefaultToolBox.ToolBoxType.VideoYouTube:
                    Debug.LogError("MISSING: PDefaultToolBox.ToolBoxType.Edit");
                    break;
                // A Default toolbox gets its own ToolBox component only when locked; an
                // InputToolBox whose DefaultToolBox stays null sends every event to the manager's
                // current toolbox.
                case PDefaultToolBox.ToolBoxType.Default:
                    if (pshape.ToolBox.Lock)
                    {
                        inputToolBox.DefaultToolBox = go.AddComponent<ToolBox>();
                    }
                    
                    break;
                // A 3D viewer toolbox must be the P3DViewerToolBox subtype; otherwise the method
                // logs and returns before the group ids are read, leaving groupShapesIDs null.
                case PDefaultToolBox.ToolBoxType.ModelViewer3D:
                    if (!(pshape.ToolBox is P3DViewerToolBox))
                    {
                        Debug.LogError("P3DViewer toolbox is null!");
                        return;
                    }

                    shape.Slide.Has3DModel = true;

                    break;

            }

            // List.Reverse works in place, so the model's own list is reversed and that same list
            // object is returned; e.g. ids [4, 7, 9] come back as [9, 7, 4], and a second call on
            // the same PShape would restore [4, 7, 9].
            if (inputToolBox.DefaultToolBox != null)
            {
                pshape.ToolBox.GroupShapesID.Reverse();
                groupShapesIDs = pshape.ToolBox.GroupShapesID;
            }
        }

        /// <summary>
        /// Does nothing when the shape has no hyperlink or when its type is neither Slide nor Web.
        /// </summary>
        public static void MapHyperLink(this PShape pshape, Shape shape)
        {
            PHyperlink hyperlink = pshape.Hyperlink;

            if (hyperlink == null) return;

            switch (hyperlink.HyperLinkType)
            {
                case PHyperlink.HyperLinkTypeEnum.Slide:

                    // SlideNumber is copied unchanged into SlideIndex.
                    BehaviourGoToSlide goToSlide = shape.gameObject.AddComponent<BehaviourGoToSlide>();
                    goToSlide.SlideIndex = hyperlink.SlideNumber;

                    break;
                case PHyperlink.HyperLinkTypeEnum.Web:

                    // A Web link with a null address adds no component at all.
                    if (hyperlink.Address != null)
                    {
                        BehaviourGoToURL goToURL = shape.gameObject.AddComponent<BehaviourGoToURL>();
                        goToURL.URL = hyperlink.Address;
                    }
                    break;

            }
        }
    }
}
