/*
 * Identifies a folder by an archive media description and a folder guid, and reports its
 * serialized size.
 */
using System;

/// <summary>
/// Структура описывает необходимую информацию для идентификации и работы с файлом
/// </summary>
internal struct FolderKey
{
    public readonly ArchiveMediaDescriptionKey Description;
    public readonly Guid FolderId;

    public FolderKey(ArchiveMediaDescriptionKey description, Guid folderId)
    {
        Description = description;
        FolderId = folderId;
    }

    /// <summary>
    /// Serialization header plus the description's fixed size plus 16 bytes for the Guid.
    /// </summary>
    public int ByteSize => SerializationHelper.GetHeaderSize() + ArchiveMediaDescriptionKey.SerializedSize + 16;

    public bool Equals(object obj)
    {
        if (!(obj is FolderKey))
            return false;

        var newObj = (FolderKey)obj;
        return Description.Equals(newObj.Description) && FolderId.Equals(newObj.FolderId);
    }
}
