/*
 * Base for components that run one Action when a single chosen trigger fires. Start and each
 * input-event override ask CanUse whether the component is enabled and its Trigger equals that
 * event's trigger, and call Action only then. Setting Trigger therefore decides which event runs
 * the behaviour. Event arguments such as hover state, drag delta or the pressed key are ignored.
 */
using CalraTo.Viewer.Presentation.Animations;
using UnityEngine;

namespace CalraTo.Viewer.Presentation.Animations.Behaviours
{
    /// <summary>
    /// Behaviours base class. It contains those properties useful to every animation/behaviour.
    /// </summary>
    public abstract class BaseBehaviour :InputEvents
    {
        /// <summary>
        /// Defaults to OnClick, so a new behaviour runs on click unless the trigger is changed;
        /// this field also backs Trigger.
        /// </summary>
        public Triggers _trigger = Triggers.OnClick;

        /// <summary>
        /// initialize all parameters here
        /// </summary>
        public abstract void Action();

        /// <summary>
        /// wakeUp: when is this script run?
        /// mouse event: onClick, onDown, onUp, onDrag, onDrop, onEnter , onExit. 
        /// </summary>
        public Triggers Trigger
        {
            get
            {
                return _trigger;
            }
            set
            {
                _trigger = value;
            }
        }


        /// <summary>
        /// As Unity's Start message, it runs Action once at start-up only when Trigger is OnStart.
        /// </summary>
        public virtual void Start()
        {
            if (!CanUse(Triggers.OnStart)) return;
            Action();
        }

        /// <summary>
        /// True only when the component is enabled and the asked trigger equals Trigger; e.g. with
        /// Trigger set to OnHover, Click returns early while Hover runs Action. A disabled
        /// component ignores every event.
        /// </summary>
        protected bool CanUse(Triggers trigger)
        {
            if (enabled == true && trigger == Trigger)
            {
                return true;
            }
            return false;
        }

        public override void Hover(bool isOver)
        {
            if (!CanUse(Triggers.OnHover)) return;
            Action();
        }

        public override void Press(bool isDown)
        {
            if (!CanUse(Triggers.OnPress)) return;
            Action();
        }

        public override void Select(bool selected)
        {
            if (!CanUse(Triggers.OnSelect)) return;
            Action();
        }

        /// <summary>
        /// autoClick is not passed on, so automatic and user clicks both run Action when Trigger is
        /// OnClick.
        /// </summary>
        public override void Click(bool autoClick = false)
        {
            if (!CanUse(Triggers.OnClick)) return;
            Action();
        }

        public override void DoubleClick()
        {
            if (!CanUse(Triggers.OnDoubleClick)) return;
            Action();
        }

        /// <summary>
        /// Action runs on every Drag call while Trigger is OnDrag, so a drag that reports many
        /// deltas runs it many times.
        /// </summary>
        public override void Drag(Vector2 delta)
        {
            if (!CanUse(Triggers.OnDrag)) return;
            Action();
        }

        public override void Drop(GameObject go)
        {
            if (!CanUse(Triggers.OnDrop)) return;
            Action();
        }

        public override void Input(bool text)
        {
            if (!CanUse(Triggers.OnInput)) return;
            Action();
        }

        public override void Tooltip(bool show)
        {
            if (!CanUse(Triggers.OnToolTip)) return;
            Action();
        }

        public override void Scroll(float delta)
        {
            if (!CanUse(Triggers.OnScroll)) return;
            Action();
        }

        public override void Key(KeyCode key)
        {
            if (!CanUse(Triggers.OnKey)) return;
            Action();
        }

        /// <summary>
        /// Unlike the others this is a new virtual method, not an override of the input base, and
        /// it runs Action only for OnActivate.
        /// </summary>
        public virtual void OnActivate(bool isActive)
        {
            if (!CanUse(Triggers.OnActivate)) return;
            Action();
        }
    }
}
