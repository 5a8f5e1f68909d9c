/*
 * Drives a search box over a set of file views. Typing is debounced for half a second in Update,
 * and then the text goes to an ISearchFilter, whose hits the subclass turns into visible objects.
 * Subclasses build the filter in InitSearchFilter, display hits in InstantiateFiles, and set
 * m_InstancedGOs to the existing views. During a search those views are hidden. Objects created
 * for results are tracked in m_TempFiles and destroyed on the next search or when the filter is
 * cleared.
 */
using CalraTo.SearchEngine.SearchFilters;
using DependencyInjectionFramework;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace CalraTo.SearchEngine.Views
{
    public class BaseSearchEngineView : BaseInjectingMonoBehaviour
    {
        /// <summary>
        /// Left null at this level; subclasses create it in InitSearchFilter and refresh it
        /// afterwards.
        /// </summary>
        public ISearchFilter m_Filter;

        public InputField m_InputSearchField;
        public Button m_BtnClearSearch;
        public Button m_BtnCloseSearch;
        public GameObject m_LoadingIcon;

        public GameObject m_FilesHolder;
        public GameObject m_FilePrefab;

        /// <summary>
        /// Copied into SearchEngineSettings only when a subclass first builds its filter, so later
        /// changes don't reach an existing filter.
        /// </summary>
        [Header("Settings")]
        public bool m_CaseSensitive = false;
        public bool m_UseDiacritism = false;
        public bool m_IncludeFoldersInResult = false;

        [HideInInspector]
        public List<GameObject> m_TempFiles {
            get;
            set;
		}

        [HideInInspector]
        public List<GameObject> m_InstancedGOs {
            get;
            set;
		}

        public event Action CloseSearchingEvent;

        /// <summary>
        /// Set on each keystroke and cleared by Update once the text has been still for 0.5
        /// seconds, so only the last value is searched.
        /// </summary>
        [HideInInspector]
        public bool m_FilterTextChanged = false;
        [HideInInspector]
        public float m_FilterTextChangeTime = 0f;
        [HideInInspector]
        public string m_FilterText;

		/// <summary>
		/// Nothing to inject at this level; subclasses override it to fetch their own services.
		/// </summary>
		public override void InitializeDependencies() { }
		public override void OnInitialized()
        {
            InitSearchFilter();
            m_InputSearchField.onValueChanged.AddListener(HandleOnValueChanged);
            m_BtnClearSearch.onClick.AddListener(ClearFilter); 
            m_BtnCloseSearch.onClick.AddListener(CloseSearching);
        }

        public virtual void InitSearchFilter() { }

        public virtual void InstantiateFiles(List<object> files) { }

        public virtual void OnEnable()
        {
            StartCoroutine(SelectInputField());
        }

		public virtual void Update()
		{
			// Example: keystrokes at 10.0 s and 10.3 s leave the change time at 10.3, so one
			// search runs, on the first frame after 10.8 s.
			if (m_FilterTextChanged && m_FilterTextChangeTime + 0.5f < Time.time)
			{
				m_FilterTextChanged = false;
				FilterFilesAsync(m_FilterText);
			}
		}

        public void HandleOnValueChanged(string text)
		{
            m_FilterText = text;
			m_FilterTextChanged = true;
            m_FilterTextChangeTime = Time.time;
		}

		/// <summary>
		/// Update does not await this; the loading icon stays on until the subclass has displayed
		/// the filter's results.
		/// </summary>
		private async void FilterFilesAsync(string text)
        {
            m_LoadingIcon.SetActive(true);
            HideAllInstancedFiles();
            if (m_TempFiles == null)
            {
                m_TempFiles = new List<GameObject>();
            }
            else
            {
                ClearTemp();
            }

            if (text.Equals(""))
            {
                m_BtnClearSearch.gameObject.SetActive(false);
            }
            else
            {
                m_BtnClearSearch.gameObject.SetActive(true);
            }

            // Empty text runs no search and restores the original views through ClearFilter
            // instead.
            if (!string.IsNullOrEmpty(text))
            {
               var items = await m_Filter.Apply(text);
               InstantiateFiles(items);
            }
            else
            {
                ClearFilter();
            }

            m_LoadingIcon.SetActive(false);
        }

        public virtual void CloseSearching()
        {
            ClearFilter();
            CloseSearchingEvent?.Invoke();
        }

        private void HideAllInstancedFiles() 
        {
            if (m_InstancedGOs != null) 
            {
                foreach (var file in m_InstancedGOs)
                {
                    file.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Emptying the input raises onValueChanged if it held text, which schedules one more
        /// debounced pass with empty text; the original views are then shown again and the result
        /// objects destroyed.
        /// </summary>
        public void ClearFilter()
        {
            m_InputSearchField.text = "";
            foreach (var instanceGo in m_InstancedGOs)
            {
                if (instanceGo != null)
                {
                    instanceGo.gameObject.SetActive(true);
                }
            }
            ClearTemp();
        }

        private void ClearTemp(List<string> namesDontDestroy = null)
        {
            if (namesDontDestroy != null)
            {
                foreach (var nameDontDestroy in namesDontDestroy)
                {
                    foreach (var tempFile in m_TempFiles)
                    {
                        if (tempFile.name == nameDontDestroy)
                        {
                            m_TempFiles.Remove(tempFile);
                        }
                    }
                }
            }

            // Destroys every tracked result object and empties the list, so the next search starts
            // with none.
            if (m_TempFiles != null)
            {
                foreach (var item in m_TempFiles)
                {
                    Destroy(item);
                }

                m_TempFiles.Clear();
            }
        }

        /// <summary>
        /// Collects only the direct children of the holder, in sibling order.
        /// </summary>
        public List<GameObject> GetFiles(Transform filesHolder)
        {
            var files = new List<GameObject>();
            foreach (Transform item in filesHolder)
            {
                files.Add(item.gameObject);
            }

            return files;
        }

        /// <summary>
        /// Focus is given one frame-end after enabling, when the just-enabled input field is
        /// active.
        /// </summary>
        private System.Collections.IEnumerator SelectInputField()
        {
            yield return new WaitForEndOfFrame();
            m_InputSearchField.ActivateInputField();
        }
    }
}
