/*
 * A marker attribute with no data that may be applied only to fields.
 */
using System;

namespace SuperPowerXML.Model
{	
	[AttributeUsage(System.AttributeTargets.Field)]
	public class InputFormBehaviourAttribute : Attribute
    {
		public InputFormBehaviourAttribute()
		{
		}
	}
}
