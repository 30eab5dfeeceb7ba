namespace MideDor
{
    /// <summary>
    /// Класс для считывания потоков видео-данных (в 3801 и 3802 потоки разделены)
    /// </summary>
    public class IpeyeVideoStream : PsiaMpeg4Stream2
    {
        #region C-tor

        public IpeyeVideoStream(Gardalor.RealTimeFrameProviding.ConnectionParameters connParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(connParams, subParams)
        {}

        #endregion
    }
}
