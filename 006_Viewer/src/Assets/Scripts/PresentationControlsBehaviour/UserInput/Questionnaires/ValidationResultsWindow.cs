/*
 * Lists the current questionnaire's validation results each time the window is enabled. It first
 * clears the old rows and then adds one row per result, one step per frame.
 * ContinueWithouthQuestionnaireData lets the user skip validation and send the questionnaire data,
 * unless the static ClosePresentation flag is set.
 */
using System.Collections;
using System.Collections.Generic;
using CalraTo.Viewer.Presentation;
using CalraTo.Viewer.Presentation.Behaviours;
using CalraTo.Viewer.Presentation.UserInput.Questionnaires;
using UnityEngine;
using UnityEngine.UI;

public class ValidationResultsWindow : MonoBehaviour {
    public static bool ClosePresentation;

    public GameObject ValidationResultListItemPrefab;
    public Transform ListTransform;

    public void OnEnable() {
        StartCoroutine(ShowResultsCor());
    }

    IEnumerator DestroyItemsCor()
    {
        while (ListTransform.childCount > 0)
        {
            Destroy(ListTransform.GetChild(0).gameObject);
            yield return null;
        }
    }

    IEnumerator ShowResultsCor(){
        
        // Destroy takes effect only at the end of the frame, so yielding is what lets childCount
        // fall; without the yield this loop would never end.
        while (ListTransform.childCount > 0)
        {
            Destroy(ListTransform.GetChild(0).gameObject);
            yield return null;
        }

        if (PresentationControlsBehaviour.Instance.SlideManager.Questionnaire.ValidationResults.Count > 0) {
            foreach (var item in PresentationControlsBehaviour.Instance.SlideManager.Questionnaire.ValidationResults) {
                GameObject listItemInstance = Instantiate(ValidationResultListItemPrefab);
                listItemInstance.transform.SetParent(ListTransform);
                ValidationResultListItem listItem = listItemInstance.GetComponent<ValidationResultListItem>();
                if (listItem != null) { 
                    listItem.Initialize(item);
                }
                yield return null;
            }
        }
    }

    public void ContinueWithouthQuestionnaireData() {
        PresentationControlsBehaviour.Instance.SlideManager.Questionnaire.IgnoreValidation = true;

        // When ClosePresentation is set, IgnoreValidation stays true and nothing is sent here.
        if (!ClosePresentation) { 
            QuestionnaireSender.SendData();
            PresentationControlsBehaviour.Instance.SlideManager.Questionnaire.IgnoreValidation = false;
        }
    }
}
