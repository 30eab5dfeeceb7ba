/*
 * Holds the loaded indexes together with a dictionary of per-file associations.
 * FileAssociationPair records which indexes a file belongs to, as at most two index GUIDs taken
 * from each index's Folder.First.
 */
using Gardalor.NewArchive;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Archive;

class LoadedIndexes{
    public readonly FileInitializerDictionary<FileAssociationPair> Initializers;
    public readonly List<ArchiveIndex> Indexes;

    public LoadedIndexes(FileInitializerDictionary<FileAssociationPair> initializers, List<ArchiveIndex> indexes){
        Initializers = initializers;
        Indexes = indexes;
    }

    /// <summary>
    /// Searches the list linearly for the first index whose Folder.First equals the GUID, and
    /// throws ArchiveInternalException when none matches.
    /// </summary>
    public ArchiveIndex FindEntryByGuid(Guid guid){
        foreach(ArchiveIndex info in Indexes){
            if(info.Folder.First.Equals(guid)){
                return info;
            }
        }
        throw new ArchiveInternalException("Не нашли индекс с заданным GUID");
    }
}

/// <summary>
/// Guid.Empty marks an unused slot, so Count and enumeration report only filled slots. Because this
/// is a struct, changes made through a copy do not reach the stored value.
/// </summary>
internal struct FileAssociationPair : IEnumerable<Guid>{
    Guid _firstId;
    public int Count{
        get{
            int count = 0;
            if(!_firstId.Equals(Guid.Empty)){
                ++count;
            }
            if(!_secondId.Equals(Guid.Empty)){
                ++count;
            }
            return count;
    	}
    }
    Guid _secondId;

    public Guid FirstId{
        get{
            return _firstId;
        }
    }
 
    public IEnumerator<Guid> GetEnumerator(){
        if(!_firstId.Equals(Guid.Empty)){
            yield return _firstId;
        }
        if(!_secondId.Equals(Guid.Empty)){
            yield return _secondId;
        } 
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){
        return GetEnumerator();
    }

    public bool ContainsAssociation(ArchiveIndex index){
        return _firstId.Equals(index.Folder.First) || _secondId.Equals(index.Folder.First);
    }

    /// <summary>
    /// Removing the first slot moves the second GUID into it, so a single remaining association
    /// always sits in the first slot.
    /// </summary>
    public void RemoveAssociation(ArchiveIndex index){
        if(_firstId.Equals(index.Folder.First)){
            _firstId = _secondId;
            _secondId = Guid.Empty;
        }else if(_secondId.Equals(index.Folder.First)){
            _secondId = Guid.Empty;
        }
    }

    /// <summary>
    /// Fills the first free slot and throws on a third association. Duplicates are not checked, so
    /// the same GUID can fill both slots.
    /// </summary>
    public void AddAssociation(ArchiveIndex index){
        if(_firstId.Equals(Guid.Empty)){
            _firstId = index.Folder.First;
        }else if(_secondId.Equals(Guid.Empty)){
            _secondId = index.Folder.First;
        }else{
            throw new ArchiveInternalException("Попытка добавить ассоциацию к файлу третьего индекса");
        }
    }
}
