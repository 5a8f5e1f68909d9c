/*
 * Keeps a static map from type to instance for services, and a queue of objects that registered
 * before configuration ended. Configuration code fills the map, then calls CompleteConfiguration,
 * which drains the queue. Register after that point initializes objects immediately.
 * DestroyAllServices empties the map and resets the flag, so new objects queue again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DependencyInjectionFramework
{
	public interface IInjectable { }

	public abstract class BaseInjectableObject : IInjectable { }

	// Services are made at registration; on CompleteConfiguration every waiting object gets its dependencies,
	// then OnInitialized. Objects made after that are served at once.
	public static class DependencyInjectionService
	{
		/// <summary>
		/// Keyed by the requested type, so registering the same type twice keeps only the latest
		/// instance.
		/// </summary>
		private static readonly Dictionary<Type, object> m_Services = new Dictionary<Type, object>();
		private static readonly List<IInjecting> m_Waiting = new List<IInjecting>();
		private static bool m_IsConfigured;

		public static void DestroyAllServices()
		{
			m_Services.Clear();
			m_IsConfigured = false;
		}

		public static void AddSingleton<T>(T instance) => m_Services[typeof(T)] = instance;

		public static void AddService<TInterface, TImpl>() where TImpl : class, TInterface, new() => m_Services[typeof(TInterface)] = new TImpl();

		public static void CompleteConfiguration()
		{
			m_IsConfigured = true;
			// Snapshots and clears the list before initializing. Objects that register during
			// initialization go straight through Register, because the flag is already set,
			// instead of changing the list being iterated.
			var waiting = m_Waiting.ToList();
			m_Waiting.Clear();
			Initialize(waiting);
		}

		public static T GetService<T>() => (T)GetService(typeof(T));

		internal static object GetService(Type type) => m_Services.TryGetValue(type, out var service) ? service : null;

		internal static void Register(IInjecting item)
		{
			if (m_IsConfigured) Initialize(new[] { item });
			else m_Waiting.Add(item);
		}

		internal static void Unregister(IInjecting item) => m_Waiting.Remove(item);

		/// <summary>
		/// Two passes: every item gets its dependencies before any OnInitialized runs, so one
		/// object's OnInitialized may use another object from the same batch. TrySetResult leaves
		/// an already completed task untouched.
		/// </summary>
		private static void Initialize(ICollection<IInjecting> items)
		{
			foreach (var item in items)
			{
				item.InitializeDependencies();
				item.State.DependenciesInitialized = true;
			}
			foreach (var item in items)
			{
				item.OnInitialized();
				item.State.Initialized.TrySetResult(true);
			}
		}
	}

	internal interface IInjecting
	{
		InjectionState State { get; }
		void InitializeDependencies();
		void OnInitialized();
	}

	internal class InjectionState
	{
		private readonly Dictionary<Type, object> m_Dependencies = new Dictionary<Type, object>();
		public readonly TaskCompletionSource<bool> Initialized = new TaskCompletionSource<bool>();
		public bool DependenciesInitialized;

		public void Inject(params Type[] types)
		{
			foreach (var type in types)
				m_Dependencies[type] = DependencyInjectionService.GetService(type);
		}

		public T Get<T>() => m_Dependencies.TryGetValue(typeof(T), out var dependency) ? (T)dependency : default;
	}
}
