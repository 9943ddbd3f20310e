/*
 * Pools copies of a component prefab so they can be reused instead of created again. The outer
 * pool only forwards to one buffer. The buffer keeps a list of descriptors as a stack, and _head
 * indexes the top free one. Obtain pops from the stack and creates a new copy when the stack is
 * empty. Free deactivates and unparents a component and pushes it back, growing the list when it
 * is full.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TabTale.RunnerCore
{
	public class InstancePool<T> where T : UnityEngine.Component
	{
		InstancePoolBuffer _pool;

		public InstancePool(T resource) : this(resource, 0){}

		public InstancePool(T resource, int count)
		{
			_pool = PreloadObject(resource, count);
		}

		public InstancePoolBuffer PreloadObject(T resource, int count)
		{
			InstancePoolBuffer buffer = new InstancePoolBuffer(resource, count);
			return buffer;
		}

		public void Free(T component)
		{
			_pool.Free(component);
		}

		public T Obtain()
		{
            // Returns the component at once. The descriptor stays in the list, and a later Free
            // may overwrite its component.
            return _pool.Obtain().component;
        }		

		public class InstancePoolBuffer
		{
			T _resource;
			List<PoolableObjectDescriptor<T>> _list;
			/// <summary>
			/// Index of the top free descriptor; -1 means no free instance is left.
			/// </summary>
			int _head = -1;
			public InstancePoolBuffer(T resource, int initialCount = 0)
			{
				_resource = resource;
				// Without an initial count, the list starts with a capacity of 30.
				_list = new List<PoolableObjectDescriptor<T>>(initialCount == 0 ? 30 : initialCount);

				if(initialCount > 0)
				{
					for(;initialCount>0;initialCount--)
					{
						_list.Add(NewPopulatedDescriptor());
						_head++;
					}
				}
				else
				{
					// A placeholder descriptor with no component, so that slot 0 always exists for
					// Obtain to fill when the stack is empty.
					_list.Add(new PoolableObjectDescriptor<T>(null));
					_head = -1;
				}
			}

			public int Head{get{return _head;}}

			PoolableObjectDescriptor<T> NewPopulatedDescriptor()
			{
				// New copies start inactive and take the prefab's name, so all pooled copies share
				// one name.
				T comp = (T)GameObject.Instantiate(_resource);
				comp.gameObject.name = _resource.name;
				comp.gameObject.SetActive(false);
				PoolableObjectDescriptor<T> descriptor = new PoolableObjectDescriptor<T>(comp);
				return descriptor;
			}
	
            PoolableObjectDescriptor<T> PopulateDescriptor(PoolableObjectDescriptor<T> descriptor)
            {
                T comp = (T)GameObject.Instantiate(_resource);
				comp.gameObject.SetActive(false);
				comp.gameObject.name = _resource.name;
                descriptor.component = comp;
                return descriptor;
			}

			public PoolableObjectDescriptor<T> Obtain()
			{
				PoolableObjectDescriptor<T> retrn = null;
				// Empty stack: slot 0 gets a new instance, and that instance is handed out at
				// once. Slot 0 exists because the constructor always adds at least one descriptor.
				if(_head < 0)
				{
					_head = 0;
					PopulateDescriptor(_list[_head]);
				}

				retrn = _list[_head];
				// For example, a pool preloaded with 2 has _head 1. Obtain returns slot 1, then
				// slot 0, leaving _head at -1. A third Obtain fills slot 0 with a new copy and
				// returns it, and _head stays at -1.
				_head-- ;

				return retrn;
			}

			public void Free(T component)
			{
				component.gameObject.SetActive(false);
				component.transform.SetParent(null);
				_head++;

				// Push: append when every slot up to the end is in use, otherwise overwrite the
				// component in the next slot.
				if(_head == _list.Count)
				{
					_list.Add(new PoolableObjectDescriptor<T>(component));
				}
				else
				{
					_list[_head].component = component;
				}
			}
		}

	}

}
