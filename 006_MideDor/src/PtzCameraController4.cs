/*
 * Drives a pan-tilt-zoom camera by turning each control call into a hex command string and pushing
 * it onto a DataQueue<string>. SubStreamExchangePlace holds that queue under the Guid given to the
 * constructor, and PtzInterleavedRtpReceiver looks up the same Guid to send the strings. Preset
 * and move commands start from fixed fourteen-digit templates and are split into one value per hex
 * digit. Their speed or preset digits and the checksum digits are then raised by the same amount,
 * and the digits are joined back behind a 0x prefix. Stop and zoom strings are queued unchanged.
 */
using System;
using Basic.Deprecated;
using Basic.Queues;

public class PtzCameraController4 : PtzControllerBase
{
	#region Init

	/// <summary>
	/// Key of the shared command queue. It must equal the Guid given to the receiver that drains
	/// the queue, or each command is dropped with a log entry.
	/// </summary>
	private Guid _queueId;

	/// <summary>
	/// Queued verbatim and placed after cmd= in the outgoing request, so it brings its own pause
	/// parameter and a second cmd value.
	/// </summary>
	private readonly string _stopCommand = "0xff010000000001&pause=10&cmd=0xff010000000001";
	/// <summary>
	/// Templates are fourteen lowercase hex digits with no prefix. The move code treats digits 8–9
	/// as pan speed, 10–11 as tilt speed and 12–13 as checksum, and the preset code raises digits
	/// 10–11 and 12–13.
	/// </summary>
	private readonly string _presetCommand = "ff010007000109";
	private readonly string _leftCommand = "ff010004020007";
	private readonly string _rightCommand = "ff010002020005";
	private readonly string _upCommand = "ff01000800050e";
	private readonly string _downCommand = "ff010010000516";
	private readonly string _upLeftCommand = "ff01000c020211";
	private readonly string _downLeftCommand = "ff010014010117";
	private readonly string _upRightCommand = "ff01000a01010d";
	private readonly string _downRightCommand = "ff010012010115";
	/// <summary>
	/// Zoom strings already carry the 0x prefix that NibblesToHexString adds to computed commands,
	/// so every non-null queued command starts with 0x.
	/// </summary>
	private readonly string _zoomInCommand = "0xff010020000021";
	private readonly string _zoomOutCommand = "0xff010040000041";

	/// <summary>
	/// b, c and e go to the base class as they are, f selects the command queue, and twenty preset
	/// names are prepared through InitPresetNames.
	/// </summary>
	public PtzCameraController4(string b, string c, string e, Guid f)
		: base(b, c, e)
	{
		this._queueId = f;
		this.InitPresetNames(20);
	}
	#endregion

	#region Hook

	public override void Reinitialization()
	{
		// Among the zoom features only plain and continuous zoom are advertised; absolute, area
		// and min-max zoom and move-to are switched off.
		this.Capabilities.AbsoluteZoomSupports =
			this.Capabilities.AreaZoomSupports =
			this.Capabilities.MaxMinZoomSupports =
			this.Capabilities.MoveToSupports = false;

		this.Capabilities.ZoomSupports =
			this.Capabilities.ContiniousZoomSupports = true;

		// The low eight bits of the direction flags are all set.
		this.Capabilities.SupportedStepMoveDirections = (Gardalor.IpDevices.PTZ.PanTiltDirection)0xff;
	}
	#endregion

	#region Presets
	public override string[] GetPresetsNames()
	{
		return this.PresetNames;
	}
	#endregion

	// Отравка ptz-команд
	#region PTZ'

	// Пуш в очередь для отправки команд.
	private void EnqueueCommand(string payload)
	{
		// A missing queue is not created here, so the command is only logged and is lost.
		var dq = SubStreamExchangePlace<Guid, DataQueue<string>>.GetItem(this._queueId);

		if(dq != null)
		{
			dq.Enqueue(payload);
		}
		else
		{
			Logger.Log("В SubStreamExchangePlace нет очереди");
		}
	}

	// Из строки байтов в массив байтов. Код каждого символа, конвертирование в байты
	private byte[] HexStringToNibbles(string str)
	{
		// Produces one output value per input character. Lowercase hex digits become 0–15, and any
		// other character, such as 'x' or an uppercase letter, is skipped and leaves 0 at its
		// position.
		var arr = new byte[str.Length];

		for(int i = 0; i < str.Length; ++i)
		{
			byte b = 0;

			switch(str.Substring(i, 1))
			{
				case "0": b = 0; break;
				case "1": b = 1; break;
				case "2": b = 2; break;
				case "3": b = 3; break;
				case "4": b = 4; break;
				case "5": b = 5; break;
				case "6": b = 6; break;
				case "7": b = 7; break;
				case "8": b = 8; break;
				case "9": b = 9; break;
				case "a": b = 10; break;
				case "b": b = 11; break;
				case "c": b = 12; break;
				case "d": b = 13; break;
				case "e": b = 14; break;
				case "f": b = 15; break;
				
				default: continue;
			}

			arr[i] = b;
		}

		return arr;
	}

	// Из массива байтов в строку.
	private string NibblesToHexString(byte[] arr)
	{
		// Reverses HexStringToNibbles and adds a 0x prefix. A value above 15 produces no
		// character, so the result is then shorter than the input.
		string hexString = "0x";

		for(int i = 0; i < arr.Length; i++)
		{
			switch(arr[i])
			{
				case 0:
					hexString += "0";
					break;
				case 1:
					hexString += "1";
					break;
				case 2:
					hexString += "2";
					break;
				case 3:
					hexString += "3";
					break;
				case 4:
					hexString += "4";
					break;
				case 5:
					hexString += "5";
					break;
				case 6:
					hexString += "6";
					break;
				case 7:
					hexString += "7";
					break;
				case 8:
					hexString += "8";
					break;
				case 9:
					hexString += "9";
					break;
				case 10:
					hexString += "a";
					break;
				case 11:
					hexString += "b";
					break;
				case 12:
					hexString += "c";
					break;
				case 13:
					hexString += "d";
					break;
				case 14:
					hexString += "e";
					break;
				case 15:
					hexString += "f";
					break;

				default:
					continue;
			}
		}

		return hexString;
	}


	// Установка предустановленного положения камеры.
	public override void SetPresetPosition(int index)
	{
		// The template's preset digits 10–11 hold 01 and its checksum digits 12–13 hold 09. Index
		// is added to both as a two-digit hex value that wraps at 256, so index 3 gives 04 and 0c,
		// and the result is 0xff01000700040c.
		var bytesPreset = this.HexStringToNibbles(this._presetCommand);

		// Изменятся младшие байты в номере команды
		int preset = bytesPreset[10] * 16 + bytesPreset[11] + index;
		bytesPreset[10] = (byte)(preset / 16 % 16);
		bytesPreset[11] = (byte)(preset % 16);

		byte[] tmp = new byte[2];
		System.Buffer.BlockCopy(bytesPreset, 13, tmp, 1, 1);
		System.Buffer.BlockCopy(bytesPreset, 12, tmp, 0, 1);

		byte[] checksumNibbles = new byte[2];
		// Adding the same index keeps the checksum in step with the preset field, and both wrap
		// modulo 256.
		int sum = tmp[0] * 16 + tmp[1] + index;
		checksumNibbles[0] = (byte)(sum / 16 % 16);
		checksumNibbles[1] = (byte)(sum % 16);

		System.Buffer.BlockCopy(checksumNibbles, 0, bytesPreset, 12, 2);

		// The receiver sends this string the next time its read from the stream returns data.
		this.EnqueueCommand(NibblesToHexString(bytesPreset));
	}

	// Расчет команды.
	private byte[] AddToNibbles(byte[] arr, byte num)
	{
		// Adds num to a digit pair (high, low) after splitting num into decimal tens and units.
		// Units go into the low digit with a carry into the high digit, and tens go straight into
		// the high digit, which is not wrapped. For example, {0,5} plus 14 gives {1,9}, and {0,13}
		// plus 5 gives {1,2}.
		byte[] resultArr = new byte[2];

		byte[] arrNum = new byte[2];
		// Разбиение числа на десятичные цифры
		arrNum[0] = (byte)(num/10);
		arrNum[1] = (byte)(num%10);

		// Если сумма младшей цифры и младшего байта меньше 16
		if(arr[1] + arrNum[1] < 16)
		{
			// Просто суммируем
			resultArr[0] = (byte)(arr[0] + arrNum[0]);
			resultArr[1] = (byte)(arr[1] + arrNum[1]);
		}
		else
		{
			// Если сумма больше 16 из суммы вычитаем 16 и добавляем на первый разряд единицу
			resultArr[1] = (byte)((arr[1] + arrNum[1]) % 16);
			resultArr[0] = (byte)(arr[0] + (arr[1] + arrNum[1]) / 16 + arrNum[0]);
		}

		return resultArr;
	}

	// ONVIF Stop()
	public override void Stop()
	{
		this.EnqueueCommand(this._stopCommand);
	}

	// ONVIF StepMove
	public override void StepMove(Int32 horizontal, Int32 vertical)
	{
		// Queues a move, calls ThreadHelper.Wait(1000), then queues Stop, so both reach the queue
		// in that order. The receiver sends at most one of them per read from its stream.
		this.EnqueueCommand(this.BuildMoveCommand(horizontal, vertical));
		ThreadHelper.Wait(1000);

		this.Stop();
	}

	// ONVIF Move to direction
	protected override void MoveContinuous(int horizontal, int vertical)
	{
		// If both axes are zero, BuildMoveCommand returns null and that null is queued as it is.
		this.EnqueueCommand(this.BuildMoveCommand(horizontal, vertical));
	}

	// ONVIF Zoom in
	protected override void ZoomInContinuous(int v)
	{
		// v is not used, so every call queues the same fixed string; zoom out works the same way.
		this.EnqueueCommand(this._zoomInCommand);
	}

	// ONVIF Zoom out
	protected override void ZoomOutContinuous(int v)
	{
		this.EnqueueCommand(this._zoomOutCommand);
	}

	// Расчет команды движения камеры по направлению и скорости.
	private string BuildMoveCommand(int horizontal, int vertical)
	{
		// Picks a template from the signs of horizontal and vertical, then uses AddToNibbles to
		// raise the speed digits and the checksum digits by the same scaled speed. Speed is (14 +
		// 14·|value|) / 99 in integer maths, so 1 gives 0, 50 gives 7, and 99 or 100 give 14. The
		// scale factor is 2 for up-right, down-right, down-left and down, 1 for up-left and up, 5
		// for right and 4 for left.
		var hBytes = new byte[2];
		var vBytes = new byte[2];

		int panSpeed = 0;
		int tiltSpeed = 0;

		if(horizontal != 0)
		{
			panSpeed = (14 + 14 * (Math.Abs(horizontal))) / 99;
		}

		if(vertical != 0)
		{
			tiltSpeed = (14 + 14 * (Math.Abs(vertical))) / 99;
		}

		byte[] arrCmd = new byte[this._leftCommand.Length];

		// Если координаты положительные камера на движение вверх вправо.
		if(horizontal > 0 && vertical > 0)
		{
			arrCmd = this.HexStringToNibbles(this._upRightCommand);

			// Контрольная сумма
			System.Buffer.BlockCopy(arrCmd, 12, hBytes, 0, 2);

			// On diagonals the checksum takes both the pan and the tilt increments, because both
			// speed fields grow.
			vBytes = this.AddToNibbles(this.AddToNibbles(hBytes, (byte)(2 * panSpeed)), (byte)(2 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 12, 2);


			// Скорость поворота
			System.Buffer.BlockCopy(arrCmd, 8, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(2 * panSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 8, 2);

			// Скорость наклона
			System.Buffer.BlockCopy(arrCmd, 10, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(2 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 10, 2);

			return this.NibblesToHexString(arrCmd);
		}

		// Если горизонталь положительная, а вертикаль отрицательная камера на движение вниз вправо.
		if(horizontal > 0 && vertical < 0)
		{
			arrCmd = this.HexStringToNibbles(this._downRightCommand);

			// Контрольная сумма
			System.Buffer.BlockCopy(arrCmd, 12, hBytes, 0, 2);

			vBytes = this.AddToNibbles(this.AddToNibbles(hBytes, (byte)(2 * panSpeed)), (byte)(2 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 12, 2);


			// Скорость поворота
			System.Buffer.BlockCopy(arrCmd, 8, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(2 * panSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 8, 2);

			// Скорость наклона
			System.Buffer.BlockCopy(arrCmd, 10, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(2 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 10, 2);

			return this.NibblesToHexString(arrCmd);
		}

		// Если горизонталь отрицательная, а вертикаль положительная камера на движение вверх влево.
		if(horizontal < 0 && vertical > 0)
		{
			arrCmd = this.HexStringToNibbles(this._upLeftCommand);

			// Контрольная сумма
			System.Buffer.BlockCopy(arrCmd, 12, hBytes, 0, 2);

			vBytes = this.AddToNibbles(this.AddToNibbles(hBytes, (byte)(1 * panSpeed)), (byte)(1 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 12, 2);


			// Скорость поворота
			System.Buffer.BlockCopy(arrCmd, 8, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(1 * panSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 8, 2);

			// Скорость наклона
			System.Buffer.BlockCopy(arrCmd, 10, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(1 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 10, 2);

			return this.NibblesToHexString(arrCmd);
		}

		// Если координаты отрицательные камера на движение вниз влево.
		if(horizontal < 0 && vertical < 0)
		{
			arrCmd = this.HexStringToNibbles(this._downLeftCommand);

			// Контрольная сумма
			System.Buffer.BlockCopy(arrCmd, 12, hBytes, 0, 2);

			vBytes = this.AddToNibbles(this.AddToNibbles(hBytes, (byte)(2 * panSpeed)), (byte)(2 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 12, 2);


			// Скорость поворота
			System.Buffer.BlockCopy(arrCmd, 8, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(2 * panSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 8, 2);

			// Скорость наклона
			System.Buffer.BlockCopy(arrCmd, 10, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(2 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 10, 2);

			return this.NibblesToHexString(arrCmd);
		}

		// Если координата 0 на вертикали и > 0 на горизонтали камера на движение вправо.
		if(horizontal > 0 && vertical == 0)
		{
			arrCmd = this.HexStringToNibbles(this._rightCommand);

			// Контрольная сумма
			System.Buffer.BlockCopy(arrCmd, 12, hBytes, 0, 2);

			// Example: horizontal 50 gives panSpeed 7, so 35 is added. Checksum digits 0,5 become
			// 3,a and pan digits 0,2 become 3,7, giving 0xff01000237003a.
			vBytes = this.AddToNibbles(hBytes, (byte)(5 * panSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 12, 2);


			// Скорость поворота
			System.Buffer.BlockCopy(arrCmd, 8, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(5 * panSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 8, 2);
			
			return this.NibblesToHexString(arrCmd);
		}

		// Если координата 0 на вертикали и < 0 на горизонтали камера на движение влево.
		if(horizontal < 0 && vertical == 0)
		{
			arrCmd = this.HexStringToNibbles(this._leftCommand);

			// Контрольная сумма
			System.Buffer.BlockCopy(arrCmd, 12, hBytes, 0, 2);

			vBytes = this.AddToNibbles(hBytes, (byte)(4 * panSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 12, 2);


			// Скорость поворота
			System.Buffer.BlockCopy(arrCmd, 8, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(4 * panSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 8, 2);

			return this.NibblesToHexString(arrCmd);
		}

		// Если координата 0 на горизонтали и > 0 на вертикали камера на движение вверх.
		if(horizontal == 0 && vertical > 0)
		{
			arrCmd = this.HexStringToNibbles(this._upCommand);

			// Контрольная сумма
			System.Buffer.BlockCopy(arrCmd, 12, hBytes, 0, 2);
			// Pure vertical moves change only the tilt digits and the checksum; the pan digits
			// keep the template value.
			vBytes = this.AddToNibbles(hBytes, (byte)(tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 12, 2);

			// Скорость наклона
			System.Buffer.BlockCopy(arrCmd, 10, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 10, 2);

			return this.NibblesToHexString(arrCmd);
		}

		// Если координата 0 на горизонтали и < 0 на вертикали камера на движение вниз.
		if(horizontal == 0 && vertical < 0)
		{
			arrCmd = this.HexStringToNibbles(this._downCommand);

			// Контрольная сумма
			System.Buffer.BlockCopy(arrCmd, 12, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(2 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 12, 2);

			// Скорость наклона
			System.Buffer.BlockCopy(arrCmd, 10, hBytes, 0, 2);
			vBytes = this.AddToNibbles(hBytes, (byte)(2 * tiltSpeed));
			System.Buffer.BlockCopy(vBytes, 0, arrCmd, 10, 2);

			return this.NibblesToHexString(arrCmd);
		}
		// Если ничего из выше указанного не случилось то возвращаем null.
		else
		{
			// Reached only when both arguments are zero, because every other sign combination
			// returns above. The null later becomes an empty cmd= value in the request.
			return null;
		}
	}

	#endregion

}
