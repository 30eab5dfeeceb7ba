/*
 * Alarm-input sub stream whose Modbus unit identifier and IO counts come from
 * ModbusDeviceInfoReader, which queries the device's web pages with this stream's connection
 * parameters. All other behaviour is inherited.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Modbus;

namespace MideDor.DevCon.ICP_DAS.IO
{
    public class ICPAlarmSubStream : ModbusAlarmInputSubStream
    {
        public ICPAlarmSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
        {
        }

        protected override ModbusDeviceInfo GetModbusDeviceInfomation()
        {
            return ModbusDeviceInfoReader.GetModbusDeviceInformation(ConParams);
        }
    }
}
