/*
 * Abstract ScriptableObject base that limits GetDefaultSettings to settings asset types.
 */
using UnityEngine;

namespace CalraTo.Viewer.Settings
{
	public abstract class DefaultAssetSettings : ScriptableObject
	{
	}
}
