using System;

namespace ConfigStorage.Rest.Configure.Objects.System
{
    /// <summary>
    /// Количества каналов по каждому из типов, к которым прикладываются ключи лицензии
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    internal class RestLicParams
    {
        /// <summary>
        /// Null means the count was not given, which differs from zero.
        /// </summary>
        public int? Channels;
        public int? SoundChannels;
        public int? PtzChannels;
        public int? FaceRecognitionChannels;
        public int? PlateRecognCompleteChannels;
        public int? PlateRecognLightChannels;
        public int? PeopleCounterChannels;
        public int? ReservedChannels;
    }
}
