/*
 * Sends SNMP get-next, get-bulk and set requests over one connected UDP socket and returns results
 * as OID-to-value dictionaries. Every request passes through SendRequest, which encodes, sends and
 * decodes under a lock, then checks the request id. On v1, reads issue one get-next per OID; other
 * versions page through get-bulk replies and keep only entries matching the requested OIDs.
 */
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

public class SnmpClient : IDisposable
{
	/// <summary>
	/// Every reply reuses this buffer, so it is written and decoded only inside the UdpLock
	/// section.
	/// </summary>
	private readonly byte[] UDPBuffer = new byte[2048];
	private readonly UdpClient UDPClient;
	private readonly ProtocolVersionCode Version;
	private readonly string CommunityName;
	private readonly object UdpLock = new object();

	public SnmpClient(ProtocolVersionCode version, 
		string ipAddress, 
		int port,
		string community)
	{
		Version = version;
		IPEndPoint ipendpoint = new IPEndPoint(IPAddress.Parse(ipAddress),port);
		UDPClient = SocketFactory2.CreateUdpClient(null, null, false, true, false, false);
		// Connecting fixes the remote endpoint, so later sends need no address.
		UDPClient.Connect(ipendpoint);
		CommunityName = community;
	}
	
	public ObjectIdentifier GetFirstOid(ObjectIdentifier oid)
	{
		Dictionary<ObjectIdentifier, SnmpObject> resoult = 
			GetV1(new ObjectIdentifier[] {oid});
		
		// Returns the OID the agent reports after the given one, not the given one itself. An
		// empty reply makes ElementAt throw.
		return resoult.ElementAt(0).Key;
	}

	public Dictionary<ObjectIdentifier, SnmpObject> GetOid(ObjectIdentifier[] oids)
	{
		Dictionary<ObjectIdentifier, SnmpObject> result;
		if (Version == ProtocolVersionCode.V1)
			result = GetV1(oids);
		else
			result = GetBulkV2C(oids, 0, 10);
		
		return result;
	}
	
	public void Set(ObjectIdentifier oid, SnmpObject value)
	{
		Dictionary<ObjectIdentifier, SnmpObject> dic = new Dictionary<ObjectIdentifier, SnmpObject>()
		{{oid,value}};
		
		int requestId = RandomSource.GetRandom();
		
		SnmpSetRequest request = 
			new SnmpSetRequest(
				Version,
				CommunityName,
				requestId,
				dic);
		// The reply is discarded, but SendRequest still throws if its request id differs.
		SendRequest(request);
	}
	
	public void Dispose()
	{
		UDPClient.Close();
	}

	private static Dictionary<ObjectIdentifier, SnmpObject> FilterObjectCollection(ObjectIdentifier[] oids,
	                                                                             Dictionary<ObjectIdentifier, SnmpObject> source)
	{
		Dictionary<ObjectIdentifier, SnmpObject> result = new Dictionary<ObjectIdentifier, SnmpObject>();
		
		foreach (KeyValuePair<ObjectIdentifier, SnmpObject> objId in source)
			foreach (ObjectIdentifier searchId in oids)
			{
				ObjectIdentifier trimId = objId.Key;
				// A key that matches more than one requested OID makes Add throw
				// ArgumentException.
				if (trimId.IsPrefixOf(searchId))
					result.Add(trimId, objId.Value);
			}
		return result;
	}
	
	private Dictionary<ObjectIdentifier, SnmpObject> GetV1(params ObjectIdentifier[] oid)
	{
		Dictionary<ObjectIdentifier, SnmpObject> result = new Dictionary<ObjectIdentifier, SnmpObject>();
		foreach (ObjectIdentifier oidItem in oid)
		{
			int requestId = RandomSource.GetRandom();
			SnmpGetNextRequest request = new SnmpGetNextRequest(Version,CommunityName,requestId,
			                                                        new ObjectIdentifier[]{oidItem});
			SnmpResponse response = SendRequest(request);
			
			Dictionary<ObjectIdentifier, SnmpObject> varbinds = response.GetVarbinds();
			
			// Only the first varbind is kept. Two requested OIDs that lead to the same next OID
			// make Add throw.
			ObjectIdentifier key = varbinds.ElementAt(0).Key;
			SnmpObject value = varbinds.ElementAt(0).Value;
			result.Add(key, value);
		}
		return result;
	}
	
	private Dictionary<ObjectIdentifier, SnmpObject> GetBulkV2C(ObjectIdentifier[] oids, int nonRepeaters, int bulkSize)
	{
		Dictionary<ObjectIdentifier, SnmpObject> result =
			new Dictionary<ObjectIdentifier, SnmpObject>();
		ObjectIdentifier[] requestOids = oids;
		
		while (true)
		{
			int requestId = RandomSource.GetRandom();
			SnmpGetBulkRequest walk = new SnmpGetBulkRequest(Version, CommunityName, requestId,
			                               nonRepeaters, bulkSize,
			                               requestOids);
			
			SnmpResponse response = this.SendRequest(walk);
			
			Dictionary<ObjectIdentifier, SnmpObject> filtredResult = 
				FilterObjectCollection(oids, response.GetVarbinds());
			
			foreach (KeyValuePair<ObjectIdentifier, SnmpObject> coolection in filtredResult)
				result.Add(coolection.Key,
				           coolection.Value);
			
			// Fewer than bulkSize matches ends the walk. With bulkSize 10, a page of 10 matches
			// continues and a page of 4 returns.
			if (filtredResult.Count < bulkSize)
				return result;
			
			// The next page starts from the greatest matching OID as a single OID, while filtering
			// keeps using the original list.
			ObjectIdentifier lastOid = filtredResult.Keys.Max();
			requestOids = new ObjectIdentifier[] {lastOid};
		}
	}

	private SnmpResponse SendRequest(SnmpPdu packet)
	{
		byte[] bytes = packet.Encode();
		SnmpResponse packet2 = new SnmpResponse();
		lock (UdpLock)
		{
			UdpSender.Send(UDPClient, bytes, bytes.Length);
			SocketReader.Receive(UDPClient, UDPBuffer);
			packet2.Decode(UDPBuffer, 0);
		}
		
		// A reply carrying any other request id throws ProtocolViolationException.
		if (packet2.GetRequestId() != packet.GetRequestId())
			throw new ProtocolViolationException(
				"Request id of response is not same as request id of request.");

		return packet2;
		
	}
}
