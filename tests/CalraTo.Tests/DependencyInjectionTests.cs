/*
 * Checks DependencyInjectionService's two phases. Objects registered with AddService are created
 * but not wired until CompleteConfiguration. That call runs InitializeDependencies, resolves the
 * cycle between First and Second, and calls OnInitialized. A MonoBehaviour created before
 * registration is wired at that point too. An object constructed afterwards gets its dependencies
 * at once, with null for an unregistered type.
 */
using System;
using DependencyInjectionFramework;
using UnityEngine;
using Xunit;

namespace CalraTo.Tests
{
    [Collection("PlayerLoop")]
    public class DependencyInjectionTests
    {
        public interface IFirst { }
        public interface ISecond { }

        public class First : BaseInjectingObject, IFirst
        {
            public Second Peer; public bool PeerWasInjected;
            /// <summary>
            /// OnInitialized records whether Second's back reference points here. That holds only
            /// if Second's InitializeDependencies ran before this OnInitialized.
            /// </summary>
            public override void InitializeDependencies() { InjectDependencies<ISecond>(); Peer = (Second)Dependencies<ISecond>(); }
            public override void OnInitialized() => PeerWasInjected = Peer.Peer == this;
        }

        public class Second : BaseInjectingObject, ISecond
        {
            public First Peer;
            public override void InitializeDependencies() { InjectDependencies<IFirst>(); Peer = (First)Dependencies<IFirst>(); }
        }

        public class Late : BaseInjectingObject
        {
            public IFirst First; public IDisposable Missing;
            /// <summary>
            /// IDisposable is never registered, so Missing covers the unregistered case.
            /// </summary>
            public override void InitializeDependencies() { InjectDependencies<IFirst, IDisposable>(); First = Dependencies<IFirst>(); Missing = Dependencies<IDisposable>(); }
        }

        public class EarlyView : BaseInjectingMonoBehaviour
        {
            public ISecond Second; public bool Initialized;
            public override void InitializeDependencies() { InjectDependencies<ISecond>(); Second = Dependencies<ISecond>(); }
            public override void OnInitialized() => Initialized = true;
        }

        [Fact]
        public void CyclesResolveAndLateObjectsAreServed()
        {
            // The registry is static, so the test starts from an empty one and clears it again at
            // the end.
            DependencyInjectionService.DestroyAllServices();
            var view = new GameObject("view").AddComponent<EarlyView>();
            DependencyInjectionService.AddService<IFirst, First>();
            DependencyInjectionService.AddService<ISecond, Second>();
            // Before CompleteConfiguration the instance exists, but Peer is unset and the view is
            // not initialized.
            var first = (First)DependencyInjectionService.GetService<IFirst>();
            Assert.Null(first.Peer);
            Assert.False(view.Initialized);

            DependencyInjectionService.CompleteConfiguration();

            // After configuration, the cycle is closed both ways and the early view shares the
            // same Second instance.
            Assert.Same(first, first.Peer.Peer);
            Assert.True(first.PeerWasInjected);
            Assert.Same(first.Peer, view.Second);
            Assert.True(view.Initialized);
            // Late is built after configuration and receives First at construction. Missing, like
            // GetService for an unregistered type, is null.
            var late = new Late();
            Assert.Same(first, late.First);
            Assert.Null(late.Missing);
            Assert.Null(DependencyInjectionService.GetService<IDisposable>());
            DependencyInjectionService.DestroyAllServices();
            UnityEngine.Object.DestroyImmediate(view.gameObject);
        }
    }
}
