/*
 * Binds an input control's value to a key in the data binding manager and can also add that key to
 * a named group. When InitializeSource runs, which also happens on each questionnaire reset, it
 * first looks for an answer stored for a presentation meeting, then for a saved meeting, and
 * writes the parsed value back into ViewerData.DataBindingManager. If neither has one, it falls
 * back to InputValue or the manager's current value and passes that to UpdateSource. Awake
 * subscribes to the reset event and OnDestroy unsubscribes, so the handler does not outlive the
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CalraTo.Viewer.Presentation.UserInput.Questionnaires;

public class InputDataBindingObject:DataBindingObject
{
	[SerializeField] protected string _textValue;
	[SerializeField] protected string _group;
	[SerializeField] protected object _InputValue;
	public virtual string TextValue
	{
		get
		{
			return _textValue;
		}
		set
		{
			_textValue = value;
			// Setting the text pushes it to the manager at once.
			UpdateTextValue();
		}
	}

	public string Group
	{
		get
		{
			return _group;
		}
		set
		{
			_group = value;
			
			// A null or empty group is not registered. Assigning a new group does not remove the
			// key from the group set earlier.
			if(!string.IsNullOrEmpty(_group))
			{
				DataBindingManager.AddToGroup(_group,Key);
			}
		}
	}
	
	public object InputValue
	{
		get
		{
			return _InputValue;
		}
		set
		{
			_InputValue = value;
		}
	}	

	protected override void Awake()
	{
		base.Awake();
		// A group entered in the inspector is stored without running the setter, so it is
		// registered here instead.
		if(!string.IsNullOrEmpty(_group))
		{
			DataBindingManager.AddToGroup(_group,Key);
		}
		Questionnaire.OnReset += HandleOnReset;
	}
	protected override void OnDestroy()
	{
		Questionnaire.OnReset -= HandleOnReset;
		base.OnDestroy();
	}
	public void UpdateTextValue()
	{
		DataBindingManager.UpdateTextValue(Key,TextValue);
	}

	public virtual void InitializeSource()
	{
		// Stored meeting data takes priority. The value read back here is the parsed value that
		// TryGetData has just written.
		if (TryGetData())
		{
			var value = ViewerData.DataBindingManager.GetValue(Key);

			SetValue(value);

			return;
		}

		// A value that is already set is kept; only a null value is replaced by the manager's
		// current value.
		if (InputValue == null)
		{
			InputValue = DataBindingManager.GetValue(Key);
		}

		UpdateSource(InputValue);

	}

	public virtual bool TryGetData()
	{
		IDictionary<string, string> results = null;

		// Saved-meeting data is read only when this call returns false. If presentation data
		// exists but lacks the key, the saved meeting is not consulted.
		if (ViewerData.MeetingStatisticManager.GetDataFromPresentationMeeting(out results))
		{
			object findedObject = null;
			if (results.ContainsKey(Key))
			{
				findedObject = results[Key];
			}

			if (findedObject != null)
			{
				// Assigns the backing field directly, so UpdateTextValue is not called here.
				_textValue = findedObject.ToString();
				ViewerData.DataBindingManager.SetValue(Key, ParseValue(findedObject.ToString()));
				return true;

			}
		}
		else if (ViewerData.MeetingStatisticManager.GetDataFromSavedMeeting(out results))
		{
			object findedObject = null;
			if (results.ContainsKey(Key))
			{
				findedObject = results[Key];
			}

			if (findedObject != null)
			{

				_textValue = findedObject.ToString();
				ViewerData.DataBindingManager.SetValue(Key, ParseValue(findedObject.ToString()));
				return true;

			}
		}

		return false;

	}

	/// <summary>
	/// Parsing tries bool first, then float, then int, and otherwise keeps the string. For example,
	/// "true" becomes a bool, "42" becomes the float 42, and "abc" stays a string. float.TryParse
	/// here uses the current culture.
	/// </summary>
	private object ParseValue(string stringValue)
	{
		object result = null;
		bool boolValue;
		if (bool.TryParse(stringValue, out boolValue))
		{
			result = boolValue;
		}
		else
		{
			float floatValue;
			if (float.TryParse(stringValue, out floatValue))
			{
				result = floatValue;
			}
			else
			{
				int intValue;
				if (int.TryParse(stringValue, out intValue))
				{
					result = intValue;
				}
				else
				{
					result = stringValue;
				}
			}
		}
		return result;
	}

	public bool CanInitializeSource()
	{
		// True when the key is absent or its stored value is null.
		return !DataBindingManager.ContainsKey(Key) || ViewerData.DataBindingManager.GetValue(Key) == null;
	}

	private void HandleOnReset(object sender, System.EventArgs e)
	{
		InitializeSource();
	}
}
