/*
 * Finds cameras on the local network by broadcasting a fixed UDP discovery packet and recognising
 * their replies. OnSearchStarting creates the UDP client on port 63096, and SendPayload broadcasts
 * to that same port. ParseResponse turns each reply into device information, or null when it is
 * not a match. The base finder drives these steps in its own order.
 */
using System;
using System.Net;
using System.Net.Sockets;

using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

internal class MelradexDeviceFinder : UdpDeviceFinderBase
{   
   public override string GetName()
   {
      return "Melradex_DeviceFinder";
   }

   protected override void OnSearchStarting()
   {
      // The client must exist before SendPayload runs, because that method sends through
      // udpClient.
      udpClient = UdpClientFactory.Create(null, 63096, false, true, false, true);
   }

   protected override DeviceInformation ParseResponse(IPEndPoint ipEndPoint, byte[] buffer)
   {
      DeviceInformation di = null;
      IPAddress ipAdd = ipEndPoint.Address;

      // The whole buffer is decoded as UTF-8 text so it can be searched with a regex.
      var res = System.Text.Encoding.UTF8.GetString(buffer);

      // A reply counts only if it contains "STC-IPM" followed by at least one digit anywhere in
      // the text; Value is empty when nothing matches.
      var match = Regex.Match(res, "STC-IPM\\d+").Value;

      if (!String.IsNullOrEmpty(match))
      {
         // The IP address comes from the sender's endpoint, not from the reply text; brand and
         // model are fixed strings.
         di = new DeviceInformation { BrandName = "Melradex", ModelName = "Opti Series", IpAddress = ipAdd.ToString() };
      }

      // Stays null for replies that do not match.
      return di;
   }
       
   protected override byte[] SearchPayload { get
   {
    // Exposes the same static bytes that SendPayload broadcasts.
    return discoveryPayload;
   } }

   protected override string ServiceName { get
   {
      return @"Ошибка при поиске устройств с помощью Melradex DeviceFinder        {0CAB70D5-E7EC-4058-8FAA-2A6E4E65C8A6}";
   } }

   protected override void SendPayload(byte[] payload)
   {
      // Broadcasts the static discoveryPayload to port 63096, whatever array is passed in.
      udpClient.Send(discoveryPayload, discoveryPayload.Length, new IPEndPoint(IPAddress.Broadcast, 63096));
   }

   /// <summary>
   /// Fixed 30-byte request, sent unchanged with every search.
   /// </summary>
   static private readonly byte[] discoveryPayload = new byte[] 
                                               {
                                                  84,
                                                  86,
                                                  83,
                                                  83,
                                                  67,
                                                  0, 
                                                  0, 
                                                  0, 
                                                  1, 
                                                  10,
                                                  1, 
                                                  0, 
                                                  18,
                                                  52,
                                                  0, 
                                                  0,
                                                  0,
                                                  0,
                                                  255, 
                                                  255, 
                                                  255, 
                                                  255, 
                                                  255, 
                                                  255, 
                                                  0, 
                                                  0, 
                                                  0, 
                                                  0, 
                                                  0,
                                                  0
                                               };
}
