using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;

	public class Mpeg4FrameParser9{
protected IBytesMemoryManager memoryManager;

				public delegate void FrameReceivedHandler(RawMPEG4Frame frame);
				public FrameReceivedHandler FrameReceived;

			protected byte[] codecConfig;


			protected RawFrame[] frameBuffer;


			protected long frameTimeBase;


			protected long timeOffset;


			protected long lastTime;


			protected long govCounter;


			protected byte[] visualObjectSequence;


			protected byte[] visualObject;


			protected byte[] videoObjectLayer;


			protected bool awaitingIFrame=true;

				/// <summary>
				/// Holds the packets of the frame being built, in arrival order.
				/// </summary>
				protected List<ByteSearch.ByteSegment> pendingPackets=new List<ByteSearch.ByteSegment>();






			public Mpeg4FrameParser9(){
				memoryManager=PluginHostHolder.Host.CreateBytesMemoryManager(16777216L,524288);
				frameBuffer=new RawFrame[512];

			}
	public virtual void ResetState(){
				awaitingIFrame=true;
				visualObjectSequence=null;
				visualObject=null;
				videoObjectLayer=null;
				codecConfig=null;
				pendingPackets.Clear();
}
		/// <summary>
		/// The order is the 0xb0 header, then the 0xb5 header, then the VOL. ParseMpeg4Frame calls
		/// this only after checking that all three are non-null and non-empty.
		/// </summary>
		private void BuildCodecConfig(){
				codecConfig=new byte[visualObjectSequence.Length+visualObject.Length+videoObjectLayer.Length];
				Buffer.BlockCopy(visualObjectSequence,0,codecConfig,0,visualObjectSequence.Length);
				Buffer.BlockCopy(visualObject,0,codecConfig,visualObjectSequence.Length,visualObject.Length);
				Buffer.BlockCopy(videoObjectLayer,0,codecConfig,visualObjectSequence.Length+visualObject.Length,videoObjectLayer.Length);
}
		/// <summary>
		/// With withCodecConfig set, the output is codecConfig followed by every pending packet in
		/// arrival order.
		/// Example: a 30-byte config and packets of 10 and 500 bytes give a 540-byte array.
		/// </summary>
		private IReferencedBytes CollectPacketData(bool withCodecConfig){
				int count=0;
				if(withCodecConfig){
					count+=codecConfig.Length;
				}
				foreach(ByteSearch.ByteSegment item in pendingPackets){
					count=count+item.Count;
					}
				byte[] frameData=null;
				frameData=new byte[count];
				int destinationIndex=0;
				if(withCodecConfig){
					Buffer.BlockCopy(codecConfig,0,frameData,destinationIndex,codecConfig.Length);
					destinationIndex+=codecConfig.Length;
					}
				foreach(ByteSearch.ByteSegment item in pendingPackets){
					Buffer.BlockCopy(item.Data,item.Offset,frameData,destinationIndex,item.Count);
					destinationIndex=destinationIndex+item.Count;
					}
				return memoryManager.CreateReferencedBytesFrom(frameData);
				}
		public void PushData(byte[] data,int index,int count,Guid dataTypeUid,ref long bytesCount){
				RawMPEG4Frame frame=ParseMpeg4Frame(data,index,count,dataTypeUid,ref bytesCount);
				if(frame!=null){
					// FrameReceived needs a subscriber before data is pushed, because Invoke on a
					// null delegate throws NullReferenceException.
					FrameReceived.Invoke(frame);
					}
}
		protected RawMPEG4Frame ParseMpeg4Frame(byte[] data,int index,int count,Guid dataTypeUid,ref long bytesCount){
				RawMPEG4Frame frame=null;
				// Rejects null data, packets too short to hold a start code and its type byte, and
				// a count that runs past the end of the array.
				if(data==null||count<4||data.Length-index<count){
					return frame;
					}
				// Byte 3 is the start-code value that follows the 00 00 01 prefix.
				int headerType=data[index+3];
				if(headerType!=0xb0//SequenceHeader
				&&headerType!=0xb5//UserData
				&&(headerType<0x20||headerType>0x2f)//VOL
				){
					//ничего не делаем
					}else{
						// Each header is compared with its cached copy and replaced only when it
						// differs, so repeated identical headers never rebuild the config.
						bool isHeaderNew=false;
						if(headerType==0xb0){//SequenceHeader
							if(!ByteSearch.RangeEquals(visualObjectSequence,0,visualObjectSequence==null?0:visualObjectSequence.Length,
							data,index,count)){
								visualObjectSequence=new byte[count];
								Array.Copy(data,index,visualObjectSequence,0,count);
								isHeaderNew=true;
								}
							}else if(headerType==0xb5){//UserData
								if(!ByteSearch.RangeEquals(visualObject,0,visualObject==null?0:visualObject.Length,
								data,index,count)){
									visualObject=new byte[count];
									Array.Copy(data,index,visualObject,0,count);
									isHeaderNew=true;
									}
								}else//VOL 
								if(!ByteSearch.RangeEquals(videoObjectLayer,0,videoObjectLayer==null?0:videoObjectLayer.Length,
									data,index,count)){
										videoObjectLayer=new byte[count];
										Array.Copy(data,index,videoObjectLayer,0,count);
										isHeaderNew=true;
										}
										if(isHeaderNew&&visualObjectSequence!=null&&visualObject!=null&&videoObjectLayer!=null&&visualObjectSequence.Length!=0&&visualObject.Length!=0&&videoObjectLayer.Length!=0){
											BuildCodecConfig();
											}
											// Header packets never enter pendingPackets; they
											// reach frames only through codecConfig.
											return frame;
											}
											if(codecConfig==null){
												return frame;
												}
												// The packet is queued before the VOP check, so the
												// frame data is the VOP itself plus any earlier
												// non-header packets, such as a GOV header.
												pendingPackets.Add(new ByteSearch.ByteSegment(data,index,count));
												if(headerType==0xb6){//VOP
													// A VOP too short to carry its type byte stays
													// queued and becomes part of the next frame.
													if(count<5)
														{
														return frame;
														}
													//тип кадра
													int frameType=(data[index+4]>>6)&0x3;

													try{
													switch(frameType){
														case 1://P
															if(!awaitingIFrame){
																var framePFrame=new RawMPEG4PFrame();
																framePFrame.UndecodedRefData=CollectPacketData(false);
																frame=CheckPFrame(framePFrame);
																}else{
																	pendingPackets.Clear();
																	}
																	break;
																	case 0://I
																		var frameIFrame=new RawMPEG4IFrame();
																		frameIFrame.UndecodedRefData=CollectPacketData(true);
																		frame=CheckIFrame(frameIFrame);
																		awaitingIFrame=false;
																		break;
																		// B and S VOPs throw, but the finally block still
																		// empties the queue, so the next frame starts clean.
																		case 2://B
																			throw new Exception("Неверный тип КАДРА : тип кадра = B");
																			default:
																				throw new Exception("Неверный тип КАДРА (кадр не является I, P, B, S)");
																				}//switch
																				}finally{
																				pendingPackets.Clear();
																				}
																				}
																				return frame;
																				}
																protected RawMPEG4IFrame CheckIFrame(RawMPEG4IFrame iFrame){
																	govCounter=0;
																	iFrame.SpecInitData=codecConfig;
																	return iFrame;
																	}
																	protected RawMPEG4PFrame CheckPFrame(RawMPEG4PFrame pFrame){
																		Mpeg4FrameParser9 me=this;
																		long c=unchecked(me.govCounter+1);
																		me.govCounter=c;
																		if(c>CameraSettings.MaxGovSize){
																			throw new ApplicationException("Слишком большой размер GOV (более "+CameraSettings.MaxGovSize+"), уменьшите размер GOV в настройке камеры.");
																				}
																				return pFrame;
																				}
																				}
