using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.Viewer.AssetBundles;
using CalraTo.Viewer.Presentation;
using Newtonsoft.Json.Linq;
using SuperPowerXML.Model;
using UnityEngine;

namespace CalraTo.Viewer.AssetControllers
{
	/// <summary>
	/// 3D content of the slides (3D-viewer toolboxes): the asset bundles named by the toolboxes are loaded from the app's
	/// asset-bundle folder, their prefabs instantiated under the 3D parent and shown with their slide.
	/// </summary>
	public class _3DAssetController : BaseAssetController
	{
		#region EVENTS

		public event EventHandler<float> OnProgressChanged;

		#endregion

		#region PROPERTIES

		private PresentationManager m_PresentationManager { get; set; }
		private AssetBundleManager m_AssetBundleManager { get; set; }
		private string m_AssetBundlesPath { get; set; }
		private Transform m_Parent { get; set; }
		private PPresentation m_Presentation { get; set; }
		private bool m_RegistrationCompleted { get; set; }

		/// <summary>
		/// m_ThreadLock guards only the m_RegisteredAssets queue, because RegisterAsset may be
		/// called off the main thread. m_Assets is not under the lock.
		/// </summary>
		private readonly object m_ThreadLock = new object();
		private readonly Queue<AssetData3D> m_RegisteredAssets = new Queue<AssetData3D>();
		private readonly List<AssetData3D> m_Assets = new List<AssetData3D>();

		public IEnumerable<AssetData3D> Assets => m_Assets;

		#endregion

		private static string DEBUG_PREFIX = "[3DAssetController]";

		public _3DAssetController(PresentationManager presentationManager, AssetBundleManager assetBundleManager,
			string presentationPath, string assetBundlesPath, Transform parent) : base(presentationPath)
		{
			m_PresentationManager = presentationManager;
			m_AssetBundleManager = assetBundleManager;
			m_AssetBundlesPath = assetBundlesPath;
			m_Parent = parent;
		}

		public override void Initialize(PPresentation presentation)
		{
			m_Presentation = presentation;
		}

		/// <summary>
		/// Registers the 3D content of a slide (called while the slides are read, also off the main thread).
		/// </summary>
		public void RegisterAsset(AssetData3D asset)
		{
			lock (m_ThreadLock)
			{
				m_RegisteredAssets.Enqueue(asset);
			}
		}

		/// <summary>
		/// All slides are read: no more content is registered.
		/// </summary>
		public void CompleteLoading()
		{
			m_RegistrationCompleted = true;
		}

		/// <summary>
		/// Loads the bundle of each registered content as it comes, until the registration is completed.
		/// </summary>
		public override async Task LoadAssetsAsync()
		{
			// Polls the queue and yields while it is empty and registration is still open. It ends
			// only when the queue is empty and CompleteLoading has run, so content registered
			// before completion is never dropped. If CompleteLoading is never called, the loop
			// does not end.
			while (true)
			{
				AssetData3D asset = null;
				lock (m_ThreadLock)
				{
					if (m_RegisteredAssets.Count > 0)
					{
						asset = m_RegisteredAssets.Dequeue();
					}
				}

				if (asset == null)
				{
					if (m_RegistrationCompleted)
					{
						break;
					}

					await Task.Yield();
					continue;
				}

				await LoadAssetAsync(asset);
				// Failed content is added too, with a null Prefab, so it still counts towards the
				// progress.
				m_Assets.Add(asset);

				int pending;
				lock (m_ThreadLock)
				{
					pending = m_RegisteredAssets.Count;
				}

				// Progress is loaded / (loaded + queued). For example, 3 loaded with 1 queued
				// gives 0.75. The value can go down when more content is registered later.
				OnProgressChanged?.Invoke(this, (float)m_Assets.Count / (m_Assets.Count + pending));
			}

			// 1 is always reported on exit, also when nothing was registered.
			OnProgressChanged?.Invoke(this, 1f);
		}

		private async Task LoadAssetAsync(AssetData3D asset)
		{
			try
			{
				// Missing JsonData parses as an empty object. AssetUrl is then null, so the slide
				// is logged and skipped.
				var parameters = JObject.Parse(asset.JsonData ?? "{}");
				var assetUrl = (string)parameters["AssetUrl"];
				var assetName = (string)parameters["AssetName"];

				if (string.IsNullOrEmpty(assetUrl))
				{
					Debug.LogError($"{DEBUG_PREFIX}: Slide {asset.SlideID} names no asset bundle.");
					return;
				}

				var path = Path.Combine(m_AssetBundlesPath, AssetBundleManager.AssetBundleFileName(assetUrl, ViewerData.CMEnabled));
				var version = AssetBundleManager.GetLocalAssetBundleFileVersion(m_AssetBundlesPath, assetUrl, ViewerData.CMEnabled);
				// A negative local version is clamped to 0 before the uint cast. Without the
				// clamp, -1 would wrap to 4294967295.
				asset.Prefab = await m_AssetBundleManager.LoadAssetBundleAsync(path, assetName, (uint)Math.Max(version, 0));
			}
			catch (Exception ex)
			{
				// Every failure is logged and swallowed, so one bad bundle never stops the loading
				// loop.
				Debug.LogError($"{DEBUG_PREFIX}: Cannot load 3D content of slide {asset.SlideID} ({ex.Message}).");
			}
		}

		/// <summary>
		/// Instantiates the loaded prefabs under the 3D parent, hidden until their slide is shown.
		/// </summary>
		public async Task InstantiateLoadedAssets()
		{
			// Takes only loaded prefabs that have no instance yet, so calling this again does not
			// duplicate instances. It yields after each instance to spread the work over frames.
			foreach (var asset in m_Assets.Where(x => x.Prefab != null && x.Instance == null))
			{
				asset.Instance = UnityEngine.Object.Instantiate(asset.Prefab, m_Parent);
				asset.Instance.name = asset.Prefab.name;
				asset.Instance.SetActive(false);
				await Task.Yield();
			}
		}

		public void Enable3D(int slideID)
		{
			SetActive(slideID, true);
		}

		public void Disable3D(int slideID)
		{
			SetActive(slideID, false);
		}

		private void SetActive(int slideID, bool active)
		{
			foreach (var asset in m_Assets.Where(x => x.SlideID == slideID && x.Instance != null))
			{
				asset.Instance.SetActive(active);
			}
		}

		public async Task ClearMemoryAsync()
		{
			foreach (var asset in m_Assets)
			{
				if (asset.Instance != null)
				{
					UnityEngine.Object.Destroy(asset.Instance);
				}
			}

			// Instances are destroyed before the list is cleared, and the bundles are released
			// only after that.
			m_Assets.Clear();
			await m_AssetBundleManager.ClearMemoryAsync();
		}
	}
}
