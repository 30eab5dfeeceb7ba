/*
 * Holds face indexes by person id and looks up a matching person against a threshold.
 */
using System;
using FaceRecognition.Common;

public interface IFaceIndexStorage
{
    void AddIndex(IFaceIndex index, Guid personId);
    void RemovePerson(Guid personId);
    bool TryFindMatch(IFaceIndex index, double threshold, out Guid personId);
}
