/// <summary>
/// Declares three ways to get a Document: a default one, one by name and one by path, each taking
/// the same byte pool and memory manager.
/// </summary>
internal interface IDocumentResolver
{
  Document Resolve(IReferencedBytesPool pool, Gardalor.IBytesMemoryManager memoryManager);
  Document ResolveByName(IReferencedBytesPool pool, Gardalor.IBytesMemoryManager memoryManager, string name);
  Document ResolveByPath(IReferencedBytesPool pool, Gardalor.IBytesMemoryManager memoryManager, string path);
}
