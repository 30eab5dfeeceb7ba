using System.IO;
using System.Runtime.Serialization;
using System.Text;
using SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter;
using Xunit;

namespace Backend.Tests
{
    // Issue 46 (024): the access-control server's CAN converter entities. A network converter as the server sends it
    // (its address a USB converter's, its gateway the framework's IPAddress fields) reads through the first-commit
    // contracts: the address kind is the converter file's UsbCanConverterAddress and the gateway the proxy's
    // IPAddress contract (renamed apart from the framework's class, its wire name kept).
    public class Access10Tests
    {
        private const string Ns = "http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Driver.CanDriversViaUsbConverter";

        [Fact]
        public void LanConverterFromServerReadsAddressAndGateway()
        {
            var xml = "<LanCanConverter xmlns=\"" + Ns + "\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">" +
                      "<Address><Tag>Usb</Tag><UsbCanConverterAddress><Channel>2</Channel>" +
                      "<SerialNumber>A5-0042</SerialNumber></UsbCanConverterAddress></Address>" +
                      "<ControllerPort>7000</ControllerPort>" +
                      "<Gateway xmlns:n=\"http://schemas.datacontract.org/2004/07/System.Net\">" +
                      "<n:m_Address>167880896</n:m_Address><n:m_Family>InterNetwork</n:m_Family>" +
                      "<n:m_HashCode>0</n:m_HashCode><n:m_Numbers i:nil=\"true\"/><n:m_ScopeId>0</n:m_ScopeId></Gateway>" +
                      "</LanCanConverter>";

            var serializer = new DataContractSerializer(typeof(LanCanConverter));
            LanCanConverter converter;
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                converter = (LanCanConverter)serializer.ReadObject(stream);

            Assert.Equal(CanConverterAddress.TagEnum.Usb, converter.Address.Tag);
            Assert.Equal("A5-0042", converter.Address.UsbCanConverterAddress.SerialNumber);
            Assert.Equal(2, converter.Address.UsbCanConverterAddress.Channel);
            Assert.Equal(7000, converter.ControllerPort);
            Assert.Equal(167880896L, converter.Gateway.m_Address);
            Assert.Equal(System.Net.Sockets.AddressFamily.InterNetwork, converter.Gateway.m_Family);
        }
    }
}
