// Stand-in for the Zenject DI container: bindings to an instance or a factory, Resolve, and [Inject]
// methods called with their arguments resolved. A class that nobody bound is made once, through its
// widest constructor, and shared.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenject
{
	[AttributeUsage(AttributeTargets.Method)]
	public class InjectAttribute : Attribute
	{
	}

	public class DiContainer
	{
		readonly Dictionary<Type, Func<object>> bindings = new Dictionary<Type, Func<object>>();

		public DiContainer() => BindInstance(this);

		public void BindInstance<T>(T instance) => bindings[typeof(T)] = () => instance;

		/// Each Resolve of the type calls the factory.
		public void Bind(Type type, Func<object> factory) => bindings[type] = factory;

		public T Resolve<T>() => (T)Resolve(typeof(T));

		public object Resolve(Type type)
		{
			if (bindings.TryGetValue(type, out var factory))
				return factory();
			if (type.IsAbstract)
				throw new InvalidOperationException("nothing is bound to " + type.Name);
			var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
			var made = constructor.Invoke(Arguments(constructor));
			bindings[type] = () => made;
			Inject(made);
			return made;
		}

		public void Inject(object target)
		{
			foreach (var method in target.GetType().GetMethods().Where(m => m.IsDefined(typeof(InjectAttribute))))
				method.Invoke(target, Arguments(method));
		}

		object[] Arguments(MethodBase method) => method.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
	}
}
