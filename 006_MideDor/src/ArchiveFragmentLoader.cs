/// <summary>
    /// Данные о фрагментах записи на регистраторе
    /// </summary>
    internal class ArchiveFragmentLoader
    {
        /// <summary>
        /// Fourteen-digit timestamp layout, year through seconds, used both for the query filters
        /// sent to the device and for parsing the start times it returns.
        /// </summary>
        private const string DateFormat = "yyyyMMddHHmmss";

        private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _connectionParameters;
        private readonly HttpRequester httpRequester = new HttpRequester();
        /// <summary>
        /// Picks every "&lt;14 digits&gt;;&lt;digits&gt;" pair out of the reply, whatever text
        /// surrounds it; the first group is the fragment start and the second is its length in
        /// seconds.
        /// </summary>
        private readonly System.Text.RegularExpressions.Regex fragmentRegex = new System.Text.RegularExpressions.Regex(@"(?<fragmentStartTime>\d{14});(?<fragmetLength>\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

        public ArchiveFragmentLoader(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams)
        {
            _connectionParameters = conParams;
        }

        /// <summary>
        /// Список фрагментов записи за период с начала до конца
        /// </summary>
        /// <param name="begin">Начало интересующего периода</param>
        /// <param name="end">Конец интересующего периода</param>
        /// <returns>Список доступных фрагментов записи</returns>
        public System.Collections.Generic.List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(System.DateTime begin, System.DateTime end)
        {
            //Исключаем чтение сразу с нескольких копий Backup
            using (new Basic.Utils.Threading.HashLock<string>(_connectionParameters.Address))
            {
                // The device numbers channels from zero while the connection parameters count from
                // one, so channel 1 is queried as Channel=0.
                var channelIndex = _connectionParameters.ChannelNum - 1;
                // Filters are sent in local time; ToLocalTime leaves a Local value unchanged and
                // treats an Unspecified one as UTC.
                var beginFilter = begin.ToLocalTime().ToString(DateFormat);
                var endFilter = end.ToLocalTime().ToString(DateFormat);
                var stringRequest = string.Format("/datasearch/getpblist?starttime={0}&endtime={1}&Channel={2}", beginFilter, endFilter, channelIndex);

                // The request is sent while the lock keyed on the device address is held, so it
                // cannot overlap other calls taken under the same key.
                var responce = CameraCommandSender.ExecuteGetRequest(httpRequester, _connectionParameters, stringRequest);

                var fragments = ParseFragments(responce);

                return fragments;
            }
        }

        /// <summary>
        /// Преобразование полученного списка фрагментов в объекты типа <see cref="Gardalor.IpDevices.Storage.Archive.ArchiveFragment"/> 
        /// </summary>
        /// <param name="httpAnswer">Ответ от регистратора</param>
        /// <returns>Список фрагментов</returns>
        private System.Collections.Generic.List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> ParseFragments(string httpAnswer)
        {
            var result = new System.Collections.Generic.List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment>();

            // A reply with no matching pairs yields an empty list rather than an error.
            var matches = fragmentRegex.Matches(httpAnswer);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                if (match.Success == false) continue;

                var archiveFragment = CreateFragment(match);

                result.Add(archiveFragment);
            }

            return result;
        }

        /// <summary>
        /// Создание объекта архивного видеопотока
        /// </summary>
        /// <param name="match">Строка, полученная с регистратора</param>
        /// <returns>Объект архивного видеопотока</returns>
        private Gardalor.IpDevices.Storage.Archive.ArchiveFragment CreateFragment(System.Text.RegularExpressions.Match match)
        {
            // Start times come back in the device's local time and are converted to UTC, the
            // reverse of the conversion applied to the filters.
            System.DateTime beginFragment = System.DateTime.ParseExact(match.Groups["fragmentStartTime"].Value, DateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal).ToUniversalTime();
            // int.Parse throws on a length outside the int range, and that exception propagates
            // out of GetArchiveFragments.
            var fragmentLength = int.Parse(match.Groups["fragmetLength"].Value);

            // The end is the start plus the length in seconds, so a length of 600 gives a fragment
            // ending ten minutes after its start.
            System.DateTime endFragment = beginFragment.AddSeconds(fragmentLength);

            return new Gardalor.IpDevices.Storage.Archive.ArchiveFragment(beginFragment, endFragment);
        }
    }
