/*
 * Maps link shape names to slide numbers. LoadLinks scans every slide for shapes whose name
 * contains LINK_ID. GetSlideLinks takes the map from the first scene MonoBehaviour that implements
 * IPresentationLinks. GetSlideLink resolves a single name and returns -1 when it can't.
 */
using CalraTo.Viewer.Interfaces;
using SuperPowerXML.Model;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CalraTo.Viewer.PresentaionUtils._3D
{
  public static class SOLVIVIA_PresentationLinkLoader
  {
    public static string LINK_ID = "LinkID";

    public static Dictionary<string, int> LoadLinks(PPresentation presentation)
    {
        Dictionary<string, int> slideHyperlinks = new Dictionary<string, int>();
  
        foreach (PSlide slide in presentation.Slides)
        {
          List<PShape> linksOnSlide =
            slide.ShapeTree.Shapes.Where(x => x.Name.Contains(LINK_ID)).ToList();
          foreach (PShape shape in linksOnSlide)
          {
            // A name that appears on several slides keeps the first slide in enumeration order.
            // For example, a link shape on slides 2 and 5 maps to 2.
            if (!slideHyperlinks.ContainsKey(shape.Name))
            {
              slideHyperlinks.Add(shape.Name, slide.SlideNumber);
            }
          }
        }

        // Returns null instead of an empty dictionary, so callers must check for null.
        return slideHyperlinks.Count > 0 ? slideHyperlinks : null;
    }
      

      public static Dictionary<string, int> GetSlideLinks()
      {
        // If several components implement the interface, the first one in the search result is
        // used.
        IPresentationLinks presentationLinks =
          Object.FindObjectsOfType<MonoBehaviour>().OfType<IPresentationLinks>().FirstOrDefault();

        return presentationLinks != null ? presentationLinks.PresentationLinks : null;
      }

      public static int GetSlideLink(string key, IPresentationLinks presentaitonLinks)
      {
        // Returns -1 for a null provider, a null map or a missing key.
        int response = -1;
        if (presentaitonLinks != null 
            && presentaitonLinks.PresentationLinks != null)
        {
          if (!presentaitonLinks.PresentationLinks.ContainsKey(key))
          {
            return -1;
          }

          response = presentaitonLinks.PresentationLinks[key];
        }

        return response;
      }
  }
}
