/*
 * Binding element that answers a multicast capabilities query with itself and passes every other
 * property query to the inner binding context. Clone returns the same instance; its only state is
 * a read-only flag.
 */
using System;
using System.ServiceModel.Channels;

/// <summary>
/// Биндинг для использования в OnvifDeviceFinder
/// </summary>
public class MulticastBindingElement : BindingElement, IBindingMulticastCapabilities
{
	private readonly bool isMulticast;

	public MulticastBindingElement(bool isMulticast)
	{
		this.isMulticast = isMulticast;
	}

	public override T0 GetProperty<T0>(BindingContext context)
	{
		if (typeof(T0) == typeof(IBindingMulticastCapabilities))
		{
			return (T0)((object)this);
		}
		if (context == null)
		{
			throw new ArgumentNullException("context");
		}
		return context.GetInnerProperty<T0>();
	}

	bool IBindingMulticastCapabilities.IsMulticast
	{
		get
		{
			return isMulticast;
		}
	}

	public override BindingElement Clone()
	{
		return this;
	}
}
