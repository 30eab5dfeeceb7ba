/*
 * Holds an enabled flag and decoding parameters. Clone deep-copies the parameters into a new
 * object, while CopyFrom overwrites this instance and keeps its existing parameters object.
 */
using System;
using Gardalor;

public class DecodingSubscriberOptions : ICloneable
{
    public bool IsEnabled;
    public DecodingSubscriberParams SubscriberParams = new DecodingSubscriberParams();

    public object Clone()
    {
        return new DecodingSubscriberOptions
        {
            IsEnabled = this.IsEnabled,
            SubscriberParams = (DecodingSubscriberParams)this.SubscriberParams.Clone()
        };
    }

    public void CopyFrom(DecodingSubscriberOptions source)
    {
        this.IsEnabled = source.IsEnabled;
        this.SubscriberParams.FillValuesFrom(source.SubscriberParams);
    }
}
