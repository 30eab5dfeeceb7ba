/*
 * Answers the unauthenticated "cameras" request by taking the camera list from
 * XmlCamerasDevicesPreparer and serializing it to the response stream as indented UTF-8 XML with
 * CRLF line breaks. Once the document is written, it closes the output stream and then the
 * response.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.Config;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

[RawRequestProcessorRegInfo(NeedAuth = false, RequestName = "cameras", RequestProcessorType = typeof(CamerasRequestProcessor))]
class CamerasRequestProcessor : RequestProcessorBase {
    public CamerasRequestProcessor() {
    }

    public override void ProcessRequest() {
        // The namespace passed here becomes the default namespace for XmlCameras elements that
        // declare none of their own.
        var xmlSerializer = new XmlSerializer(typeof(XmlCameras), "http://www.video-vendor.example");
        var cameras = XmlCamerasDevicesPreparer.GetCamerasDevices();
        var settings = new XmlWriterSettings {Indent = true, IndentChars = "  ", NewLineChars = "\r\n", Encoding = Encoding.UTF8};
        var writer = XmlWriter.Create(HttpResponse.OutputStream, settings);
        xmlSerializer.Serialize(writer, cameras);

        HttpResponse.OutputStream.Close();
        HttpResponse.Close();
    }
}
