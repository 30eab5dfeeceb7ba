/*
 * Reads and writes an IO board's digital ports over SNMP, through one session opened on the
 * board's host with separate read and write communities. Each read fetches all of the board's
 * output or input OIDs at once, then lets the board turn each raw integer into a port state. Ports
 * are numbered by their position in the returned dictionary, so writes and reads share that order.
 * Dispose closes the session.
 */
using Gardalor.IpDevices.IO;
using MideDor.DevCon.BELRAVIO.Models.BELRAVIO_ERD.IO.Snmp.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

internal class DigitalIoAdapter : AlarmControllerBase, IDisposable
{
    private readonly IoBoard ioBoard;
    private readonly SnmpSession snmpSession;
    public DigitalIoAdapter(IoBoard board, string readCommunity, int port, string writeCommunity)
    {
        ioBoard = board;
        snmpSession = new SnmpSession(board.Host, readCommunity, port, writeCommunity);
    }
    public override void SetOutputState(int outputIndex, int state)
    {
        // With no output OIDs configured, the call returns without any SNMP traffic.
        if (ioBoard.OutputOids == null
            || ioBoard.OutputOids.Length == 0)
        {
            return;
        }
        Dictionary<SnmpOid, SnmpVariable> variables =
            snmpSession.GetValues(ioBoard.OutputOids);
        // outputIndex is the position in the fetched dictionary's enumeration, the same numbering
        // GetOutputsStates gives its ports; an index outside that range makes ElementAt throw.
        SnmpOid oid = variables.ElementAt(outputIndex).Key;
        IntegerTypeWrapper value = ioBoard.ConvertOutputValue(oid, state);
        snmpSession.SetValue(oid, value);
    }
    public override System.Collections.Generic.List<DigitalPort> GetOutputsStates()
    {
        Dictionary<SnmpOid, SnmpVariable> variables =
            snmpSession.GetValues(ioBoard.OutputOids);
        System.Collections.Generic.List<DigitalPort> ports = new System.Collections.Generic.List<DigitalPort>();
        int index = 0;
        foreach (SnmpVariable variable in variables.Values)
        {
            // Every returned variable must be an IntegerTypeWrapper, or this cast throws.
            IntegerTypeWrapper value = (IntegerTypeWrapper)variable;
            int state = ioBoard.ConvertOutputValue(value);
            DigitalPort port = new DigitalPort(index, state);
            ports.Add(port);
            index += 1;
        }

        return ports;
    }
    public string GetInputsAsString()
    {
        Dictionary<SnmpOid, SnmpVariable> variables =
            snmpSession.GetValues(ioBoard.InputOids);
        StringBuilder builder = new StringBuilder();
        foreach (SnmpVariable variable in variables.Values)
        {
            IntegerTypeWrapper value = (IntegerTypeWrapper)variable;
            int state = ioBoard.ConvertInputValue(value);
            // States are appended with no separator, so inputs reading 1, 0, 1 give "101".
            builder.Append(state);
        }

        return builder.ToString();
    }
    public int[] GetInputStates()
    {
        Dictionary<SnmpOid, SnmpVariable> variables =
            snmpSession.GetValues(ioBoard.InputOids);
        System.Collections.Generic.List<int> states = new System.Collections.Generic.List<int>();
        foreach (SnmpVariable variable in variables.Values)
        {
            IntegerTypeWrapper value = (IntegerTypeWrapper)variable;
            int state = ioBoard.ConvertInputValue(value);
            states.Add(state);
        }

        return states.ToArray();
    }

    public void Dispose()
    {
        snmpSession.Dispose();
    }
}
