/*
 * Shows one questionnaire validation result by copying its error message into this row's text.
 */
using CalraTo.Viewer.Presentation.UserInput.Questionnaires;
using UnityEngine;
using UnityEngine.UI;

public class ValidationResultListItem : MonoBehaviour {
	public Text ErrorMessage_Text;

    public void Initialize(ValidationResult result) {
        ErrorMessage_Text.text = result.ErroMessage;
    }
}
