/*
 * Exposes a ServerContext's two integer arrays through IIntArrayPair by forwarding each read to
 * the context, after handing the context and installer to the base host.
 */
using System;

internal sealed class KeyedArrayView : ServerHostBase, IIntArrayPair
{
    private readonly ServerContext _context;

    int[] IIntArrayPair.K2Arr1
    {
        get { return _context.K2Arr1; }
    }

    int[] IIntArrayPair.K2Arr2
    {
        get { return _context.K2Arr2; }
    }

    public KeyedArrayView(ServerContext context, MacroscopServiceInstaller serviceInstaller) : base(context, serviceInstaller)
    {
        if (context == null)
        {
            throw new ArgumentNullException("");
        }
        _context = context;
    }
}
