/*
 * Loads one asset bundle at a time from a local file path, exposes the handler as a scene-wide
 * singleton, and places the bundle's prefab in the AR scene. LoadAssetBundle first unloads any
 * earlier bundle. It then awaits the importer, stores the bundle and its AssetBundleInfo, and
 * raises AssetBundleLoaded. InstantiateAssetBundle needs that loaded bundle: it reads the prefab
 * once, caches it, and puts a clone under this object. UnloadAssetBundle clears the bundle, the
 * cached prefab and the info, but leaves any placed instance, which DestroyAssetBundleInstance
 * removes separately.
 */
using System;
using UnityEngine;

namespace CalraTo.AR.AssetBundles
{
    public class AssetBundleHandler : MonoBehaviour
    {
        private static AssetBundleHandler m_Instance;

        /// <summary>
        /// All bundle reads and unloads in this handler go through this importer.
        /// </summary>
        private IAssetBundleImporter m_AssetBundleImporter = new BaseAssetBundleImporter();

        private AssetBundle m_LoadedAssetBundle;

        public AssetBundleInfo LoadedAssetBundleInfo { get; private set; }
        /// <summary>
        /// Prefab read from the bundle on the first instantiation and reused after that. It is
        /// cleared on unload so the next bundle's prefab is read fresh.
        /// </summary>
        private GameObject m_LoadedAssetBundleGameObject;
        private GameObject m_InstantiatedBundle;

        /// <summary>
        /// Placement position from the last InstantiateAssetBundle call. Later moves through
        /// UpdateInstantiatedBundlePositionAndRotation leave it unchanged.
        /// </summary>
        private Vector3 m_InstanceOriginalPosition;

        /// <summary>
        /// The bool argument is false when the bundle loaded and true when the importer returned
        /// nothing.
        /// </summary>
        public static event EventHandler<bool> AssetBundleLoaded;

        public static AssetBundleHandler Instance
        {
            get
            {
                // Falls back to a scene search when Start has not yet run on the handler, so
                // callers in another component's Awake still get the instance.
                if (!m_Instance)
                {
                    m_Instance = FindObjectOfType<AssetBundleHandler>();

                    if (!m_Instance)
                        Debug.LogError("There needs to be one active AssetBundleHandler script on a GameObject in your scene.");
                }

                return m_Instance;
            }
        }

        private void Start()
        {
            m_Instance = this;
        }

        public async void LoadAssetBundle(AssetBundleInfo data)
        {
            // Runs before the new load so only one bundle is held. If the new load fails, the
            // handler ends with no bundle at all.
            UnloadAssetBundle();

            string assetBundleName = data.AssetBundleName;
            var assetBundlePath = data.FilePath;
            Debug.Log("Loading asset bundle from path: " + assetBundlePath);

            var bundle = await m_AssetBundleImporter.ImportAssetBundleOnlyAsync(assetBundlePath, assetBundleName);

            if (bundle)
            {
                Debug.Log($"Asset bundle is loaded.");

                LoadedAssetBundleInfo = data;

                m_LoadedAssetBundle = bundle;
                AssetBundleLoaded?.Invoke(this, false);
            }
            else
            {
                Debug.LogErrorFormat("<color=red>AssetBundle (name: {0}, path: {1}) is empty.</color>", assetBundleName, assetBundlePath);
                m_LoadedAssetBundle = null;
                AssetBundleLoaded?.Invoke(this, true);
            }
        }

        public GameObject InstantiateAssetBundle(Vector3 position, Quaternion rotation)
        {
            if (m_LoadedAssetBundle != null)
            {
                if (m_LoadedAssetBundleGameObject == null)
                    m_LoadedAssetBundleGameObject = m_LoadedAssetBundle.LoadAsset<GameObject>(LoadedAssetBundleInfo.AssetBundleName);

                m_InstantiatedBundle = Instantiate(m_LoadedAssetBundleGameObject);
                // Position and rotation below are set in world space, so the clone takes the given
                // pose whatever this parent's transform is.
                m_InstantiatedBundle.transform.parent = transform;
                m_InstantiatedBundle.transform.position = position;
                m_InstantiatedBundle.transform.rotation = rotation;

                m_InstanceOriginalPosition = position;

                return m_InstantiatedBundle;
            }

            Debug.LogError("<color=red>Can't instantiate asset bundle. Loaded asset bundle is null</color>");
            return null;
        }

        public void UpdateInstantiatedBundlePositionAndRotation(Vector3 position, Quaternion rotation)
        {
            // Requires a prior successful InstantiateAssetBundle. The recorded original position
            // is not updated here.
            m_InstantiatedBundle.transform.position = position;
            m_InstantiatedBundle.transform.rotation = rotation;
        }

        public GameObject GetPresentationObject()
        {
            return m_InstantiatedBundle;
        }

        public Vector3 GetAssetBundleInstancedPosition()
        {
            return m_InstanceOriginalPosition;
        }

        public int GetAssetBundleVersion()
        {
            // Valid only while a bundle is loaded, because LoadedAssetBundleInfo stays null after
            // UnloadAssetBundle or after a failed load.
            return LoadedAssetBundleInfo.AssetVersion;
        }

        public string GetAssetBundleName()
        {
            // Returns the AssetBundle object's own name, not
            // LoadedAssetBundleInfo.AssetBundleName. Returns null when nothing is loaded.
            return m_LoadedAssetBundle?.name;
        }

        public void DestroyAssetBundleInstance()
        {
            if (m_InstantiatedBundle != null)
            {
                Destroy(m_InstantiatedBundle);
                m_InstantiatedBundle = null;
            }
        }

        public void UnloadAssetBundle()
        {
            Debug.Log("Clearing asset bundle and AssetBundleRoot children");

            try
            {
                if (m_LoadedAssetBundle != null)
                {
                    // If this throws, the catch below only logs the message and the fields stay
                    // set, because they are cleared after this call.
                    m_AssetBundleImporter.UnloadAssetBundle(m_LoadedAssetBundle);
                    m_LoadedAssetBundle = null;
                    m_LoadedAssetBundleGameObject = null;
                    LoadedAssetBundleInfo = null;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }
    }

    [Serializable]
    public class AssetBundleInfo
    {
        public string AssetBundleName;
        public string FilePath;
        public int AssetVersion;

        /// <summary>
        /// The parameter order is path, name, version, which differs from the field order, so
        /// positional calls must follow it.
        /// </summary>
        public AssetBundleInfo(string filePath, string name, int version)
        {
            AssetBundleName = name;
            FilePath = filePath;
            AssetVersion = version;
        }
    }
}
