/*
 * PlayMaker actions over the static MeetingDataStorage dictionary: they test for a key, read typed
 * values into FSM variables, remove a key, and add or overwrite values. They reuse the
 * data-binding base classes for Key and everyFrame. Each does its work in OnEnter and finishes
 * unless everyFrame is set, when OnUpdate repeats it every frame. Reads go through GetDataValue or
 * GetDataValueString, which return null for a missing key or an empty store. Writes go through
 * AddDataValue, which creates the dictionary on first use and refuses to change a key's stored
 * type.
 */
using HutongGames.PlayMaker;
using CalraTo.PlayMaker.DataBinding;

namespace CalraTo.PlayMaker.MeetingDataStorage
{
    /// <summary>
    /// Same name as the data-binding ContainsKey but in another namespace; this one checks
    /// MeetingDataStorage, which gives false when nothing was ever stored.
    /// </summary>
    [ActionCategory("Meeting Data Storage")]
    public class ContainsKey : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmBool fsmVariable;

        /// <summary>
        /// Clears the editor fields to defaults: no variable, no key, one run.
        /// </summary>
        public override void Reset()
        {
            this.fsmVariable = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            this.DoFsmAction();

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoFsmAction();
        }

        private void DoFsmAction()
        {
            this.fsmVariable.Value = Utilities.MeetingDataStorage.ContainsKey(this.Key);
        }
    }

    #region GET
    [ActionCategory("Meeting Data Storage")]
    public class GetMeetingDataStorageBool : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmBool fsmVariable;

        public override void Reset()
        {
            this.fsmVariable = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            this.DoFsmAction();

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoFsmAction();
        }

        private void DoFsmAction()
        {
            // GetDataValue returns null for a missing key, so the pattern test skips the write and
            // fsmVariable keeps its previous value.
            if (Utilities.MeetingDataStorage.GetDataValue<bool>(this.Key) is bool value)
            {
                this.fsmVariable.Value = value;
            }
        }
    }

    /// <summary>
    /// Int reader with the same missing-key behaviour as the bool one.
    /// </summary>
    [ActionCategory("Meeting Data Storage")]
    public class GetMeetingDataStorageInt : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmInt fsmVariable;

        public override void Reset()
        {
            this.fsmVariable = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            this.DoFsmAction();

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoFsmAction();
        }

        private void DoFsmAction()
        {
            // The stored object is unboxed as int, so the value must have been stored as an int,
            // for example by SetMeetingDataStorageInt, to be read here.
            if (Utilities.MeetingDataStorage.GetDataValue<int>(this.Key) is int value)
            {
                this.fsmVariable.Value = value;
            }
        }
    }

    /// <summary>
    /// Float reader; a value stored under another numeric type is not converted.
    /// </summary>
    [ActionCategory("Meeting Data Storage")]
    public class GetMeetingDataStorageFloat : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmFloat fsmVariable;

        public override void Reset()
        {
            this.fsmVariable = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            this.DoFsmAction();

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoFsmAction();
        }

        private void DoFsmAction()
        {
            if(Utilities.MeetingDataStorage.GetDataValue<float>(this.Key) is float value)
            {
                this.fsmVariable.Value = value;
            }
        }
    }

    [ActionCategory("Meeting Data Storage")]
    public class GetMeetingDataStorageString : GetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmString fsmVariable;

        public override void Reset()
        {
            this.fsmVariable = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            this.DoFsmAction();

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoFsmAction();
        }

        private void DoFsmAction()
        {
            // GetDataValueString returns null both for a missing key and, after logging an error,
            // for a non-string value; either way the variable is left unchanged.
            if (Utilities.MeetingDataStorage.GetDataValueString(this.Key) is string value)
            {
                this.fsmVariable.Value = value;
            }
        }
    }
    #endregion

    #region SET
    /// <summary>
    /// Removes Key from the storage and writes into fsmVariable whether an entry was actually
    /// removed, which is false when it is absent or the store is empty.
    /// </summary>
    [ActionCategory("Meeting Data Storage")]
    public class RemoveKey : SetSOLVIVIAValue
    {
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmBool fsmVariable;

        public override void Reset()
        {
            this.fsmVariable = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            // With everyFrame the removal repeats each frame, so a value added under Key later is
            // removed again on the next frame.
            this.DoFsmAction();

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            this.DoFsmAction();
        }

        private void DoFsmAction()
        {
            this.fsmVariable.Value = Utilities.MeetingDataStorage.RemoveData(this.Key);
        }
    }

    /// <summary>
    /// Stores fsmValue under Key. If the key already holds a non-bool value, AddDataValue only logs
    /// an error and keeps the old value, so RemoveKey must run first to change a key's type.
    /// </summary>
    [ActionCategory("Meeting Data Storage")]
    public class SetMeetingDataStorageBool : SetSOLVIVIAValue
    {
        [RequiredField]
        public FsmBool fsmValue;

        public override void Reset()
        {
            this.fsmValue = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            // Writes on enter so the value lands even when the action finishes in this frame.
            Utilities.MeetingDataStorage.AddDataValue(this.Key, this.fsmValue.Value);

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            Utilities.MeetingDataStorage.AddDataValue(this.Key, this.fsmValue.Value);
        }
    }

    /// <summary>
    /// Int writer; an existing non-int value under Key blocks the write the same way.
    /// </summary>
    [ActionCategory("Meeting Data Storage")]
    public class SetMeetingDataStorageInt : SetSOLVIVIAValue
    {
        [RequiredField]
        public FsmInt fsmValue;

        public override void Reset()
        {
            this.fsmValue = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            Utilities.MeetingDataStorage.AddDataValue(this.Key, this.fsmValue.Value);

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            Utilities.MeetingDataStorage.AddDataValue(this.Key, this.fsmValue.Value);
        }
    }

    /// <summary>
    /// Float writer; an int stored earlier under Key counts as another type and is not replaced.
    /// </summary>
    [ActionCategory("Meeting Data Storage")]
    public class SetMeetingDataStorageFloat : SetSOLVIVIAValue
    {
        [RequiredField]
        public FsmFloat fsmValue;

        public override void Reset()
        {
            this.fsmValue = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            Utilities.MeetingDataStorage.AddDataValue(this.Key, this.fsmValue.Value);

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            Utilities.MeetingDataStorage.AddDataValue(this.Key, this.fsmValue.Value);
        }
    }

    /// <summary>
    /// String writer; a null value is stored as null, which GetMeetingDataStorageString cannot tell
    /// apart from a missing key, though ContainsKey can.
    /// </summary>
    [ActionCategory("Meeting Data Storage")]
    public class SetMeetingDataStorageString : SetSOLVIVIAValue
    {
        [RequiredField]
        public FsmString fsmValue;

        public override void Reset()
        {
            this.fsmValue = null;
            this.Key = null;
            this.everyFrame = false;
        }

        public override void OnEnter()
        {
            Utilities.MeetingDataStorage.AddDataValue(this.Key, this.fsmValue.Value);

            if (!this.everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            // Repeated every frame while everyFrame is set, keeping the stored value in step with
            // the FSM variable.
            Utilities.MeetingDataStorage.AddDataValue(this.Key, this.fsmValue.Value);
        }
    }
    #endregion
}
