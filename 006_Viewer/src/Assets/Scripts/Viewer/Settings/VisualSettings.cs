/*
 * Settings asset that applies lighting and environment choices to the current scene. SetLight
 * switches the key and fill lights on or off, looking them up by name when they are not set.
 * SetEnvironment writes skybox, ambient and reflection values into RenderSettings and then asks
 * DynamicGI to refresh, and SetAll runs both.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace CalraTo.Viewer.Settings
{
    [CreateAssetMenu(fileName = "VisualSettings", menuName = "CalraTo/Visual Settings")]
    public class VisualSettings : DefaultAssetSettings
    {
        [System.Serializable]
        public class SceneLights
        {
            /// <summary>
            /// These are properties, which Unity does not serialize, so only DefaultLightOn is
            /// stored in the asset and SetLight finds the lights at runtime.
            /// </summary>
            public Light Key { get; set; }
            public Light Fill { get; set; }
            public bool DefaultLightOn = true;
        }

        [System.Serializable]
        public class SceneEnvironment
        {
            public bool UseCalraToSkybox = true;
            public AmbientMode AmbientMode;
            [ColorUsage(true, true)]
            public Color EquatorColor = Color.white;
            [ColorUsage(true, true)]
            public Color GroungColor = Color.white;
            [ColorUsage(true, true)]
            public Color AmbientColor = Color.white;
            public float AmbientIntensity = 1.0f;
            public Material Skybox;
            public DefaultReflectionMode ReflectionSource;
            public Cubemap CustomReflectionCubemap;
            public float ReflectionIntensity = 1.0f;
            public int ReflectionBounces = 1;
        }

        /// <summary>
        /// Static, so all instances share it: it holds the scene's skybox as seen on the first
        /// SetEnvironment call and is used whenever no custom skybox is chosen.
        /// </summary>
        public static Material DefaultSkybox;

        public SceneEnvironment Environment;
        public SceneLights Lights;

        public void SetAll()
        {
            SetLight();
            SetEnvironment();
        }

        public void SetLight()
        {
            if (Lights.Key != null && Lights.Fill != null)
            {
                Lights.Key.enabled = Lights.DefaultLightOn;
                Lights.Fill.enabled = Lights.DefaultLightOn;
            }
            else
            {
                // Objects named Light_KEY and Light_FILL must both exist in the scene with a
                // Light, or this throws; the lookup also runs when only one of the lights was set.
                Lights.Key = GameObject.Find("Light_KEY").GetComponent<Light>();
                Lights.Fill = GameObject.Find("Light_FILL").GetComponent<Light>();
                Lights.Key.enabled = Lights.DefaultLightOn;
                Lights.Fill.enabled = Lights.DefaultLightOn;
            }
        }

        public void SetEnvironment()
        {
            if (DefaultSkybox == null)
            {
                DefaultSkybox = RenderSettings.skybox;
            }

            if (Environment.UseCalraToSkybox == false)
            {
                RenderSettings.skybox = Environment?.Skybox ?? DefaultSkybox;
                RenderSettings.ambientSkyColor = Environment.AmbientColor;
                RenderSettings.ambientMode = Environment.AmbientMode;
                if (Environment.AmbientMode == AmbientMode.Trilight)
                {
                    RenderSettings.ambientSkyColor = Environment.AmbientColor;
                    RenderSettings.ambientEquatorColor = Environment.EquatorColor;
                    RenderSettings.ambientGroundColor = Environment.GroungColor;
                }
                // Colors are scaled by lerping from black, which clamps the intensity to 0..1, so
                // intensity 0.5 with white gives mid grey and 2 gives white.
                // RenderSettings.ambientIntensity is only used for skybox ambient with a custom
                // skybox.
                if ((Environment.AmbientMode != AmbientMode.Skybox) || (Environment.AmbientMode == AmbientMode.Skybox && Environment.Skybox == null))
                {
                    RenderSettings.ambientSkyColor = Color.Lerp(Color.black, Environment.AmbientColor, Environment.AmbientIntensity);
                    RenderSettings.ambientEquatorColor = Color.Lerp(Color.black, Environment.EquatorColor, Environment.AmbientIntensity);
                    RenderSettings.ambientGroundColor = Color.Lerp(Color.black, Environment.GroungColor, Environment.AmbientIntensity);
                }
                else
                {
                    RenderSettings.ambientIntensity = Environment.AmbientIntensity;
                }
            }
            else
            {
                // The CalraTo skybox path always uses skybox ambient with the captured default
                // skybox.
                RenderSettings.ambientMode = AmbientMode.Skybox;
                RenderSettings.skybox = DefaultSkybox;
                RenderSettings.ambientIntensity = Environment.AmbientIntensity;
                RenderSettings.ambientSkyColor = Environment.AmbientColor;
            }

            RenderSettings.defaultReflectionMode = Environment.ReflectionSource;

            // Cubemap, intensity and bounces are only written for custom reflections; other modes
            // keep their earlier values.
            if (Environment.ReflectionSource == DefaultReflectionMode.Custom)
            {
                RenderSettings.customReflection = Environment.CustomReflectionCubemap;
                RenderSettings.reflectionIntensity = Environment.ReflectionIntensity;
                RenderSettings.reflectionBounces = Environment.ReflectionBounces;
            }

            // Recomputes the ambient lighting so the changed RenderSettings take effect.
            DynamicGI.UpdateEnvironment();
        }
    }
}
