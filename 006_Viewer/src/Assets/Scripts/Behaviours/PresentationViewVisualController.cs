/*
 * Pushes lighting and environment settings from the inspector into Unity's global RenderSettings.
 * Awake stores the skybox in effect at that moment in the static DefaultSkybox, shared by all
 * instances, and finds the scene lights named Light_KEY and Light_FILL. SetAll switches those
 * lights on or off and then applies either the custom environment or the default skybox.
 * Reflection settings and a DynamicGI environment update follow.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[Obsolete("This component is obsolete. Use AssetSettings instead.")]
public class PresentationViewVisualController : MonoBehaviour {

	[Serializable]
	public class SceneLights
	{
		public bool DefaultLightOn = true;
		public Light Key { get; set; }
		public Light Fill { get; set; }
	}

	[Serializable]
	public class SceneEnvironment
	{
		public bool UseCalraToSkybox;
		public AmbientMode AmbientMode;
		public Material Skybox;
		/// <summary>
		/// HDR colour picker with alpha, so colour values above 1 can be entered.
		/// </summary>
		[ColorUsageAttribute(true, true, -5, 5, -5, 5)]
		public Color EquatorColor = Color.white;
		[ColorUsageAttribute(true, true, -5, 5, -5, 5)]
		public Color GroungColor = Color.white;
		[ColorUsageAttribute(true, true, -5, 5, -5, 5)]
		public Color AmbientColor = Color.white;
		public float AmbientIntensity = 1;

		public DefaultReflectionMode ReflectionSource;
		public Cubemap CustomReflectionCubemap;
		public float ReflectionIntensity = 1;
		public int ReflectionBounces = 1;
	}

	public static Material DefaultSkybox;
	public SceneEnvironment Environment;
	public SceneLights Lights;

	public void Awake()
	{
		// Only the first instance to wake captures the skybox, so later instances keep that
		// original default even after SetEnvironment has replaced the scene skybox.
		if (DefaultSkybox == null)
		{
			DefaultSkybox = UnityEngine.RenderSettings.skybox;
		}

		Lights.Key = GameObject.Find("Light_KEY").GetComponent<Light>();
		Lights.Fill = GameObject.Find("Light_FILL").GetComponent<Light>();
	}

	public void SetAll()
	{
		SetLight();
		SetEnvironment();
	}

	public void SetLight() {
		// When either light is missing, this only looks both up again; their enabled state is
		// applied on a later call.
		if (Lights.Key != null && Lights.Fill != null)
		{
			Lights.Key.enabled = Lights.DefaultLightOn;
			Lights.Fill.enabled = Lights.DefaultLightOn;
		}
		else
		{
			Lights.Key = GameObject.Find("Light_KEY").GetComponent<Light>();
			Lights.Fill = GameObject.Find("Light_FILL").GetComponent<Light>();
		}
	}

	public void SetEnvironment()
	{
		if (!Environment.UseCalraToSkybox) //here is custom environment
		{
			UnityEngine.RenderSettings.skybox = Environment.Skybox;
			UnityEngine.RenderSettings.ambientSkyColor = Environment.AmbientColor;
			UnityEngine.RenderSettings.ambientMode = Environment.AmbientMode;
			if (Environment.AmbientMode == AmbientMode.Trilight)
			{
				UnityEngine.RenderSettings.ambientSkyColor = Environment.AmbientColor;
				UnityEngine.RenderSettings.ambientEquatorColor = Environment.EquatorColor;
				UnityEngine.RenderSettings.ambientGroundColor = Environment.GroungColor;
			}


            // Outside skybox lighting, or with no skybox, the intensity scales the colours
            // instead. Color.Lerp from black clamps t to 0..1, so an intensity of 0.5 turns white
            // into mid grey and values above 1 act as 1.
            if (Environment.AmbientMode != AmbientMode.Skybox ||
			   (((Environment.AmbientMode == AmbientMode.Skybox) && (Environment.Skybox == null))))
			{
				UnityEngine.RenderSettings.ambientSkyColor = Color.Lerp(Color.black, Environment.AmbientColor, Environment.AmbientIntensity);
				UnityEngine.RenderSettings.ambientEquatorColor = Color.Lerp(Color.black, Environment.EquatorColor, Environment.AmbientIntensity);
				UnityEngine.RenderSettings.ambientGroundColor = Color.Lerp(Color.black, Environment.GroungColor, Environment.AmbientIntensity);
			} else {
				RenderSettings.ambientIntensity = Environment.AmbientIntensity;
			}
		}
		else //CalraTo environment
		{
			RenderSettings.ambientMode = AmbientMode.Skybox;
			// Takes the current skybox if none has been captured yet.
			if (DefaultSkybox == null)
			{
				DefaultSkybox = UnityEngine.RenderSettings.skybox;
			}
			RenderSettings.skybox = DefaultSkybox;
			RenderSettings.ambientIntensity = Environment.AmbientIntensity;
		}
		UnityEngine.RenderSettings.defaultReflectionMode = Environment.ReflectionSource;
		// Cubemap, intensity and bounces are written only for a custom reflection source.
		if (Environment.ReflectionSource == DefaultReflectionMode.Custom)
		{
			UnityEngine.RenderSettings.customReflection = Environment.CustomReflectionCubemap;
			UnityEngine.RenderSettings.reflectionIntensity = Environment.ReflectionIntensity;
			UnityEngine.RenderSettings.reflectionBounces = Environment.ReflectionBounces;
		}
		// Recomputes environment lighting so the new ambient and skybox settings take effect.
		DynamicGI.UpdateEnvironment();
	}
}
