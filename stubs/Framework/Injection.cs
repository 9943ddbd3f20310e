// Stand-in for the outside dependency-injection framework: injection binder (context and cross-context),
// bindings, property injection with [Inject] / [PostConstruct], and the command binder with Command.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TabTale
{
	/// <summary>One binding: the key type, the type made for it, whether one instance is shared.</summary>
	public class InjectionBinding
	{
		private InjectionBinder _owner;
		internal readonly Type key;
		internal Type implementation;
		internal bool singleton;
		internal object instance;

		internal InjectionBinding(InjectionBinder owner, Type key)
		{
			_owner = owner;
			this.key = key;
			implementation = key;
		}

		public InjectionBinding To<U>()
		{
			if (!key.IsAssignableFrom(typeof(U)))
				throw new InvalidOperationException(typeof(U).Name + " is not a " + key.Name);
			implementation = typeof(U);
			instance = null;
			return this;
		}

		public InjectionBinding ToSingleton()
		{
			singleton = true;
			return this;
		}

		/// <summary>Moves the binding to the cross-context binder (replacing its binding of the key there).</summary>
		public InjectionBinding CrossContext()
		{
			var cross = _owner.CrossContextBinder;
			if (cross != _owner)
			{
				_owner.Remove(this);
				cross.Put(this);
				_owner = cross;
			}
			return this;
		}
	}

	/// <summary>
	/// The injector. A context's binder looks up its own bindings first, then the cross-context binder's;
	/// the cross-context binder (shared by all contexts, held by GameApplication) has no parent.
	/// </summary>
	public class InjectionBinder
	{
		private static readonly ConditionalWeakTable<object, object> constructed = new ConditionalWeakTable<object, object>();
		private readonly Dictionary<Type, InjectionBinding> _bindings = new Dictionary<Type, InjectionBinding>();
		private readonly InjectionBinder _cross;

		/// <param name="crossContextBinder">the shared binder; null makes this binder the cross-context one</param>
		internal InjectionBinder(InjectionBinder crossContextBinder = null)
		{
			_cross = crossContextBinder;
		}

		public InjectionBinder CrossContextBinder { get { return _cross ?? this; } }

		internal void Put(InjectionBinding binding) { _bindings[binding.key] = binding; }
		internal void Remove(InjectionBinding binding)
		{
			InjectionBinding b;
			if (_bindings.TryGetValue(binding.key, out b) && b == binding)
				_bindings.Remove(binding.key);
		}

		/// <summary>Binds T to itself (replacing any binding of T in this binder); chain To/ToSingleton/CrossContext.</summary>
		public InjectionBinding Bind<T>() { return Bind(typeof(T)); }

		private InjectionBinding Bind(Type key)
		{
			var binding = new InjectionBinding(this, key);
			Put(binding);
			return binding;
		}

		/// <summary>Binds T anew over an earlier binding: here it replaces this binder's one, and CrossContext()
		/// replaces the cross-context one.</summary>
		public InjectionBinding ReBind<T>()
		{
			Unbind<T>();
			return Bind<T>();
		}

		public void Unbind<T>() { Unbind(typeof(T)); }
		private void Unbind(Type key) { _bindings.Remove(key); }

		internal bool HasBinding(Type key) { return Find(key) != null; }

		private InjectionBinding Find(Type key)
		{
			InjectionBinding binding;
			if (_bindings.TryGetValue(key, out binding))
				return binding;
			return _cross != null ? _cross.Find(key) : null;
		}

		public T GetInstance<T>() { return (T)GetInstance(typeof(T)); }

		/// <summary>
		/// The bound instance (the shared one for a singleton, else a fresh injected one). An unbound concrete
		/// class is made on demand as a fresh injected instance; an unbound interface or abstract type throws.
		/// </summary>
		private object GetInstance(Type key)
		{
			var binding = Find(key);
			if (binding == null)
			{
				if (!IsCreatable(key))
					throw new InvalidOperationException("No binding for " + key.FullName);
				return Create(key);
			}
			if (!binding.singleton)
				return Create(binding.implementation);
			if (binding.instance == null)
			{
				// Stored before its own injection, so two singletons may inject each other.
				binding.instance = New(binding.implementation);
				Inject(binding.instance);
			}
			return binding.instance;
		}

		private static bool IsCreatable(Type t)
		{
			return t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(UnityEngine.Object).IsAssignableFrom(t);
		}

		private static object New(Type t)
		{
			if (!IsCreatable(t))
				throw new InvalidOperationException("Cannot create " + t.FullName + " for injection");
			return Activator.CreateInstance(t, true);
		}

		private object Create(Type t)
		{
			var instance = New(t);
			Inject(instance);
			return instance;
		}

		/// <summary>Fills the [Inject] properties of target from the bindings, then calls its [PostConstruct] methods once.</summary>
		internal void Inject(object target) { Inject(target, null, null); }

		/// <summary>As Inject(target); properties whose type takes one of args (matched by argTypes, in order) get it.</summary>
		internal void Inject(object target, Type[] argTypes, object[] args)
		{
			var used = args != null ? new bool[args.Length] : null;
			for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!p.IsDefined(typeof(InjectAttribute), true) || p.GetSetMethod(true) == null)
						continue;
					object value = null;
					bool found = false;
					for (int i = 0; args != null && i < args.Length && !found; i++)
					{
						if (!used[i] && p.PropertyType.IsAssignableFrom(argTypes[i]))
						{
							used[i] = found = true;
							value = args[i];
						}
					}
					p.SetValue(target, found ? value : GetInstance(p.PropertyType));
				}
			}
			if (constructed.TryGetValue(target, out _))
				return;
			constructed.Add(target, target);
			var methods = new List<MethodInfo>();
			for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.IsDefined(typeof(PostConstructAttribute), true) && m.GetParameters().Length == 0 && m.GetBaseDefinition() == m)
						methods.Insert(0, m);
			foreach (var m in methods)
				m.Invoke(target, null);
		}
	}

	/// <summary>Base class for commands: made fresh, injected (the signal's arguments by type) and executed on each dispatch.</summary>
	public abstract class Command
	{
		public abstract void Execute();
	}

	/// <summary>The commands run when one signal is dispatched, in binding order.</summary>
	public class CommandBinding
	{
		private readonly List<Type> _commands = new List<Type>();

		public CommandBinding To<TCommand>() where TCommand : class
		{
			if (typeof(TCommand).GetMethod("Execute", Type.EmptyTypes) == null)
				throw new InvalidOperationException(typeof(TCommand).Name + " has no public Execute()");
			_commands.Add(typeof(TCommand));
			return this;
		}

		internal void Run(InjectionBinder injector, Type[] argTypes, object[] args)
		{
			foreach (var type in _commands.ToArray())
			{
				var command = Activator.CreateInstance(type, true);
				injector.Inject(command, argTypes, args);
				var asCommand = command as Command;
				if (asCommand != null)
					asCommand.Execute();
				else
					type.GetMethod("Execute", Type.EmptyTypes).Invoke(command, null);
			}
		}
	}

	/// <summary>Maps signals to commands. The signal is the bound singleton (bound cross-context if it was not bound yet).</summary>
	public class CommandBinder
	{
		private readonly InjectionBinder _injector;
		private readonly Dictionary<BaseSignal, CommandBinding> _bindings = new Dictionary<BaseSignal, CommandBinding>();

		internal CommandBinder(InjectionBinder injector)
		{
			_injector = injector;
		}

		public CommandBinding Bind<TSignal>() where TSignal : BaseSignal
		{
			if (!_injector.HasBinding(typeof(TSignal)))
				_injector.Bind<TSignal>().ToSingleton().CrossContext();
			var signal = _injector.GetInstance<TSignal>();
			CommandBinding binding;
			if (!_bindings.TryGetValue(signal, out binding))
			{
				binding = new CommandBinding();
				_bindings[signal] = binding;
				var argTypes = signal.ArgTypes;
				signal.AddCommandHook(args => binding.Run(_injector, argTypes, args));
			}
			return binding;
		}
	}
}
