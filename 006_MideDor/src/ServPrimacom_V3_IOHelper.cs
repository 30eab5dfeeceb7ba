using Basic.Data;
using System.Data;
using Basic.Misc.Helpers;
using Basic.Device.Alarm.Output;
using Basic.Device.Alarm.Detection;
using Basic.Device.Alarm.DigitalInputs;

using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.CALLEVEL.Cameras.ICDMx_Exxx.Alarm;
using MideDor.DevCon.TVT.Models.TVT_TD9322.Video;

/// <summary>
/// Splits the camera's binary alarm stream into motion-detection and alarm-input packets and passes
/// each one to the matching helper.
/// </summary>
internal class ServPrimacom_V3_IOHelper : AlarmProcessorBase
{
    const byte IO_DATA_REPORT_CMD = 11;// Константы протокола IO
    const int IO_HDR_DATA_OFFSET = 9;
    const int IO_RD_INDEX_OFFSET = 0;//Константы протокола IO

    const byte MD_MODULE_ID = 1;
    const byte IO_MODULE_ID = 2;//Константы отделения видов данных

    private readonly LTV_ICDMx_Exxx_DetectionHelper detHelper;
    private readonly LTV_ICDMx_Exxx_IOHelper inputsHelper;
    readonly PayloadLengthReader payloadLengthReader = new PayloadLengthReader();//Помощник по чтению длины посылки

    public ServPrimacom_V3_IOHelper(ConnectionParameters conParams, DetectionBaseHelper<ByteDataChunk, DetectionArea3> mdHelper, DigitalInputsHelperBase <ByteDataChunk> ioHelper) 
        : base(conParams)
    {
        detHelper = mdHelper as LTV_ICDMx_Exxx_DetectionHelper;//Получение хелпера по детекции
        inputsHelper = ioHelper as LTV_ICDMx_Exxx_IOHelper;

        // Both helpers must be of the exact LTV types, because the packets are passed to their
        // type-specific methods.
        if (inputsHelper == null || detHelper == null) //Если из параметров пришли нефорвильные классы
            throw new NoNullAllowedException("TVT-TD9322: Тип хелпера не соответствует ожидаемому");
    }

    protected override void ProcessAlarmBuffer(byte[] rcvBuf, int count)
    {
        int markPos = 0;//Номер позиции для бегунка
        int limit = count < rcvBuf.Length ? count : rcvBuf.Length;//Граница данных в буфере

        // The search is bounded by count, not by limit. markPos is advanced after each header so
        // that overlapping or following headers are still found.
        while ((markPos = ByteSearch.IndexOf2(rcvBuf, TVT_TD9322_Header.PrimaryProtocolBytesId, markPos, count)) != -1)//Пока не закончились хедеры в буфере
        {
            // The command byte sits 9 bytes after the header start; only report packets (code 11)
            // are processed, and the index is checked against limit before it is read.
            if (markPos + IO_HDR_DATA_OFFSET < limit && rcvBuf[markPos + IO_HDR_DATA_OFFSET] == IO_DATA_REPORT_CMD)//Сравнение с кодом посылки данных по Тревоге/Детекции
            {
                int lenPos = markPos + TVT_TD9322_Header.PrimaryProtocolBytesId.Length;
                // The four length bytes must fit inside the valid data before they are read.
                if (lenPos + sizeof(int) <= limit)
                {
                    int pldLen = payloadLengthReader.ReadInt32 (rcvBuf, lenPos);
                    int chunkStart = markPos + IO_HDR_DATA_OFFSET - 1;
                    // A negative or oversized length means the packet is truncated or corrupt, and
                    // it is skipped; the chunk starts one byte before the command byte.
                    if (pldLen >= 0 && pldLen <= limit - chunkStart)
                    {
                        ByteDataChunk chunk = new ByteDataChunk(rcvBuf, chunkStart, pldLen);//Выделение массива байт, содержащего Заголовок + CMD + CRC + Длина пакета + Данные
                        // The first byte of the chunk identifies the module: 1 is motion detection
                        // and 2 is alarm inputs, and each is processed only when that feature is
                        // enabled.
                        if (ConParams.IsCamMDEnabled && chunk[IO_RD_INDEX_OFFSET] == MD_MODULE_ID)//Если загружена детекция и это посылка по детекции
                        {
                            detHelper.ProcessDetectionData(chunk);//Выделение посылки по детекции
                        }
                        if (ConParams.IsIOProcessingOn && chunk[IO_RD_INDEX_OFFSET] == IO_MODULE_ID)//Если модуль отслеживания входов загружен и это посылка по IO
                        {
                            inputsHelper.ProcessAlarmInData (chunk);//Выделение посылки по IO
                        }
                    }
                }
            }
            markPos++;//Увеличение бегунка
        }
    }
}
