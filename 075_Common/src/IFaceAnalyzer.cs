/*
 * Declares a disposable analyzer that finds tracked faces in a raw frame and builds a face index
 * from a pattern.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis;
using FaceRecognition.Common;

public interface IFaceAnalyzer : IDisposable
{
    List<TrackedFace> DetectFaces(DateTime timestamp, byte[] frame, int width, int height, int stride);
    IFaceIndex CreateIndex(FacePattern pattern);

    VAPixelFormat GetPixelFormat();

    bool IsReady { get; }

    bool IsFaceCountLimited { get; }
}
