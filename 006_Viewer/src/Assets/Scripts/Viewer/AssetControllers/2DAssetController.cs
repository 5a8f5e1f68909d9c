/*
 * Loads three groups of 2D texture atlases (presentation, backgrounds and thumbnails) from a
 * presentation folder, keeps each loaded atlas in a dictionary keyed by its texture file name, and
 * returns atlases by id or by the name of an image region inside them. Initialize must run first,
 * or LoadAssetsAsync and the parameterless LoadThumbnailsAsync return without loading. Each public
 * load runs the importer, appends the resulting descriptions to the matching data list, then reads
 * the textures and gives each one a material copied from a shared template. Presentation atlases
 * and backgrounds are loaded up front only up to a cap, and the rest are loaded on demand by
 * GetAtlasForImage and GetBackgroundForImage. Before such a load, if the memory budget derived
 * from system memory is reached, one atlas that is not shown on the slides near the current one is
 * evicted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalraTo.Utils;
using CalraTo.Viewer.Importers;
using CalraTo.Viewer.Managers;
using CalraTo.Viewer.Presentation;
using CalraTo.Viewer.Presentation.Behaviours;
using SuperPowerXML.Model;
using UnityEngine;
using UnityEngine.UI;

namespace CalraTo.Viewer.AssetControllers
{
	public class _2DAssetController : BaseAssetController
	{
		#region CONSTS

		/// <summary>
		/// Used as an inclusive last index, so an up-front load reads at most four entries (indices
		/// 0 to 3).
		/// </summary>
		private const int MAX_LOADED_ATLASES = 3;
		/// <summary>
		/// Fallback in megabytes, used when SystemInfo.systemMemorySize reports zero or less.
		/// </summary>
		private const int DEFAULT_SYSTEM_MEMORY_SIZE = 1250;
		
		#endregion
		
		
		#region EVENTS

		/// <summary>
		/// Raised by the Progress setter with the new fraction. Outside the constructor, only
		/// LoadAtlasFromFileAsync sets Progress, and only when calculateProgress is true.
		/// </summary>
		public event EventHandler<float> OnProgressChanged;
		/// <summary>
		/// Raised after every batch load of any of the three kinds, so a handler cannot tell from
		/// the event which kind finished.
		/// </summary>
		public event EventHandler OnAtlasesLoaded;

		#endregion




		#region VARIABLES

		private float m_Progress;

		#endregion




		#region PROPERTIES
		
		/// <summary>
		/// Set only by Initialize. It guards LoadAssetsAsync and the parameterless
		/// LoadThumbnailsAsync; the other public loads do not check it.
		/// </summary>
		private bool m_IsInitialized { get; set; }


		private PPresentation m_Presentation { get; set; }


		/// <summary>
		/// Folder and description-file paths, all built in the constructor under the presentation
		/// root's Atlas folder.
		/// </summary>
		private string m_AtlasPath { get; set; }
		private string m_AtlasDataPath { get; set; }
		private string m_ThumbnailsPath { get; set; }
		private string m_ThumbnailsDataPath { get; set; }

		private string m_BackgroundsPath { get; set; }
		private string m_BackgroundsDataPath { get; set; }
		
		
		private IImporter m_AtlasImporter { get; set; }
		/// <summary>
		/// Null until the first load of its kind, then extended by every later load. These lists
		/// are searched by image name and also record which atlases came from Resources.
		/// </summary>
		private List<AtlasData> m_AtlasDatas { get; set; }
		private List<AtlasData> m_ThumbnailDatas { get; set; }
		private List<AtlasData> m_BackgroundDatas { get; set; }


		/// <summary>
		/// Holds only the presentation atlases currently in memory, keyed by AtlasData.Texture with
		/// its extension, usually a subset of m_AtlasDatas. ClearMemory sets it to null.
		/// </summary>
		private Dictionary<string, Atlas> m_Atlases { get; set; }

		public float Progress
		{
			get => m_Progress;
			private set
			{
				m_Progress = value;
				OnProgressChanged?.Invoke(this, m_Progress);
			}
		}



		private Dictionary<string, CalraTo.Viewer.Presentation.Atlas> m_Thumbnails { get; set; }
		private Dictionary<string, CalraTo.Viewer.Presentation.Atlas> m_Backgrounds { get; set; }
		/// <summary>
		/// Created on the first successful texture load with the "UI/Default" shader. Each atlas
		/// gets its own Instantiate copy, so setting mainTexture on one copy leaves the others
		/// unchanged.
		/// </summary>
		private Material m_TemplateMaterial { get; set; }

		#endregion
		
		
		#region CONSTRUCTORS

		private static bool DEBUG = false;
		private static string DEBUG_PREFIX = "[2DAtssetController]";

		/// <summary>
		/// Only composes path strings; none of the folders or files is checked here.
		/// </summary>
		public _2DAssetController(string presentationPath) : base(presentationPath)
		{
			m_AtlasPath = Path.Combine(m_PresentationPath, "Atlas", "Presentation");
			m_AtlasDataPath = Path.Combine(m_AtlasPath, "Presentation.atlas");
			
			m_ThumbnailsPath = Path.Combine(m_PresentationPath, "Atlas", "Thumbnails");
			m_ThumbnailsDataPath = Path.Combine(m_ThumbnailsPath, "Thumbnails.atlas");
			
			m_BackgroundsPath = Path.Combine(m_PresentationPath, "Atlas", "Backgrounds");
			m_BackgroundsDataPath = Path.Combine(m_BackgroundsPath, "Backgrounds.atlas");


			m_AtlasImporter = new LibgdxPackerImporter();
			
			m_Atlases = new Dictionary<string, Atlas>();
			m_Thumbnails = new Dictionary<string, Atlas>();
			m_Backgrounds = new Dictionary<string, Atlas>();
			Progress = 0;
		}
		
		#endregion


		/// <summary>
		/// Guards adds to and removals from m_Atlases, and removals from m_Backgrounds;
		/// m_Thumbnails is not accessed under it.
		/// </summary>
		private readonly object m_ThreadLock = new object();





		#region PUBLIC METHODS

		public override void Initialize(PPresentation presentaion)
		{
			m_Presentation = presentaion;
			m_IsInitialized = true;
		}
		
		/// <summary>
		/// Order is presentation atlases, then backgrounds, then thumbnails, and each step is
		/// skipped if its description file is absent. The false argument is fromResources, so
		/// progress calculation keeps its default of on.
		/// </summary>
		public override async Task LoadAssetsAsync()
		{
			if (!m_IsInitialized)
			{
				return;
			}

			if (File.Exists(m_AtlasDataPath))
			{
				await LoadAtlasAsync(m_AtlasDataPath, false);
			}
			
			if (File.Exists(m_BackgroundsDataPath))
			{
				await LoadBackgroundsAsync(m_BackgroundsDataPath, false);
			}
			
			if (File.Exists(m_ThumbnailsDataPath))
			{
				await LoadThumbnailsAsync(m_ThumbnailsDataPath, false);
			}
		}


		public async Task LoadThumbnailsAsync()
		{
			if (!m_IsInitialized)
			{
				return;
			}

			if (File.Exists(m_ThumbnailsDataPath))
			{
				await LoadThumbnailsAsync(m_ThumbnailsDataPath, false);
			}
		}
		
		
		/// <summary>
		/// Loads the entries one after another. For example, 2 entries give loadCount 1 and load
		/// indices 0 and 1; 10 entries give loadCount 3 and load indices 0 to 3; an empty list
		/// gives -1 and loads nothing.
		/// </summary>
		private async Task LoadAtlasesAsync(List<AtlasData> atlasDatas = null, bool calculateProgress = true)
		{
			if (atlasDatas == null)
			{
				atlasDatas = m_AtlasDatas;
			}

			var loadCount = atlasDatas.Count - 1 < MAX_LOADED_ATLASES ? atlasDatas.Count - 1 : MAX_LOADED_ATLASES;
			
			for (var i = 0; i <= loadCount; i++)
			{
				var atlasData = atlasDatas[i];
				await LoadAtlasFromFileAsync(atlasData, m_AtlasPath, calculateProgress);
			}
		}
		
		
		/// <summary>
		/// Unlike the other two groups, every thumbnail entry is loaded with no cap, and
		/// calculateProgress is not used. The elapsed time from StopWatch is logged only when DEBUG
		/// is set.
		/// </summary>
		private async Task LoadThumbnailsesAsync(List<AtlasData> atlasDatas = null, bool calculateProgress = true)
		{
			if (atlasDatas == null)
			{
				atlasDatas = m_ThumbnailDatas;
			}
			
			var stopWatch = new StopWatch();
			stopWatch.Start();

			foreach (var atlasData in atlasDatas)
			{
				await LoadThumbnailsFromFileAsync(atlasData, m_ThumbnailsPath);
			}

			var time = stopWatch.Stop();
			if (DEBUG)
			{
				Debug.Log($"{DEBUG_PREFIX}: Assets loaded ({time}s).");
			}
		}
		
		
		/// <summary>
		/// Uses the same inclusive cap as LoadAtlasesAsync; the entries beyond it load later
		/// through GetBackgroundForImage.
		/// </summary>
		private async Task LoadBackgroundsDatasAsync(List<AtlasData> atlasDatas = null, bool calculateProgress = true)
		{
			if (atlasDatas == null)
			{
				atlasDatas = m_BackgroundDatas;
			}

			var loadCount = atlasDatas.Count - 1 < MAX_LOADED_ATLASES ? atlasDatas.Count - 1 : MAX_LOADED_ATLASES;
			
			for (var i = 0; i <= loadCount; i++)
			{
				var backgroundData = atlasDatas[i];
				await LoadBackgroundsFromFileAsync(backgroundData, m_BackgroundsPath);
			}
		}

		/// <summary>
		/// Any exception is logged and swallowed, so a batch goes on with its next entry. If the
		/// texture name is already a key, the first atlas stored under it is kept.
		/// </summary>
		private async Task LoadAtlasFromFileAsync(AtlasData atlasData, string atlasPath, bool calculateProgress = true)
		{
			try
			{
				atlasPath = Path.Combine(atlasPath, atlasData.Texture);

				var atlas = await LoadAtlasTaskAsync(atlasData, atlasPath);

				lock (m_ThreadLock)
				{
					if (!m_Atlases.ContainsKey(atlasData.Texture))
					{
						m_Atlases.Add(atlasData.Texture, atlas);
					}
				}
				
				if (calculateProgress)
				{
					// The denominator is the capped up-front count plus the number of Resources
					// atlases, raised to the loaded count so the ratio never exceeds 1. For
					// example, with 6 disk entries it is 3: loads give 1/3, 2/3 and 1, and the
					// fourth load raises it to 4, which still gives 1. With 1 entry the capped
					// count is 0, raised to 1, so there is no division by zero.
					var resourcesAtlasesCount = m_AtlasDatas.Where(x => x.FromResources).Count();
					var denominator = m_AtlasDatas.Count - 1 < MAX_LOADED_ATLASES ? m_AtlasDatas.Count - 1 : MAX_LOADED_ATLASES;
					denominator += resourcesAtlasesCount;
					denominator = m_Atlases.Count < denominator ? denominator : m_Atlases.Count;
					Progress = (float)m_Atlases.Count / denominator;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError($"{DEBUG_PREFIX}: Cannot load astlases ({ex.Message}).");
			}
		}
		
		
		/// <summary>
		/// Same flow as LoadAtlasFromFileAsync, but with no lock and no progress update.
		/// </summary>
		private async Task LoadThumbnailsFromFileAsync(AtlasData atlasData, string atlasPath)
		{
			try
			{
				atlasPath = Path.Combine(atlasPath, atlasData.Texture);

				var atlas = await LoadAtlasTaskAsync(atlasData, atlasPath);

				if (!m_Thumbnails.ContainsKey(atlasData.Texture))
				{
					m_Thumbnails.Add(atlasData.Texture, atlas);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError($"{DEBUG_PREFIX}: Cannot load thumbnails ({ex.Message}).");
			}
		}
		
		
		private async Task LoadBackgroundsFromFileAsync(AtlasData atlasData, string atlasPath)
		{
			try
			{
				atlasPath = Path.Combine(atlasPath, atlasData.Texture);

				var atlas = await LoadAtlasTaskAsync(atlasData, atlasPath);

				if (!m_Backgrounds.ContainsKey(atlasData.Texture))
				{
					m_Backgrounds.Add(atlasData.Texture, atlas);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError($"{DEBUG_PREFIX}: Cannot load backgrounds ({ex.Message}).");
			}
		}
		
		
		/// <summary>
		/// For a disk atlas, the file is read on the thread pool, and the bytes are decoded into a
		/// 2x2 placeholder texture that LoadImage resizes to the image. For a Resources atlas, the
		/// path uses the name with ".png" removed, because Resources.Load takes no extension. If no
		/// texture is obtained, the Atlas is still returned, with a null Texture and Material.
		/// </summary>
		private async Task<Atlas> LoadAtlasTaskAsync(AtlasData atlasData, string atlasPath)
		{
			var textureName = atlasData.Texture.Replace(".png", "");
			Texture2D texture = null;

			if (!atlasData.FromResources)
			{
			    var bytes = await Task.Run(() => File.ReadAllBytes(atlasPath));
			    texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			    texture.LoadImage(bytes);
			}
			else
			{
			    var texturePath = Path.Combine(atlasData.TexturePath, textureName);
			    texture = Resources.Load<Texture2D>(texturePath);
			}


			Material material = null;
			if (texture != null)
			{
				if (m_TemplateMaterial == null)
				{
					m_TemplateMaterial = new Material(Shader.Find("UI/Default"));
				}
				
				material = Material.Instantiate(m_TemplateMaterial);
				material.mainTexture = texture;
				material.name = $"2DMaterial_{textureName}";
			}

			return new Atlas { ID = atlasData.Texture, Texture = texture, Material = material, Size = atlasData.Size };
		}


		/// <summary>
		/// Ids are texture file names with their extension; an unknown id returns null rather than
		/// throwing.
		/// </summary>
		public Atlas GetAtlas(string id)
		{
			if (m_Atlases.ContainsKey(id))
			{
				return m_Atlases[id];
			}

			return null;
		}
		
		
		public Atlas GetThumbnail(string id)
		{
			if (m_Thumbnails.ContainsKey(id))
			{
				return m_Thumbnails[id];
			}

			return null;
		}
		
		
		public Atlas GetBackground(string id)
		{
			if (m_Backgrounds.ContainsKey(id))
			{
				return m_Backgrounds[id];
			}

			return null;
		}


		/// <summary>
		/// Removes ".png" and ".jpg" (so "slide1.jpg" becomes "slide1") and takes the first
		/// description, in list order, that has a region of that name. This method never loads
		/// anything: it returns null unless that thumbnail atlas is already in memory.
		/// </summary>
		public AtlasInfo GetThumbnailForImage(string imageName)
		{
			if (m_ThumbnailDatas == null)
			{
				return null;
			}
			
			imageName = imageName.Replace(".png", "").Replace(".jpg", "");
			AtlasData.Information info = null;
			AtlasData atlasData = null;

			foreach (var data in m_ThumbnailDatas)
			{
				info = data.Informations.FirstOrDefault(x => x.Name == imageName);
				if (info != null)
				{
					atlasData = data;
					break;
				}
			}

			if (info == null || atlasData == null || GetThumbnail(atlasData.Texture) == null)
			{
				return null;
			}
			
			return new AtlasInfo { Info = info, Atlas = m_Thumbnails[atlasData.Texture] };
		}
		
		
		/// <summary>
		/// The same lookup as GetThumbnailForImage, except that a background atlas not in memory is
		/// loaded here on demand.
		/// </summary>
		public async Task<AtlasInfo> GetBackgroundForImage(string imageName)
		{
			if (m_BackgroundDatas == null)
			{
				return null;
			}
			
			imageName = imageName.Replace(".png", "").Replace(".jpg", "");
			AtlasData.Information info = null;
			AtlasData atlasData = null;
			
			foreach (var data in m_BackgroundDatas)
			{
				info = data.Informations.FirstOrDefault(x => x.Name == imageName);
				if (info != null)
				{
					atlasData = data;
					break;
				}
			}

			if (info == null || atlasData == null)
			{
				return null;
			}
			
			
			Atlas atlas = null;
			
			if (m_Backgrounds.ContainsKey(atlasData.Texture))
			{
				atlas = m_Backgrounds[atlasData.Texture];
			}
			else
			{
				// LoadedTexturesCount includes presentation atlases too, so many loaded
				// presentation atlases can trigger this, yet it evicts only one background. If
				// none is free, the load still goes ahead.
				if (!CanLoadNextAtlas)
				{
					Debug.LogError("OUT OF MEMORY PREVENCY: Destroying background.");
					ReleaseBackgroundMemory();
				}
				await LoadBackgroundsFromFileAsync(atlasData, m_BackgroundsPath);
				atlas = GetBackground(atlasData.Texture);
			}


			return atlas == null ? null : new AtlasInfo() { Info = info, Atlas = atlas };
		}
		
		
		/// <summary>
		/// Only ".png" is removed here. When several descriptions contain the name, the first one
		/// in m_AtlasDatas order wins.
		/// </summary>
		public async Task<AtlasInfo> GetAtlasForImage(string imageName)
		{
			if (m_AtlasDatas == null)
			{
				return null;
			}
			
			imageName = imageName.Replace(".png", "");
			AtlasData.Information info = null;
			AtlasData atlasData = null;
			
			for (var iAtlasData = 0; iAtlasData < m_AtlasDatas.Count; iAtlasData++)
			{
			    var currentData = m_AtlasDatas[iAtlasData];
			    info = currentData.Informations.FirstOrDefault(x => x.Name == imageName);
				if (info != null)
				{
					atlasData = m_AtlasDatas[iAtlasData];
					break;
				}
			}

			if (info == null || atlasData == null)
			{
				return null;
			}

			Atlas atlas = null;

			if (m_Atlases.ContainsKey(atlasData.Texture))
			{
				atlas = m_Atlases[atlasData.Texture];
			}

			// On a miss, at most one free atlas is evicted before the load. If none is free, an
			// error is logged and the load still happens, taking the count above the budget.
			// Progress is not updated for these on-demand loads.
			if (atlas == null)
			{
				if (!CanLoadNextAtlas)
				{
					Debug.Log("OUT OF MEMORY PREVENCY: Destroying old assets.");
					ReleaseAtlasMemory();
				}
				await LoadAtlasFromFileAsync(atlasData, m_AtlasPath, false);
				atlas = GetAtlas(atlasData.Texture);
			}

			return atlas == null ? null : new AtlasInfo() { Info = info, Atlas = atlas };
		}
		
		
		/// <summary>
		/// Because this is async void, callers cannot await it. For Resources the importer runs on
		/// the calling thread rather than through Task.Run. The disk branch hands off to
		/// LoadAtlasAsync and always passes true for calculateProgress.
		/// </summary>
		public async void LoadAtlas(string atlasPath, bool fromResources, bool calculateProgress = true)
		{
			if (fromResources)
			{
				if (m_AtlasDatas == null)
				{
					m_AtlasDatas = new List<AtlasData>();
				}

				var data = m_AtlasImporter.Import(atlasPath, fromResources);
				m_AtlasDatas.AddRange(data);
				
				await LoadAtlasesAsync(data, calculateProgress);
				OnAtlasesLoaded?.Invoke(this, null);
				return;
			}
			
			await LoadAtlasAsync(atlasPath, fromResources, true);
		}
		
		
		/// <summary>
		/// All descriptions are appended before any texture loads, so the regions of atlases beyond
		/// the cap can still be found later by GetAtlasForImage.
		/// </summary>
		public async Task LoadAtlasAsync(string atlasPath, bool fromResources, bool calculateProgress = true)
		{
			if (m_AtlasDatas == null)
			{
				m_AtlasDatas = new List<AtlasData>();
			}
			
			var data = await Task.Run(() => m_AtlasImporter.Import(atlasPath, fromResources));
			m_AtlasDatas.AddRange(data);

			await LoadAtlasesAsync(data, calculateProgress);
			OnAtlasesLoaded?.Invoke(this, null);
		}
		
		
		public async Task LoadThumbnailsAsync(string atlasPath, bool fromResources, bool calculateProgress = true)
		{
			if (m_ThumbnailDatas == null)
			{
				m_ThumbnailDatas = new List<AtlasData>();
			}
			
			var data = await Task.Run(() => m_AtlasImporter.Import(atlasPath, fromResources));
			m_ThumbnailDatas.AddRange(data);

			await LoadThumbnailsesAsync(data, calculateProgress);
			OnAtlasesLoaded?.Invoke(this, null);
		}
		
		
		public async Task LoadBackgroundsAsync(string atlasPath, bool fromResources, bool calculateProgress = true)
		{
			if (m_BackgroundDatas == null)
			{
				m_BackgroundDatas = new List<AtlasData>();
			}
			
			var data = await Task.Run(() => m_AtlasImporter.Import(atlasPath, fromResources));
			m_BackgroundDatas.AddRange(data);

			await LoadBackgroundsDatasAsync(data, calculateProgress);
			OnAtlasesLoaded?.Invoke(this, null);
		}
		
		
		/// <summary>
		/// Presentation atlases that came from Resources are released with Resources.UnloadAsset;
		/// every other texture is destroyed. Every material is destroyed. The dictionaries are set
		/// to null, and the template material is destroyed so the next load creates a new one. The
		/// data lists are kept.
		/// </summary>
		public void ClearMemory()
		{
			if (m_Atlases != null && m_Atlases.Count > 0)
			{
				foreach (var atlas in m_Atlases.Values)
				{
					var data = m_AtlasDatas.FirstOrDefault(x => x.Texture == atlas.ID);
					if (data != null && data.FromResources)
					{
						Resources.UnloadAsset(atlas.Texture);
					}
					else
					{
						try
						{
							UnityEngine.Object.DestroyImmediate(atlas.Texture, true);
						}
						catch
						{
							Debug.Log($"Cant destroy 2D asset ({atlas.ID}).");
						}
					}
					
					UnityEngine.Object.DestroyImmediate(atlas.Material, true);
				}

				m_Atlases = null;
			}
			
			if (m_Thumbnails != null && m_Thumbnails.Count > 0)
			{
				foreach (var atlas in m_Thumbnails.Values)
				{
					UnityEngine.Object.DestroyImmediate(atlas.Texture, true);
					UnityEngine.Object.DestroyImmediate(atlas.Material, true);
				}

				m_Thumbnails = null;
			}
			
			if (m_Backgrounds != null && m_Backgrounds.Count > 0)
			{
				foreach (var atlas in m_Backgrounds.Values)
				{
					UnityEngine.Object.DestroyImmediate(atlas.Texture, true);
					UnityEngine.Object.DestroyImmediate(atlas.Material, true);
				}

				m_Backgrounds = null;
			}

			if (m_TemplateMaterial != null)
			{
				UnityEngine.Object.DestroyImmediate(m_TemplateMaterial, true);
				m_TemplateMaterial = null;
			}
		}


		/// <summary>
		/// The memory share rises with system memory: 20, 25, 35, 50 or 65 percent. The result
		/// assumes 32 MB per atlas and keeps 90 percent of that share, or
		/// ViewerData.MaxAtlasesPrecentage clamped to 10..100. For example, 4096 MB gives
		/// 4096/100*65 = 2662.4, /32*0.9 = 74.88, so 74. The 1250 fallback gives 625, /32*0.9 =
		/// 17.58, so 17.
		/// </summary>
		public int ComputedLoadedTexturesCount()
		{
			var ratio = 25f;
			var reservedCount = 10f;
			var percentage = 90f; // percentage of total
			var maxSizeOfAtlas = 32; // 32MB
			var sysMem = 0;
			sysMem = SystemInfo.systemMemorySize;
			if (sysMem <= 0)
			{
				sysMem = DEFAULT_SYSTEM_MEMORY_SIZE;
			}
			
			var ratioMaxValue = 65f;
			if (sysMem <= 256)
			{
				ratio = 20f;
			}
			else if (sysMem <= 512)
			{
				ratio = 25f;
			}
			else if (sysMem <= 1024)
			{
				ratio = 35f;
			}
			else if (sysMem <= 2048)
			{
				ratio = 50f;
			}
			else
			{
				ratio = ratioMaxValue;
			}
			
			if (ViewerData.MaxAtlasesPrecentage != null)
			{
				percentage = Mathf.Clamp(ViewerData.MaxAtlasesPrecentage.Value, reservedCount, 100);
			}
			
			var memLimit = sysMem / 100f * ratio;

			var relativePercentage = percentage / 100f;
			var maxTexturesInMem  = (int)(memLimit / maxSizeOfAtlas * relativePercentage);
			
			return maxTexturesInMem;
		}
		
		
		/// <summary>
		/// Recomputed on every read, so a change to ViewerData.MaxAtlasesPrecentage takes effect at
		/// the next budget check.
		/// </summary>
		public int MaxLoadedTextures
		{
			get
			{
				_maxLoadedTextures = ComputedLoadedTexturesCount();
				return _maxLoadedTextures;
			}
		}
		
		private int _maxLoadedTextures = 0;

		/// <summary>
		/// Thumbnails are not counted toward the budget.
		/// </summary>
		public int LoadedTexturesCount
		{
			get
			{
				return (m_Atlases != null ? m_Atlases.Count : 0) + (m_Backgrounds != null ? m_Backgrounds.Count : 0);
			}
		}

		public bool CanLoadNextAtlas
		{
			get
			{
				return LoadedTexturesCount < MaxLoadedTextures;
			}
		}


		/// <summary>
		/// Evicts only the first free atlas found in dictionary enumeration order, destroying its
		/// texture and material and removing its key. If none is free, it only logs.
		/// </summary>
		public void ReleaseAtlasMemory()
		{
			lock (m_ThreadLock)
			{
				var atlasKey = m_Atlases.Keys.FirstOrDefault(x => IsAtlasFree(x));
				if (string.IsNullOrEmpty(atlasKey) || m_Atlases[atlasKey] == null)
				{
					Debug.LogError("CANNOT REMOVE ATLAS!!! no free atlases found.");
					return;
				}
				
				var id = m_Atlases[atlasKey].ID;
				UnityEngine.Object.DestroyImmediate(m_Atlases[atlasKey].Texture, true);
				UnityEngine.Object.DestroyImmediate(m_Atlases[atlasKey].Material, true);
				m_Atlases[atlasKey] = null;
				m_Atlases.Remove(atlasKey);
				
				Debug.LogError($"ATLAS {id} REMOVED.");
			}
		}
		
		
		/// <summary>
		/// Chooses the candidate before taking the lock; the destruction and removal then happen
		/// inside it.
		/// </summary>
		public void ReleaseBackgroundMemory()
		{
			var atlasKey = m_Backgrounds.Keys.FirstOrDefault(x => IsBackgroundAtlasFree(x));
			if (string.IsNullOrEmpty(atlasKey) || m_Backgrounds[atlasKey] == null)
			{
				Debug.LogError("CANNOT REMOVE ATLAS!!! no free atlases found.");
				return;
			}
			
			lock (m_ThreadLock)
			{
				var id = m_Backgrounds[atlasKey].ID;
				UnityEngine.Object.DestroyImmediate(m_Backgrounds[atlasKey].Texture, true);
				UnityEngine.Object.DestroyImmediate(m_Backgrounds[atlasKey].Material, true);
				m_Backgrounds[atlasKey] = null;
				m_Backgrounds.Remove(atlasKey);
				
				Debug.LogError($"BACKGROUND {id} REMOVED.");
			}
		}
		
		
		/// <summary>
		/// Checks the five slides from two before to two after the current one. Slides that
		/// GetSlide returns as null, or that have no background or RawImage, are skipped. The atlas
		/// counts as free unless a checked slide's background RawImage shows its texture.
		/// </summary>
		public bool IsBackgroundAtlasFree(string atlasKey)
		{
		    var slideManager = Singleton<PresentationControlsBehaviour>.Instance.SlideManager;
			var slideID = slideManager.ActualSlideID;
			var texture = m_Backgrounds[atlasKey].Texture;

			for (var i = slideID - 2; i <= slideID + 2; i++)
			{
			    var slide = slideManager.GetSlide(i);
			    if (slide == null || slide.Background == null)
				{
					continue;
				}
				var component = slide.Background.GetComponent<RawImage>();
			    if (component == null)
			    {
			        continue;
			    }

			    if (component.mainTexture == texture)
				{
					return false;
				}
			}

			return true;
		}
		
		
		/// <summary>
		/// Atlases loaded from Resources are never reported free, so eviction never picks them. For
		/// the others, it checks the RawImage texture of each shape on the same five-slide window.
		/// </summary>
		public bool IsAtlasFree(string atlasKey)
		{
		    var slideManager = Singleton<PresentationControlsBehaviour>.Instance.SlideManager;
			var slideID = slideManager.ActualSlideID;
			
			var data = m_AtlasDatas.FirstOrDefault(x => x.Texture == m_Atlases[atlasKey].ID);
			if (data != null && data.FromResources)
			{
				return false;
			}
			
			var texture = m_Atlases[atlasKey].Texture;

			for (var i = slideID - 2; i <= slideID + 2; i++)
			{
				var slide = slideManager.GetSlide(i);
				if (slide == null || slide.Shapes == null)
				{
					continue;
				}

				foreach (var shape in slide.Shapes)
				{
					if (shape == null)
					{
						continue;
					}
					
					if (shape.RawImage.mainTexture == texture)
					{
						Debug.LogError($"{atlasKey} is used");
						return false;
					}
				}
			}

			return true;
		}

		#endregion
	}
}
