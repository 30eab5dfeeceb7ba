/*
 * Supplies a System.IO.Stream through a single GetStream call, with no parameters.
 */
using System.Net.Sockets;
using Basic.Parsing.TransportLevel;
using System.IO;
using Basic.Utils;
using Gardalor.IpDevices;
using Basic.Parsing.TransportLevel.Program;
using Basic.Data;

namespace Basic
{
    public interface IStreamProvider
    {
        System.IO.Stream GetStream();
    }
}
