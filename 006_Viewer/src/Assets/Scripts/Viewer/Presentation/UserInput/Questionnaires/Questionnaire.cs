/*
 * Holds the questionnaire's input components and validators and builds their controls on shape
 * GameObjects. InitializeQuestionnaireComponents registers each group's components and attaches
 * controls and data objects. Validate runs all validators and collects their errors. Reset clears
 * results and bound data, then raises the static OnReset event, which QuestionnaireControl
 * instances answer by reinitializing themselves.
 */
using CalraTo.Viewer.Presentation.Behaviours;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CalraTo.Viewer.Presentation.Animations.Toolboxes;

namespace CalraTo.Viewer.Presentation.UserInput.Questionnaires
{
    public class Questionnaire
    {
        /// <summary>
        /// Static, so one Reset reaches every subscribed QuestionnaireControl, whatever
        /// questionnaire built it.
        /// </summary>
        public static event EventHandler<EventArgs> OnReset;

        /// <summary>
        /// Filled by Validate, with duplicates skipped, and cleared at the start of each run.
        /// </summary>
        public List<ValidationResult> ValidationResults = new List<ValidationResult>();

        /// <summary>
        /// Validation component index according to the key
        /// </summary>
        public Dictionary<string, List<QuestionnaireInputValidationComponent>> ValidationComponents;
        /// <summary>
        /// Questionnaire components according to the order in the questionnaire
        /// </summary>
        public List<PresentationBehaviourComponent> QuestionnaireComponents;

        /// <summary>
        /// When set, Validate returns true without running any validator.
        /// </summary>
        public bool IgnoreValidation;

        public Questionnaire()
        {
            ValidationComponents = new Dictionary<string, List<QuestionnaireInputValidationComponent>>();
            QuestionnaireComponents = new List<PresentationBehaviourComponent>();
        }

        /// <summary>
        /// Contains uses the components' Equals, so a component already present, or one equal to
        /// it, is not added twice.
        /// </summary>
        public void AddQuestionnaireComponent(PresentationBehaviourComponent component)
        {
            if (!QuestionnaireComponents.Contains(component))
                QuestionnaireComponents.Add(component);
        }

        /// <summary>
        /// Several validators can share one key, and each is kept in insertion order in that key's
        /// list. No duplicate check is made here; callers check with GetValidationComponent first.
        /// </summary>
        public void AddValidationComponent(string key, QuestionnaireInputValidationComponent component)
        {
            if (!ValidationComponents.ContainsKey(key))
                ValidationComponents.Add(key, new List<QuestionnaireInputValidationComponent>());

            ValidationComponents[key].Add(component);
        }

        /// <summary>
        /// Returns the stored validator equal to the pattern, which can be a different instance.
        /// For example, a new validator with key "age" and message "Required" finds an earlier one
        /// with the same key and message. Returns null when none matches.
        /// </summary>
        public QuestionnaireInputValidationComponent GetValidationComponent(QuestionnaireInputValidationComponent pattern)
        {
            if(ValidationComponents.ContainsKey(pattern.Key))
            {
                var index = ValidationComponents[pattern.Key].IndexOf(pattern);
                if (index < 0)
                    return null;

                return ValidationComponents[pattern.Key][index];
            }

            return null;
        }

        /// <summary>
        /// Only the first validator under a key whose ValidationResults is non-null may show its
        /// error, and == is a reference comparison here. For example, with key "age" holding
        /// [required, range] and both failing, the required validator returns true and the range
        /// validator returns false.
        /// </summary>
        public bool CanShowValidationError(QuestionnaireInputValidationComponent component)
        {
            if(ValidationComponents.ContainsKey(component.Key))
            {
                foreach(var item in ValidationComponents[component.Key])
                {
                    if(item.ValidationResults != null)
                    {
                        if (item == component)
                            return true;
                        else
                            return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when any validator reports a result. The validators come from the
        /// questionnaire held by the PresentationControlsBehaviour singleton's SlideManager.
        /// </summary>
        public bool Validate()
        {
            if (IgnoreValidation)
                return true;

            ValidationResults.Clear();
          
            if (Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.ValidationComponents.Count > 0)
            {
                foreach (var inputValidationComponent in Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire.ValidationComponents)
                {
                    foreach (var inputValidationComponentObject in inputValidationComponent.Value)
                    {
                        if (inputValidationComponentObject != null)
                        {
                            var result = inputValidationComponentObject.Validate();

                            if (result != null)
                            {
                                foreach (var item in result)
                                {
                                    if (!ValidationResults.Contains(item))
                                    {
                                        ValidationResults.Add(item);
                                    }
                                }
                            }
                        }
                        // Observers are notified after every validator runs, so controls see both
                        // passing and failing outcomes.
                        inputValidationComponentObject.HandleObservers();
                    }
                }

                if (ValidationResults.Count > 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the last results first, removes each questionnaire component's key from the
        /// data-binding manager, and only then raises OnReset so that controls reinitialize against
        /// cleared data.
        /// </summary>
        public void Reset()
        {
            foreach (var inputValidationComponent in ValidationComponents.Values)
            {
                foreach (var inputValidationComponentObject in inputValidationComponent)
                {
                    inputValidationComponentObject.ValidationResults = null;
                }
            }

            foreach (var item in QuestionnaireComponents)
            {
                ViewerData.DataBindingManager.RemoveKey(item.Key);
            }

            if (OnReset != null)
                OnReset(this, new EventArgs());
        }

        /// <summary>
        /// Processes each group key in turn. Validators get their slide id and are registered
        /// unless an equal one already exists, and other IQuestionnaireComponent items are
        /// recorded. Each component then gets its control added to its shape and initialized, and
        /// receives a matching data object. Finally the group key is added to the exporter.
        /// </summary>
        public static void InitializeQuestionnaireComponents(Dictionary<string, List<PresentationBehaviourComponent>> questionnaireControlComponents)
        {
            var questionnaire = Singleton<PresentationControlsBehaviour>.Instance.SlideManager.Questionnaire;
            foreach (var questionnaireControlComponent in questionnaireControlComponents)
            {
                // Counts components in this group that got a control, so a radio button's Index is
                // its position among them.
                int index = 0;
                foreach (var component in questionnaireControlComponent.Value)
                {
                    if (component is QuestionnaireInputValidationComponent validationComponent)
                    {
                        validationComponent.Slide = component.Shape.Slide.ID;
                        if (questionnaire.GetValidationComponent(validationComponent) == null)
                            questionnaire.AddValidationComponent(validationComponent.Key, validationComponent);
                    }
                    else if (component is IQuestionnaireComponent)
                    {
                        questionnaire.AddQuestionnaireComponent(component);
                    }

                    var controlType = component.GetControlType();

                    if (controlType == null)
                        continue;

                    // The control is added by type to the component's own shape GameObject.
                    var controlBehaviour = component.Shape.gameObject.AddComponent(controlType);
                    if (controlBehaviour != null)
                    {
                        var toolBox = controlBehaviour.GetComponent<InputToolBox>();
                        if (toolBox != null)
                        {
                            // InputToolBox controls get a ToolBoxUserInputComponent on the same
                            // object as their default toolbox.
                            toolBox.DefaultToolBox = controlBehaviour.gameObject.AddComponent<ToolBoxUserInputComponent>();
                        }

                        if (controlBehaviour is PresentationBehaviourControl)
                        {
                            ((PresentationBehaviourControl)controlBehaviour).Initialize(component);

                            if (controlBehaviour is QuestionnaireRadioButton)
                            {
                                QuestionnaireRadioButton radioButton = (QuestionnaireRadioButton)controlBehaviour;
                                radioButton.Index = index;

                                // Every other shape in the same group becomes one of this radio
                                // button's Others.
                                foreach (var otherComponent in questionnaireControlComponent.Value)
                                {
                                    if (otherComponent != component)
                                        radioButton.Others.Add(otherComponent.Shape.gameObject);
                                }
                            }

                            if (controlBehaviour is QuestionnaireSlider)
                            {
                                var slider = (QuestionnaireSlider)controlBehaviour;
                                foreach (var otherComponent in questionnaireControlComponent.Value)
                                {
                                    // A SLIDERPOINT component in the group becomes the slider's
                                    // point, and its collider is turned off.
                                    if (otherComponent != component && otherComponent.Type == SuperPowerXML.Model.BehaviourType.SLIDERPOINT)
                                    {
                                        slider.Point = otherComponent.Shape;
                                        otherComponent.Shape.BoxCollider.enabled = false;
                                    }  
                                }
                            }
                                
                        }
                        // The data object type follows a naming rule. A control named
                        // QuestionnaireCheckbox looks for QuestionnaireCheckboxDataObject in the
                        // Questionnaires.Data namespace. If the added component is not an
                        // InputDataBindingObject, no binding is set up.
                        InputDataBindingObject inputField = component.Shape.gameObject.AddComponent(System.Type.GetType("CalraTo.Viewer.Presentation.UserInput.Questionnaires.Data." + controlType.Name + "DataObject")) as InputDataBindingObject;
                      
                        if (inputField != null)
                        {
                            inputField.Key = component.Key;
                            inputField.TextValue = component.TextValue;
                            inputField.InputValue = component.Value;
                            inputField.Group = component.Group;
                            inputField.InitializeSource();
                        }

                        index++;
                    }
                }

                // Runs for every group key, including groups where no control was added.
                ViewerData.DataBindingManager.Exporter.AddKey(questionnaireControlComponent.Key);

            }
        }
    }
}
