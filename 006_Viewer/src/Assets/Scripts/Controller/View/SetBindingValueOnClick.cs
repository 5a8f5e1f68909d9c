/*
 * Sets a binding key to one value in Awake and to another value whenever OnClick is invoked.
 */
using UnityEngine;

public class SetBindingValueOnClick : MonoBehaviour
{
    [SerializeField] private string bindingKey;
    [SerializeField] private string bindingValueOnClick;
    [SerializeField] private string bindingValueOnStart;

    private void Awake()
    {
        // Running in Awake writes the start value before any click can overwrite it.
        ViewerData.DataBindingManager.SetValue(bindingKey, bindingValueOnStart);
    }

    public void OnClick()
    {
        ViewerData.DataBindingManager.SetValue(bindingKey, bindingValueOnClick);
    }
}
