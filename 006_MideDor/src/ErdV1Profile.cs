/*
 * Holds SNMP v1 entity settings: a base OID, five polled OIDs and two extra OIDs. It also maps raw
 * integers to 0 or 1 when reading, and back when writing.
 */
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.Types;

internal class ErdV1Profile : SnmpEntityBase
{
	public ErdV1Profile()
	{
		this.Oid = new ObjectIdentifier("1.3.6.1.4.1.40418.2.2");
		this.Version = ProtocolVersionCode.V1;
		this.ObjectIds = new ObjectIdentifier[]
		{
			new ObjectIdentifier("1.3.6.1.4.1.40418.2.2.3.1"),
			new ObjectIdentifier("1.3.6.1.4.1.40418.2.2.3.3"),
			new ObjectIdentifier("1.3.6.1.4.1.40418.2.2.3.4"),
			new ObjectIdentifier("1.3.6.1.4.1.40418.2.2.3.5"),
			new ObjectIdentifier("1.3.6.1.4.1.40418.2.2.3.6")
		};
		this.ExtraObjectIds = new ObjectIdentifier[]
		{
			new ObjectIdentifier("1.3.6.1.4.1.40418.2.2.2.1"),
			new ObjectIdentifier("1.3.6.1.4.1.40418.2.2.2.3")
		};
	}

	/// <summary>
	/// Only a raw 2 reads as 1; 0, 1, 3 or any other value reads as 0.
	/// </summary>
	public override int ResolveInteger(IntegerTypeWrapper getResults)
	{
		if (getResults.Value != 2)
		{
			return 0;
		}
		return 1;
	}

	public override IntegerTypeWrapper CreateIntegerValue(ObjectIdentifier oid, int value)
	{
		int num;
		// When IsPrefixOf holds for oid against the first extra OID, the value is written
		// unchanged.
		if (oid.IsPrefixOf(this.ExtraObjectIds[0]))
		{
			num = value;
		}
		else
		{
			// Other OIDs get an inverted flag: value 1 is written as 0, and 0 or any other value
			// as 1.
			num = ((value != 1) ? 1 : 0);
		}
		return new IntegerTypeWrapper(num);
	}
}
