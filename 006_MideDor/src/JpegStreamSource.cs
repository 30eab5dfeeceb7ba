/*
 * Reads an HTTP response as a series of bodies and passes each JPEG body downstream as a raw MJPEG
 * frame. PlaybackLoop takes bodies from a HeaderedBodyReader over the base class's responseStream
 * until cancellation, and ProcessFrameData wraps each valid body and pushes it.
 */
using System.Threading;
using Basic.Device.CameraService;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

	public abstract class JpegStreamSource:HttpStreamSourceBase4{
public JpegStreamSource(ConnectionParameters conParams,SubStreamParameters subParams):base(conParams,subParams){

				}
protected override void PlaybackLoop(CancellationToken cancellationToken){
				var parser=new HeaderedBodyReader(responseStream);

				while(!cancellationToken.IsCancellationRequested){
					byte[] frameData=parser.TakeFrame();
					// A null body ends playback with SubStreamException. Cancellation is checked
					// only between frames.
					if(frameData==null){
						throw new SubStreamException("Парсер возвратил пустой массив.");
						}
						ProcessFrameData(frameData);
						}
						}

		private void ProcessFrameData(byte[] frameData){
				// Empty bodies are dropped without error.
				if(frameData==null||frameData.Length==0){
					return;
					}
					// Bodies that do not open with these two bytes are skipped and do not stop the
					// stream.
					if(frameData.Length>=2&&frameData[0]==0xFF&&frameData[1]==0xD8){//маркер начала JPEG
						RawMJPEGFrame frame=new RawMJPEGFrame();
						FrameProviderBase3.PublishRawFrame(frame);
				frame.UndecodedRefData=ReferencedBytesFactory.CreateReferencedBytesFrom(frameData);
				PushFrame(frame);
				}
				}
				}
