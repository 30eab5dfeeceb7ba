using System.Text.RegularExpressions;

namespace MideDor.DevCon.Bersan.Models.BSI_S530.IO {
  /// <summary>
  /// Помощник по IO для камеры BSI_S530.
  /// </summary>
  internal class BSI_S530_IOHelper
    : Basic.Deprecated.DigitalInputsHelperBaseOld<string> {
    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="processAlarmInputSignal">Метод обработки сигналов со входов камеры</param>
    /// <param name="alarmInputCount">Количество тревожных входов камеры</param>
    public BSI_S530_IOHelper(System.Action<int, int> processAlarmInputSignal, int alarmInputCount)
      : base(processAlarmInputSignal, alarmInputCount) {
    }

    /// <summary>
    /// Обработчик данных сигнала.
    /// </summary>
    /// <param name="alarmInputIndex">Номер тревожного входа.</param>
    /// <param name="alarmInputData">Тело данных события <c>ONVIF</c>.</param>
    /// <returns>Значение тревожного входа.</returns>
    protected override int? _ProcessAlarmInData(int alarmInputIndex, string alarmInputData) {
      int? result;
      if (!string.IsNullOrEmpty(alarmInputData)) {
        // int.Parse throws when the event lacks an InputNumber value.
        int inputNumber = int.Parse(Regex.Match(alarmInputData, @"(?<=InputNumber\x22\s*Value=\x22)(\d+)").ToString());
        // Events for other inputs give null, so they leave this input's state unchanged.
        if (alarmInputIndex == inputNumber) {
          string objectState = Regex.Match(alarmInputData, @"(?<=State\x22\s*Value=\x22)(.*)(?=\x22/></tt:Data>)").ToString();
          // Only a case-insensitive "true" counts as active (1); any other state gives 0.
          if (string.Compare(objectState, "true", System.StringComparison.InvariantCultureIgnoreCase) == 0)
            result = 1;
          else
            result = 0;
          return result;
        }
      }
      result = null;
      return result;
    }
  }
}
