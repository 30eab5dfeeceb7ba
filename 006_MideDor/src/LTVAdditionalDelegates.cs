/*
 * Callback signatures for received frame buffers tagged with a Guid, optionally carrying media
 * parameters or a descriptor.
 */
using System;

public delegate void FrameReceivedHandler(byte[] buff, Guid gd, ref long numb);

public delegate void ExtendedFrameReceivedHandler(byte[] buff, ExtractMediaParameters extMedia, Guid gd, ref long numb);

public delegate void DescriptorFrameReceivedHandler(byte[] buff, ExtendedMediaDescriptor extMedia, Guid gd, ref long numb);
