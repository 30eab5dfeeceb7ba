using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;

	/// <summary>
	/// Область детекции движения
	/// </summary>
	public class MotionCell
	{
		/// <summary>
		/// Coordinates are fractions of the frame, rounded to two decimals by ToRelativeX and
		/// ToRelativeY.
		/// </summary>
		public readonly double X;
		public readonly double Y;
		public readonly double Width;
		public readonly double Height;

		public MotionCell(double l, double t, double w, double h)
		{
			X = l;
			Y = t;
			Width = w;
			Height = h;
		}

		public static double OffsetX = 0;
		public static double OffsetY = 0;

		/// <summary>
		/// The motion grid is 12 by 8 cells, 96 in all, which matches MotionBufferLength.
		/// </summary>
		public static double Columns = 12;
		public static double Rows = 8;
	}

    /// <summary>
    /// Обработчик событий IMvAreaMotionEvent
    /// </summary>
    public class MotionAreaManager
    {
		/// <summary>
		/// Перечень областей детекции движения
		/// </summary>
		private Dictionary<int, MotionCell> areas;

		/// <summary>
		/// Учетная запись доступа к видеорегистратору
		/// </summary>
		private NetworkCredential Credentials2;
		
		/// <summary>
		/// IP-адрес видеорегистратора
		/// </summary>
		private string address;

		/// <summary>
		/// Признак активности алгоритма
		/// </summary>
		private volatile bool isRunning = true;

		/// <summary>
		/// Служебная последовательность байт, определяющая тип события
		/// </summary>
		private readonly byte[] eventSignature = { 0x12, 0x02, 0x00, 0x00 };
		
		/// <summary>
		/// Зафиксировано начало обнаружения движения
		/// </summary>
		private bool motionDetected;

		/// <summary>
		/// Событие обнаружения движения
		/// </summary>
		private Action<System.Windows.Rect[]> onDetected;
		
		/// <summary>
		/// Событие прекращения обнаружения движения
		/// </summary>
		private Action onStopped;

		/// <summary>
		/// Задача обновления настроек областей детекции движения
		/// </summary>
		private WorkerThread updateThread;
		
		/// <summary>
		/// Кол-во байт в буфере координат векторов движения
		/// </summary>
		private const int MotionBufferLength = 96;
		private const int StateMessageLength = 112;

		/// <summary>
		/// Кол-во байт открытых данных в сообщении
		/// </summary>
		private const int EventMessageLength = 24;

		/// <summary>
		/// Перевод ненормированных значений из AM к относительной ширине
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		private double ToRelativeX(double v)
		{
			// Converts a column index to a fraction of the width, e.g. column 6 gives 6 / 12 =
			// 0.5.
			return Math.Round(v / MotionCell.Columns, 2);
		}

		/// <summary>
		/// Перевод ненормированных значений из AM к относительной высоте
		/// </summary>
		/// <param name="v"></param>
		/// <returns></returns>
		private double ToRelativeY(double v)
		{
			// Converts a row index to a fraction of the height, e.g. row 3 gives 3 / 8 = 0.38.
			return Math.Round(v / MotionCell.Rows, 2);
		}

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="d">Событие обнаружения движения</param>
		/// <param name="s">Событие прекращения обнаружения движения</param>
		/// <param name="c">Учетная запись доступа к видеорегистратору</param>
		/// <param name="a">IP-адрес видеорегистратора</param>
		public MotionAreaManager(Action<System.Windows.Rect[]> d, Action s, NetworkCredential c, string a)
        {
			areas = new Dictionary<int, MotionCell>();
			onDetected = d;
			onStopped = s;
			Credentials2 = c;
			address = a;
			motionDetected = false;
		}

		/// <summary>
		/// Цикл обновления настроек областей детекции движения
		/// </summary>
		private void UpdateLoop(WorkerContext b)
		{
			try
			{
				var tok = b.Token;
				// Reloads the area settings once a minute until stopped; an exception ends the
				// loop for good.
				while (isRunning && !tok.IsCancellationRequested)
				{
					// очистка данных
					UpdateAreas();

					// запрос настроек области детекции
					ThreadHelper.Wait(60000);
				}
			}
			catch (Exception e)
			{
				 Logger.LogError(e, "Error while updating motion detection areas settings");
			}
		}

		/// <summary>
		/// Обновление настроек областей детекции движения
		/// </summary>
		private void UpdateAreas()
		{
			try
			{
				lock (areas)
				{
					// Areas are cleared before the request, so during the reload, or after a
					// failed one, motion events find fewer or no zones.
					areas.Clear();
				}

				// запрос активных областей события
				var dic = CameraHttpClient3.GetKeyValues(Credentials2,
					String.Format("http://{0}{1}", address,
						"/cgi-bin/action.fcgi?api=get_setup.event.motion"));
				// Treats the response as three fixed keys plus two per area, e.g. 11 keys give (11
				// - 3) / 2 = 4 areas.
				var cnt = (dic.Count - 3) / 2;
				for (var i = 0; i < cnt; i++)
				{
					if (dic.ContainsKey("area" + i))
					{
						AddArea(dic["area" + i], i);
					}
					else
					{
						// A missing areaN key aborts the reload, keeping only the areas added
						// before it.
						throw new Exception("Количество настроек у детектора нестандартное");
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogError2(e, "/cgi-bin/action.fcgi?api=get_setup.event.motion");
			}
		}

		/// <summary>
		/// Добавление нового детектора в перечень на основе описания его области детектирования
		/// </summary>
		/// <param name="d">Строковое описание области детектирования</param>
		/// <param name="i">Порядковый номер добавляемого детектора</param>
		private void AddArea(string d, int i)
		{
			// A value of -1 marks a bound not found yet; any left at -1 become 0.
			double l = -1, r = -1, t = -1, b = -1;
			var j = 0.0;
			// Scans the 96-character mask row by row; the left bound is the leftmost marked column,
			// the right bound is one past the rightmost marked column, and the scan stops early
			// only once they span the full width.
			for (; j < MotionCell.Columns*MotionCell.Rows; j += MotionCell.Columns)
			{
				for (var x = 0.0; x < MotionCell.Columns; x++)
				{
					var ind = (int) (x + j);
					if (d[ind] == '1')
					{
						if (l < 0 || x < l)
						{
							l = x;
						}
						if (x + 1 > r)
						{
							// Right is one past the rightmost marked cell, so a single marked
							// cell gets a width of one column.
							r = x + 1;
						}
					}
				}
				if (l == 0 && r == MotionCell.Columns)
				{
					break;
				}
			}
			j = 0.0;
			for (; j < MotionCell.Columns; j++)
			{
				// Scans column by column the same way to find the top and bottom rows.
				for (var y = j; y < MotionCell.Rows * MotionCell.Columns; y += MotionCell.Columns)
				{
					var ind = (int) y;
					if (d[ind] == '1')
					{
						if (t < 0 || (y - j) / MotionCell.Columns < t)
						{
							t = (y - j) / MotionCell.Columns;
						}
						if ((y - j) / MotionCell.Columns + 1 > b)
						{
							b = (y - j) / MotionCell.Columns + 1;
						}
					}
				}
				if (t == 0 && b == MotionCell.Rows)
				{
					break;
				}
			}

			l = l == -1 ? 0.0 : l;
			r = r == -1 ? 0.0 : r;
			b = b == -1 ? 0.0 : b;
			t = t == -1 ? 0.0 : t;

			lock (areas)
			{
				// The key is the area index, which is also the bit position used in
				// GetActiveZones(byte).
				areas.Add(i, new MotionCell(ToRelativeX(l), ToRelativeY(t), ToRelativeX(r) - ToRelativeX(l), ToRelativeY(b) - ToRelativeY(t)));
			}
		}

		/// <summary>
		/// Запуск алгоритма
		/// </summary>
		public void StartMonitoring()
		{
			isRunning = true;
			// запуск потока с циклом обновления настроек
			this.updateThread = WorkerThread.Start(new ListenHandler(UpdateLoop));
		}

		/// <summary>
		/// Остановка алгоритма
		/// </summary>
		public void StopMonitoring()
		{
			isRunning = false;
			 updateThread.Stop();
			lock (areas)
			{
				areas.Clear();
			}
		}
		
		/// <summary>
		/// Парсинг состояния детекторов по байтовой битовой маске
		/// </summary>
		/// <param name="d">Битовая маска состояния каждого детектора</param>
		/// <returns>Перечень областей со сработавшими детекторами</returns>
		private List<System.Windows.Rect> GetActiveZones(byte d)
        {
			var zones = new List<System.Windows.Rect>();
			byte andMask = 1;
			byte cnt = 0;
			// Bit n of the mask means area n triggered, e.g. 0b101 selects areas 0 and 2; bits
			// without a loaded area are skipped.
			while (d != 0)
			{
				var an = (byte)(d & andMask);
				if (an == 1)
				{
					lock (areas)
					{
						if (areas.ContainsKey(cnt))
						{
							zones.Add(new System.Windows.Rect(
								areas[cnt].X,
								areas[cnt].Y,
								areas[cnt].Width,
								areas[cnt].Height));
						}
					}
				}
				cnt++;
				d >>= 1;
			}
			return zones;
        }

		/// <summary>
		/// Парсинг состояния детекторов по карте векторов движения
		/// </summary>
		/// <param name="d">Байтовая карта движения по ячейкам</param>
		/// <returns>Перечень областей со сработавшими детекторами</returns>
		private List<System.Windows.Rect> GetActiveZones(byte[] d)
        {
			var zones = new List<System.Windows.Rect>();

			lock (areas)
			{
				var act = new Dictionary<int, bool>();
				foreach (var ind in areas.Keys)
				{
					act.Add(ind, false);
				}

				// Each nonzero byte is one grid cell with motion; its column and row fractions are
				// tested against every area, left and top edges included, right and bottom excluded.
				for (var i = 0; i < d.Length; i++)
				{
					if (d[i] > 0)
					{
						var x = ToRelativeX(i % (int)MotionCell.Columns);
						var y = ToRelativeY(i / (int) MotionCell.Columns);
						foreach (var ind in areas.Keys)
						{
							if (x >= areas[ind].X && x < areas[ind].X + areas[ind].Width &&
							    y >= areas[ind].Y && y < areas[ind].Y + areas[ind].Height)
							{
								act[ind] = true;
							}
						}
					}
				}

				foreach (var ind in areas.Keys)
				{
					if (act[ind])
					{
						zones.Add(new System.Windows.Rect(
							areas[ind].X,
							areas[ind].Y,
							areas[ind].Width,
							areas[ind].Height));
					}
				}
			}

			return zones;
        }

		/// <summary>
		/// Обработка байтового буфера данных события
		/// </summary>
		/// <param name="d">Байтовый буфер данных</param>
		public void ProcessFrame(byte[] d)
		{
			List<System.Windows.Rect> zones;

            int len = d.Length;
			int dataBegin;
			int dataLen;
            switch (len)
            {
                // битовая маска сработавших детекторов
                case EventMessageLength:
                    dataBegin = ByteSearch.IndexOf2(d, eventSignature, 0, (int)d.Length);
                    // The mask byte's offset depends on whether the event signature starts the
                    // message: offset 20 if it does, otherwise 15.
                    if (dataBegin == 0)
                    {
                        dataLen = 20;
                    }
                    else
                    {
                        dataLen = 15;
                    }

					// A message of 24 bytes carries a one-byte bitmask of triggered areas.
					zones = GetActiveZones(d[dataLen]);
                    break;

                // карта векторов движения
                case StateMessageLength:
					var segment = new byte[MotionBufferLength];
					// A message of 112 bytes carries the 96-cell motion map starting at offset 16.
					Buffer.BlockCopy(d, EventMessageLength - 8, segment, 0, MotionBufferLength);
					zones = GetActiveZones(segment);
					break;

                default:
                    // Messages of any other length are ignored and do not change motion state.
                    return;
            }

            // onDetected fires on every message with zones, while onStopped fires only once, when
            // zones first go empty after a detection.
            if (zones.Count > 0)
			{
				motionDetected = true;
				var ar = new System.Windows.Rect[zones.Count];
				zones.CopyTo(ar);
				onDetected(ar);
			}
			else
			{
				if (motionDetected)
				{
					motionDetected = false;
					this.onStopped();
				}
			}
		}
	}
