// The queue of a channel's events as PtzCommandExtensions names it (ChannelEventQueue(capacity, needFullDecode),
// attached to the channel, Dequeue with a timeout), joined to the built queue doing that work: 013's DataQueue of
// CoreEvents.
global using ChannelEventQueue = CommonTools.DataQueue.DataQueue<Gardalor.RealTimeFrameProviding.CoreEvent>;
