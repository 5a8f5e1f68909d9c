/*
 * Each test boots the engine's player loop with AwaitingBehaviour as the root, steps it with
 * RunUntil until a condition holds or time runs out, and calls Shutdown in finally so the next
 * test starts from nothing. AwaitingBehaviour counts its Awake calls in static fields and records
 * the thread its async Start resumes on. The tests check three things: awaits come back to the
 * main thread, Instantiate copies serialized references and children into the clone, and loading a
 * scene drops every root except those marked DontDestroyOnLoad.
 */
#pragma warning disable CS0649
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace CalraTo.Tests.Engine
{
    // Everything driving the engine stand-in's player loop shares its static state: one at a time.
    [CollectionDefinition("PlayerLoop", DisableParallelization = true)]
    public class PlayerLoopCollection { }

    public class AwaitingBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Static, so values outlive every instance and every boot; tests reset Done themselves and
        /// read AwakeCount before an action to compare against after it.
        /// </summary>
        public static int ResumedOn, AwakeCount;
        public static bool Done;
        /// <summary>
        /// Read through Title right after Boot, so the loop must have filled these serialized
        /// fields from the scene.
        /// </summary>
        [SerializeField] private Text m_Title;
        [SerializeField] private GameObject m_ItemPrefab;
        public Text Title => m_Title;
        public GameObject ItemPrefab => m_ItemPrefab;

        private void Awake() => AwakeCount++;

        /// <summary>
        /// ResumedOn is written only after the pool-thread wait and the awaited Wait coroutine have
        /// both finished, so it records where the last continuation ran.
        /// </summary>
        private async void Start()
        {
            await Task.Run(() => Thread.Sleep(20));
            await Wait();
            ResumedOn = Thread.CurrentThread.ManagedThreadId;
            Done = true;
        }

        private IEnumerator Wait()
        {
            yield return null;
            yield return new WaitForSeconds(0.05f);
        }
    }

    [Collection("PlayerLoop")]
    public class PlayerLoopTests
    {
        /// <summary>
        /// Boots the named roots as the first scene, with one empty scene named Next;
        /// LoadSceneAsync("Next") then lands on build index 1.
        /// </summary>
        private static void Boot(params string[] roots) =>
            UnityPlayerLoop.Boot(typeof(PlayerLoopTests).Assembly, roots, new[] { new System.Collections.Generic.KeyValuePair<string, string[]>("Next", new string[0]) });

        [Fact]
        public void AwaitResumesOnTheMainThread()
        {
            AwaitingBehaviour.Done = false;
            Boot(nameof(AwaitingBehaviour));
            try
            {
                Assert.True(UnityPlayerLoop.RunUntil(() => AwaitingBehaviour.Done, 5f));
                Assert.Equal(UnityPlayerLoop.MainThreadId, AwaitingBehaviour.ResumedOn);
            }
            finally { UnityPlayerLoop.Shutdown(); }
        }

        [Fact]
        public void InstantiateClonesFieldsAndChildren()
        {
            Boot(nameof(AwaitingBehaviour));
            try
            {
                var original = Object.FindObjectOfType<AwaitingBehaviour>();
                original.Title.text = "Hello";
                int awakes = AwaitingBehaviour.AwakeCount;
                // Cloning runs Awake once on the copy (hence awakes + 1), and Title must point at
                // the clone's own child, not the original's.
                var clone = Object.Instantiate(original);
                Assert.NotSame(original.Title, clone.Title);
                Assert.Same(clone.transform, clone.Title.transform.parent);
                Assert.Equal("Hello", clone.Title.text);
                clone.Title.text = "Changed";
                Assert.Equal("Hello", original.Title.text);
                Assert.Equal(awakes + 1, AwaitingBehaviour.AwakeCount);
                // The copy is active under the clone while the prefab it came from still reports
                // activeInHierarchy false.
                var item = Object.Instantiate(original.ItemPrefab, clone.transform);
                Assert.True(item.activeInHierarchy);
                Assert.False(original.ItemPrefab.activeInHierarchy);
            }
            finally { UnityPlayerLoop.Shutdown(); }
        }

        [Fact]
        public void LoadingASceneKeepsOnlyDontDestroyOnLoadRoots()
        {
            Boot(nameof(AwaitingBehaviour));
            try
            {
                var kept = new GameObject("Kept");
                Object.DontDestroyOnLoad(kept);
                var scene0 = Object.FindObjectOfType<AwaitingBehaviour>();
                var op = SceneManager.LoadSceneAsync("Next");
                Assert.True(UnityPlayerLoop.RunUntil(() => op.isDone, 2f));
                Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
                // Engine objects compare equal to null once destroyed, so the scene-0 behaviour
                // reads as null after the load while the kept object does not.
                Assert.True(scene0 == null);
                Assert.True(kept != null);
            }
            finally { UnityPlayerLoop.Shutdown(); }
        }
    }
}
