/// <summary>
/// The file links an IUnmanagedBufferMap keeps by buffer; written from its callers, which name it only.
/// </summary>
internal class FileLink
{
}
