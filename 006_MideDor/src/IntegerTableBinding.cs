/*
 * Drives digital outputs and reads input states over SNMP for one entity, using a client built
 * once in the constructor and released by Dispose. SetOutput writes an integer to one of the
 * entity's extra object IDs, and _GetInputState joins the resolved values of its main object IDs
 * into one string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class IntegerTableBinding : DigitalOutputsControllerBase, IDisposable
{
	private readonly SnmpEntityBase _Entity;
	private readonly SnmpClient _Client;

	public IntegerTableBinding(SnmpEntityBase entity, string ip, int port, string user)
	{
		_Entity = entity;
		_Client = new SnmpClient(entity.Version, ip, port, user);
	}

	public override void SetOutput(int o, int v)
	{
		if (_Entity.ExtraObjectIds == null
		 || _Entity.ExtraObjectIds.Length == 0)
		{
			// Запрет записи триггера.
			return;
		}
		// Only the keys of this result are used, to pick the object ID to write.
		Dictionary<ObjectIdentifier, SnmpValue> gs = _Client.Get(_Entity.ExtraObjectIds);
		// ElementAt throws if o is outside the count of returned entries.
		var gsi             = gs.ElementAt(o);
		var triggerOuT      = gsi.Key;
		IntegerTypeWrapper snmpTypeWrapper = _Entity.CreateIntegerValue(triggerOuT, v);
		_Client.Set(triggerOuT, snmpTypeWrapper);
	}

	public string _GetInputState()
	{
		Dictionary<ObjectIdentifier, SnmpValue> gs = _Client.Get(_Entity.ObjectIds);
		var ini      = new StringBuilder();
		var gsValues = gs.Values;
		// The foreach cast throws if any returned value is not an IntegerTypeWrapper.
		foreach (IntegerTypeWrapper i in gsValues)
		{
			var res = _Entity.ResolveInteger(i);
			ini.Append(res);
		}
		return ini.ToString();
	}

	public void Dispose()
	{
		_Client.Dispose();
	}
}
