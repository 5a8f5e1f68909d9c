/*
 * Base for plain C# objects that take services from DependencyInjectionService, with the same
 * contract as the component base but registering from its constructor. Before configuration
 * completes, the object waits in the service's list; after that it is initialized at once.
 * Dependencies<T> reads only what InjectDependencies resolved into this object's own
 * InjectionState.
 */
using System.Threading.Tasks;

namespace DependencyInjectionFramework
{
	public abstract class BaseInjectingObject : BaseInjectableObject, IInjecting
	{
		private readonly InjectionState m_State = new InjectionState();
		InjectionState IInjecting.State => m_State;

		/// <summary>
		/// Base constructors run before the derived constructor body. So when configuration is
		/// already complete, the derived InitializeDependencies and OnInitialized execute before
		/// that body, though derived field initializers have already run.
		/// </summary>
		protected BaseInjectingObject()
		{
			DependencyInjectionService.Register(this);
		}

		public abstract void InitializeDependencies();

		public virtual void OnInitialized() { }

		/// <summary>
		/// The task completes only after OnInitialized has returned for this object.
		/// </summary>
		protected Task WaitForInitialization() => m_State.Initialized.Task;

		protected T Dependencies<T>() => m_State.Get<T>();

		protected void InjectDependencies<T1>() => m_State.Inject(typeof(T1));
		protected void InjectDependencies<T1, T2>() => m_State.Inject(typeof(T1), typeof(T2));
		protected void InjectDependencies<T1, T2, T3>() => m_State.Inject(typeof(T1), typeof(T2), typeof(T3));
		protected void InjectDependencies<T1, T2, T3, T4>() => m_State.Inject(typeof(T1), typeof(T2), typeof(T3), typeof(T4));
		protected void InjectDependencies<T1, T2, T3, T4, T5, T6>() => m_State.Inject(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6));
		protected void InjectDependencies<T1, T2, T3, T4, T5, T6, T7>() => m_State.Inject(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6), typeof(T7));
		protected void InjectDependencies<T1, T2, T3, T4, T5, T6, T7, T8, T9>() => m_State.Inject(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6), typeof(T7), typeof(T8), typeof(T9));
		protected void InjectDependencies<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11>() => m_State.Inject(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6), typeof(T7), typeof(T8), typeof(T9), typeof(T10), typeof(T11));
		protected void InjectDependencies<T1, T2, T3, T4, T5, T6, T7, T8, T9, T10, T11, T12, T13, T14>() => m_State.Inject(typeof(T1), typeof(T2), typeof(T3), typeof(T4), typeof(T5), typeof(T6), typeof(T7), typeof(T8), typeof(T9), typeof(T10), typeof(T11), typeof(T12), typeof(T13), typeof(T14));
	}
}
