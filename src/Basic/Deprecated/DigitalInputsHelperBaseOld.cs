using System;
using Gardalor.Frames;
using Basic.Device.Alarm.DigitalInputs;



namespace Basic.Deprecated
{
	[Obsolete("Устарело от 2013. Вместо данного класса следует использовать DigitalInputsHelperBaseOld", false)]
	public abstract class DigitalInputsHelperBaseOld<TData> : IDigitalInputsHelper<TData>
	{
		#region fields
		protected const int IsSignal = 1;
		protected const int NoSignal = 0;

		Action<int, int> ProcessAlarmInputSignal;
		#endregion


		#region protected fields
		protected LegacyDigitalPort[] AlarmInputs;
		#endregion


		#region constructor
		/// <summary>
		/// Создает новый экземпляр класса DigitalInputsHelperBaseOld.
		/// </summary>
		/// <param name="processAlarmInputSignal">Делегат, вызываемый при получении сигнала об изменении состояния тревожного входа.</param>
		/// <param name="alarmInputCount">Число тревожных входов данного видеодекодера.</param>
		protected DigitalInputsHelperBaseOld(Action<int, int> processAlarmInputSignal, int alarmInputCount)
		{
			ProcessAlarmInputSignal = processAlarmInputSignal;

			AlarmInputs = new LegacyDigitalPort[alarmInputCount];
			for (int index = 0; index < alarmInputCount; index++)
			{
				AlarmInputs[index] = new LegacyDigitalPort(index, 0);
			}
		}
		#endregion



		#region public methods
		/// <summary>
		/// Получает сырые данные об изменении состояния тревожного входа, разбирает их на составляющие и делает необходимые выводы. Кроме того, следит за изменением состояния тревожных входов для пропуска дубликатов событий от камеры.
		/// </summary>
		/// <param name="rawAlarmInData">Сырые данные о состоянии тревожных входов.</param>
		public void ProcessAlarmInData(TData rawAlarmInData)
		{
			try
			{
				foreach (LegacyDigitalPort alarmInput in AlarmInputs)
				{
					int? state = null;
					try
					{
						state = _ProcessAlarmInData(alarmInput.FirstValue, rawAlarmInData);
					}
					catch (Exception ex)
					{
						LogFacade.LogExceptionMessage(ex, "895AB946-0FCB-4001-9234-C9940925A12A");
						continue;
					}

					if (state != null)
					{
						if (state != alarmInput.SecondValue)
						{
							alarmInput.SecondValue = (int)state;

							//отправка события камеры в сервер
							ProcessAlarmInputSignal(alarmInput.FirstValue, alarmInput.SecondValue);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogFacade.LogExceptionMessage(ex, "320EC626-F974-48A4-A604-73C2266D8B7E");
			}
		}

		protected abstract int? _ProcessAlarmInData(int alarmInputIndex, TData alarmInputData);

		/// <summary>
		/// При необходимости освобождает ресурсы.
		/// </summary>
		protected virtual void _FreeResources() { }

		public void FreeResources()
		{
			try
			{
				_FreeResources();
			}
			catch (Exception ex)
			{
				LogFacade.LogExceptionMessage(ex, "D4545366-5A54-4405-A468-99BD0CABC688");
			}
		}

		#endregion
	}
}
