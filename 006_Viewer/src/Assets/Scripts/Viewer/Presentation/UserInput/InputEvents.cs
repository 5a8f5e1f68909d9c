using System;
using UnityEngine;

/// <summary>
/// Base of every control and toolbox that takes the viewer's input events.
/// The input system sends its messages (OnHover, OnPress, OnClick, OnDrag, OnKey) to the object under the pointer.
/// </summary>
public class InputEvents : MonoBehaviour
{
    public virtual void Hover(bool isOver) { }

    public virtual void Press(bool isDown) { }

    public virtual void Select(bool selected) { }

    [Obsolete("Use Click(bool autoClick).")]
    public virtual void Click()
    {
        Click(false);
    }

    public virtual void Click(bool autoClick) { }

    public virtual void DoubleClick() { }

    public virtual void Drag(Vector2 delta) { }

    public virtual void Drop(GameObject go) { }

    public virtual void Input(bool text) { }

    public virtual void Tooltip(bool show) { }

    public virtual void Scroll(float delta) { }

    public virtual void Key(KeyCode key) { }

    public void OnClick()
    {
        if (enabled)
        {
            Click();
        }
    }

    public void OnHover(bool isOver)
    {
        if (enabled) Hover(isOver);
    }

    public void OnPress(bool isDown)
    {
        if (enabled) Press(isDown);
    }

    public void OnDrag(Vector2 delta)
    {
        if (enabled) Drag(delta);
    }

    public void OnKey(KeyCode key)
    {
        if (enabled) Key(key);
    }
}
