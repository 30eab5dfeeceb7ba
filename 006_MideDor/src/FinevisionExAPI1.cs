using System;
using System.Runtime.InteropServices;

/// <summary>
/// Делегат обработчика видеопотока
/// </summary>
/// <param name="buff">Буфер с кадром</param>
/// <param name="extMedia">Параметры кадра</param>
/// <param name="gd">Уникальный идентификатор устройства</param>
/// <param name="numb">Длина буфера</param>
public delegate void MediaFrameCallback(byte[] buff, MediaInfo extMedia, Guid gd, ref long numb);
