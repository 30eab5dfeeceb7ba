/*
 * Declares two document-access contracts with the same pair of calls: a loader that takes the
 * session as an argument, and a disposable session that acts on itself. OpenDocument turns a path
 * into a DocumentHandle, and ExecuteRequest runs a query against a handle.
 */
using System.Collections.ObjectModel;

internal interface IDocumentLoader
{
  DocumentQueryResult ExecuteRequest(IDocumentSession session, DocumentHandle document, ReadOnlyCollection<QueryArgument> arguments, Gardalor.IBytesMemoryManager memoryManager);
  DocumentHandle OpenDocument(IDocumentSession session, string path, Gardalor.IBytesMemoryManager memoryManager);
}
internal interface IDocumentSession : System.IDisposable
{
  /// <summary>
  /// The arguments come as a ReadOnlyCollection, which offers no add or remove through this
  /// wrapper.
  /// </summary>
  DocumentQueryResult ExecuteRequest(DocumentHandle document, System.Collections.ObjectModel.ReadOnlyCollection<QueryArgument> arguments, Gardalor.IBytesMemoryManager memoryManager);
  DocumentHandle OpenDocument(string path, Gardalor.IBytesMemoryManager memoryManager);
}
