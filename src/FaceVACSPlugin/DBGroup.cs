using System;
using System.Windows.Media;

namespace FaceVACSPlugin
{
	/// <summary>
	/// Группы
	/// Класс описывает группу, в которую могут входить персоны.
	/// </summary>
	[Serializable]
	public class DBGroup
	{
		/// <summary>
		/// ID.
		/// </summary>
		public Guid Id;

		/// <summary>
		/// Имя.
		/// </summary>
		private string name = null;

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		/// <summary>
		/// Установить цвет
		/// </summary>
		/// <param name="color"></param>
		public void SetColor(Color color)
		{
			// Packs ARGB into one int, alpha in the top byte; alpha 255 makes the value negative,
			// which GetColor undoes by truncating each byte.
			argbColor = (color.A << 24) | (color.R << 16) | (color.G << 8) | (color.B);
		}

		public void SetColor(int argb)
		{
			argbColor = argb;
		}

		/// <summary>
		/// Получить цвет
		/// </summary>
		/// <returns></returns>
		public Color GetColor()
		{
			// Unpacks the same layout SetColor(Color) writes; the cast to byte drops sign bits
			// from the arithmetic shift.
			return Color.FromArgb((byte)(argbColor >> 24), (byte)((argbColor >> 16) & 0xFF), (byte)((argbColor >> 8) & 0xFF), (byte)(argbColor & 0xFF));
		}

		/// <summary>
		/// Получить "родной" цвет для C++
		/// </summary>
		/// <returns></returns>
		public int GetNativeColor()
		{
			return argbColor;
		}

		/// <summary>
		/// Цвет.
		/// </summary>
		private int argbColor = 0;

		/// <summary>
		/// Произошло событие
		/// </summary>
		private bool isAlarm = false;

		public bool IsAlarm
		{
			get
			{
				return isAlarm;
			}
			set
			{
				isAlarm = value;
			}
		}

		public DBGroup()
		{
			this.Id = Guid.NewGuid();

			this.SetColor(Color.FromRgb(255, 255, 255));
		}

		public DBGroup(Guid id, string grname)
		{
			this.Id = id;
			this.name = grname;

			this.SetColor(Color.FromRgb(255, 255, 255));
		}

		/// <summary>
		/// Groups are equal when their Ids match, whatever their names or colors.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is DBGroup)
				return this.Id == (obj as DBGroup).Id;
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// A constant hash agrees with the Id-based Equals, but every group lands in one hash
		/// bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return 0;
		}
	}

}
