namespace TabTale.RunnerCore
{
	/// <summary>
	/// A slot of an InstancePool buffer; component is null in the empty placeholder slot.
	/// </summary>
	public class PoolableObjectDescriptor<T>
	{
		public T component;

		public PoolableObjectDescriptor(T component)
		{
			this.component = component;
		}
	}
}
