/*
 * PlayMaker actions that copy values between FSM variables and ViewerData.DataBindingManager under
 * a string Key. Getters read a typed value, or key presence, into a variable, and setters write a
 * variable's value. Each shares Key and everyFrame from an abstract base. OnEnter does the work
 * once and finishes unless everyFrame is set, in which case PlayMaker keeps calling OnUpdate,
 * which repeats it each frame.
 */
using HutongGames.PlayMaker;

#region GETS
namespace CalraTo.PlayMaker.DataBinding
{
    /// <summary>
    /// Writes whether DataBindingManager has an entry for Key into fsmVariable.
    /// </summary>
    [ActionCategory("Data Binding")]
    public class ContainsKey : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmBool fsmVariable;

        /// <summary>
        /// Restores editor defaults: no variable, no key and a single run.
        /// </summary>
        public override void Reset()
        {
            fsmVariable = null;
            Key = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoFsmAction();

            // Finishing here ends the action after one read; leaving it unfinished lets OnUpdate
            // refresh the variable every frame.
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoFsmAction();
        }

        private void DoFsmAction()
        {
            // The result overwrites fsmVariable on each pass, so with everyFrame a key removed
            // later reads false on the next frame.
            fsmVariable.Value = ViewerData.DataBindingManager.ContainsKey(Key);
        }
    }

    /// <summary>
    /// Reads Key as bool through DataBindingManager.GetValue and assigns the result to the FSM
    /// bool.
    /// </summary>
    [ActionCategory("DataBinding")]
    public class GetSOLVIVIABool : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmBool fsmVariable;

        public override void Reset()
        {
            fsmVariable = null;
            Key = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoFsmAction();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoFsmAction();
        }

        private void DoFsmAction()
        {
            fsmVariable.Value = ViewerData.DataBindingManager.GetValue<bool>(Key);
        }
    }

    /// <summary>
    /// Float counterpart of the bool getter, with the same once-or-every-frame flow.
    /// </summary>
    [ActionCategory("Data Binding")]
    public class GetSOLVIVIAFloat : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmFloat fsmVariable;

        public override void Reset()
        {
            fsmVariable = null;
            Key = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoFsmAction();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoFsmAction();
        }

        private void DoFsmAction()
        {
            fsmVariable.Value = ViewerData.DataBindingManager.GetValue<float>(Key);
        }
    }

    /// <summary>
    /// Int counterpart of the bool getter.
    /// </summary>
    [ActionCategory("Data Binding")]
    public class GetSOLVIVIAInt : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmInt fsmVariable;

        public override void Reset()
        {
            fsmVariable = null;
            Key = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoFsmAction();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoFsmAction();
        }

        private void DoFsmAction()
        {
            fsmVariable.Value = ViewerData.DataBindingManager.GetValue<int>(Key);
        }
    }

    /// <summary>
    /// String counterpart; the value is assigned as returned, with no check in this action.
    /// </summary>
    [ActionCategory("Data Binding")]
    public class GetSOLVIVIAString : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmString fsmVariable;

        public override void Reset()
        {
            fsmVariable = null;
            Key = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoFsmAction();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoFsmAction();
        }

        private void DoFsmAction()
        {
            fsmVariable.Value = ViewerData.DataBindingManager.GetValue<string>(Key);
        }
    }
}
#endregion

#region SETS
namespace CalraTo.PlayMaker.DataBinding
{
    /// <summary>
    /// Pushes fsmValue into DataBindingManager under Key; with everyFrame the value is sent again
    /// every frame, so FSM changes keep flowing through.
    /// </summary>
    [ActionCategory("Data Binding")]
    public class SetSOLVIVIABool : SetSOLVIVIAValue
    {
        [RequiredField]
        public FsmBool fsmValue;

        public override void Reset()
        {
            fsmValue = null;
            Key = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            // Writes on enter so the value is set even when the action finishes in this same
            // frame.
            ViewerData.DataBindingManager.SetValue(Key, fsmValue.Value);

            if (!everyFrame)
            {
                Finish();
            }
        }

        /// <summary>
        /// Only reached while the action is unfinished, that is, when everyFrame was set.
        /// </summary>
        public override void OnUpdate()
        {
            ViewerData.DataBindingManager.SetValue(Key, fsmValue.Value);
        }
    }

    /// <summary>
    /// Float setter with the same flow as the bool one.
    /// </summary>
    [ActionCategory("Data Binding")]
    public class SetSOLVIVIAFloat : SetSOLVIVIAValue
    {
        [RequiredField]
        public FsmFloat fsmValue;

        public override void Reset()
        {
            fsmValue = null;
            Key = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            ViewerData.DataBindingManager.SetValue(Key, fsmValue.Value);

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            ViewerData.DataBindingManager.SetValue(Key, fsmValue.Value);
        }
    }

    /// <summary>
    /// Int setter with the same flow.
    /// </summary>
    [ActionCategory("Data Binding")]
    public class SetSOLVIVIAInt : SetSOLVIVIAValue
    {
        [RequiredField]
        public FsmInt fsmValue;

        public override void Reset()
        {
            fsmValue = null;
            Key = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            ViewerData.DataBindingManager.SetValue(Key, fsmValue.Value);

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            ViewerData.DataBindingManager.SetValue(Key, fsmValue.Value);
        }
    }

    /// <summary>
    /// String setter with the same flow.
    /// </summary>
    [ActionCategory("Data Binding")]
    public class SetSOLVIVIAString : SetSOLVIVIAValue
    {
        [RequiredField]
        public FsmString fsmValue;

        public override void Reset()
        {
            fsmValue = null;
            Key = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            ViewerData.DataBindingManager.SetValue(Key, fsmValue.Value);

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            ViewerData.DataBindingManager.SetValue(Key, fsmValue.Value);
        }
    }
}
#endregion

#region ABSTRACTS
namespace CalraTo.PlayMaker.DataBinding
{
    /// <summary>
    /// Base for writing actions; Key is a plain string rather than an FsmString, so it cannot come
    /// from an FSM variable.
    /// </summary>
    public abstract class SetSOLVIVIAValue : FsmStateAction
    {
        [RequiredField]
        public string Key;
        public bool everyFrame;
    }

    /// <summary>
    /// Base for reading actions, also reused by the meeting data storage actions, with the same Key
    /// and everyFrame fields.
    /// </summary>
    public abstract class GetSOLVIVIAValue : FsmStateAction
    {
        [RequiredField]
        public string Key;
        public bool everyFrame;
    }
}
#endregion
