/*
 * Delegate for thread work that receives a ThreadArgs argument.
 */
using Gardalor.Util;

public delegate void ThreadWorkHandler(ThreadArgs threadArgs);
