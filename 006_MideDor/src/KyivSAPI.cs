using System;

/// <summary>
/// Делегат обработчика видеопотока
/// </summary>
/// <param name="buff">Буфер с кадром</param>
/// <param name="gd">Уникальный идентификатор устройства</param>
/// <param name="numb">Длина буфера</param>
public delegate void FrameCallback(byte[] buff, Guid gd, ref long numb);
