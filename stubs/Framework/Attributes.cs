// Stand-in for the outside dependency-injection framework: the [Inject] and [PostConstruct] attributes.
using System;

/// <summary>Marks a property the injector fills from the context's bindings.</summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
public class InjectAttribute : Attribute { }

/// <summary>Marks a method the injector calls once, after the object's properties were injected.</summary>
[AttributeUsage(AttributeTargets.Method, Inherited = true)]
public class PostConstructAttribute : Attribute { }
