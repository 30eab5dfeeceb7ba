/*
 * Declares three ways to obtain a text channel over a network client and memory manager: unnamed,
 * created with a name, or opened by name.
 */
using Gardalor;

internal interface ITextChannelFactory
{
    ITextChannel CreateTextChannel(INetworkClient netClient, IBytesMemoryManager memoryManager);

    ITextChannel CreateNamedTextChannel(INetworkClient netClient, IBytesMemoryManager memoryManager, string name);

    ITextChannel OpenTextChannel(INetworkClient netClient, IBytesMemoryManager memoryManager, string name);
}
