using Basic.Device.Ptz.Enums;

/// <summary>
/// Вспомогательные методы работы с PTZ-устройствами.
/// </summary>
public static class PtzCommandHelper
{
	#region Константы.

	public const int MinSpeed = 0;

	public const int MaxSpeed = 100;

	#endregion Константы.



	#region Определение действия и направления PTZ-мониторинга.

	/// <summary>
	/// Определяет тип операции движения в зависимости от заданных горизонтального и вертикального смещений.
	/// </summary>
	public static PtzMoveDirection GetMoveDirection(int pan, int tilt)
	{
		// The default value is the enum's zero value, used when both axes are 0.
		var direction = default(PtzMoveDirection);

		if (pan > 0)
			direction = PtzMoveDirection.Right;
		else if (pan < 0)
			direction = PtzMoveDirection.Left;

		// Combined with OR so a diagonal carries both a horizontal and a vertical flag.
		if (tilt > 0)
			direction |= PtzMoveDirection.Up;
		else if (tilt < 0)
			direction |= PtzMoveDirection.Down;

		return direction;
	}


	/// <summary>
	/// Определяет тип операции движения в зависимости от заданных горизонтальной и вертикальной скоростей.
	/// </summary>
	public static PtzAction GetPtzAction(int panSpeed, int tiltSpeed)
	{
		// Checked from most to least specific; the final else is reached only when pan is 0 and
		// tilt is negative.
		PtzAction action;
		if (panSpeed == 0 && tiltSpeed == 0)
		{
			action = PtzAction.StopMove;
		}
		else if (panSpeed > 0 && tiltSpeed > 0)
		{
			action = PtzAction.MoveRightUp;
		}
		else if (panSpeed > 0 && tiltSpeed < 0)
		{
			action = PtzAction.MoveRightDown;
		}
		else if (panSpeed < 0 && tiltSpeed > 0)
		{
			action = PtzAction.MoveLeftUp;
		}
		else if (panSpeed < 0 && tiltSpeed < 0)
		{
			action = PtzAction.MoveLeftDown;
		}
		else if (panSpeed > 0 && tiltSpeed == 0)
		{
			action = PtzAction.MoveRight;
		}
		else if (panSpeed < 0 && tiltSpeed == 0)
		{
			action = PtzAction.MoveLeft;
		}
		else if (panSpeed == 0 && tiltSpeed > 0)
		{
			action = PtzAction.MoveUp;
		}
		else
		{
			action = PtzAction.MoveDown;
		}

		return action;
	}

	#endregion Определение действия и направления PTZ-мониторинга.
}
