/*
 * Window listing the questionnaire's validation results. Each time it is enabled, it clears the
 * list and then adds one list item per result, one per frame. Its continue action lets the
 * questionnaire skip validation and, unless ClosePresentation is set, sends the data.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class ValidationResultsWindow : MonoBehaviour
    {
        /// <summary>
        /// Static, so shared by every window; QuestionnaireSender clears it before showing the
        /// window.
        /// </summary>
        public static bool ClosePresentation;
        public GameObject ValidationResultListItemPrefab;
        public Transform ListTransform;

        public void OnEnable()
        {
            this.StartCoroutine(ShowResultsCor());
        }

        private IEnumerator DestroyItemsCor()
        {
            while (ListTransform.childCount > 0)
            {
                Destroy(ListTransform.GetChild(0).gameObject);
                yield return null;
            }
        }

        private IEnumerator ShowResultsCor()
        {
            // Destroy takes effect only at the end of the frame, so the loop yields each time;
            // without the yield, childCount would never drop and the loop would not end.
            while (ListTransform.childCount > 0)
            {
                Destroy(ListTransform.GetChild(0).gameObject);
                yield return null;
            }

            if (Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.ValidationResults.Count > 0)
            {
                foreach (var validationResult in Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.ValidationResults)
                {
                    var go = Instantiate(this.ValidationResultListItemPrefab);
                    go.transform.SetParent(this.ListTransform);
                    var item = go.GetComponent<ValidationResultListItem>();
                    if (item != null)
                    {
                        item.Initialize(validationResult);
                    }
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Shows the window of the scene (listing the questionnaire's validation results anew).
        /// </summary>
        public static void Show()
        {
            // Finds the window even while it is inactive; with none in the scene nothing happens.
            var window = FindObjectOfType<ValidationResultsWindow>(true);
            if (window != null)
            {
                // Deactivating first makes OnEnable run again, so an already open window rebuilds
                // its list.
                window.gameObject.SetActive(false);
                window.gameObject.SetActive(true);
            }
        }

        public void ContinueWithouthQuestionnaireData()
        {
            Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.IgnoreValidation = true;
            // When ClosePresentation is set, IgnoreValidation stays true and nothing is sent here.
            if (!ClosePresentation)
            {
                QuestionnaireSender.SendData();
                Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.IgnoreValidation = false;
            }
        }
    }
}
