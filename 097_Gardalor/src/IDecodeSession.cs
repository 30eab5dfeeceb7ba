using System;

/// <summary>
/// A channel's decoding session as the DXVA balancer hands it out (DxvaBalancer.CreateChannel): a hardware session
/// (DxvaChannel) or a plain one that never decodes on the GPU (EventSubscription); its owner disposes it.
/// </summary>
public interface IDecodeSession : IDisposable
{
}
