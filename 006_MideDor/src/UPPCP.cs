/*
 * Defines an SNMP v2c entity with one base OID, one polled OID and one extra OID. Reads collapse
 * to 0 or 1, while writes pass integers through unchanged.
 */
using Gardalor.IpDevices.Discovery;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.Types;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

internal class ErdV2cProfile : SnmpEntityBase
{
	public ErdV2cProfile()
	{
		this.Oid = new ObjectIdentifier("1.3.6.1.4.1.40418.2.6");
		this.Version = ProtocolVersionCode.V2C;
		this.ObjectIds = new ObjectIdentifier[]
		{
			new ObjectIdentifier("1.3.6.1.4.1.40418.2.6.2.1.1.3")
		};
		this.ExtraObjectIds = new ObjectIdentifier[]
		{
			new ObjectIdentifier("1.3.6.1.4.1.40418.2.6.2.2.1.3")
		};
	}

	public override int ResolveInteger(IntegerTypeWrapper getResults)
	{
		// Only a raw 1 reads as 1; any other value reads as 0.
		if (getResults.Value != 1)
		{
			return 0;
		}
		return 1;
	}

	public override IntegerTypeWrapper CreateIntegerValue(ObjectIdentifier componentOid, int value)
	{
		// The component OID is ignored, so every OID gets the value as given.
		return new IntegerTypeWrapper(value);
	}
}
