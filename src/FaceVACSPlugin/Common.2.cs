using System;
using Gardalor;
using System.IO;
using System.Reflection;
using System.Windows;

namespace FaceVACSPlugin
{
	/// <summary>
	/// Кое-какой служебный функционал
	/// </summary>
	public static class Common
	{
		/// <summary>
		/// Путь к папке с плугином
		/// </summary>
		public static string AppPath
		{
			get
			{
				if (appPath == null)
				{
					appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(6).Replace('\\', '/');
				}
				return appPath;
			}
		}
		private static string appPath = null;


		/// <summary>
		/// Ссылка на сервисные функции программы
		/// Данное свойство нужно инициализировать сразу же после загрузки библиотеки
		/// </summary>
		public static IPluginClientToolSet HostToolSet;

		/// <summary>
		/// Стэк тредов (100 КБ)
		/// </summary>
		public static int ThreadStackSize = 100 * 1024;

		/// <summary>
		/// Получить копию произвольного сериализуемого объекта
		/// </summary>
		/// <param name="obj">Оригинал</param>
		/// <returns>Копия объекта</returns>
		public static object GetObjectDeepCopy(object obj)
		{
			// Deep copy through BinaryFormatter requires every object in the graph to be
			// [Serializable]; otherwise Serialize throws.
			if (obj == null)
				return null;

			object res = null;

			var binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			using (var memStream = new MemoryStream())
			{
				binForm.Serialize(memStream, obj);
				memStream.Position = 0;
				res = binForm.Deserialize(memStream);
				return res;
			}
		}

		/// <summary>
		/// Выполнить действие в графическом потоке (синхронно)
		/// </summary>
		/// <param name="action"></param>
		public static void InvokeIfRequired(Action action)
		{
			// Runs directly when there is no WPF application or when already on the UI thread,
			// avoiding a dispatcher deadlock in the synchronous case.
			if (Application.Current == null || 
				System.Threading.Thread.CurrentThread == Application.Current.Dispatcher.Thread)
			{
				action();
			}
			else
			{
				Application.Current.Dispatcher.Invoke(action, SDKCommon.DefaultPluginDispatcherPriority);
			}
		}

		/// <summary>
		/// Выполнить действие в графическом потоке (асинхронно)
		/// </summary>
		/// <param name="action"></param>
		public static void BeginInvokeIfRequired(Action action)
		{
			// On the UI thread the action runs at once, so it is synchronous there despite the
			// name.
			if (Application.Current == null || 
				System.Threading.Thread.CurrentThread == Application.Current.Dispatcher.Thread)
			{
				action();
			}
			else
			{
				Application.Current.Dispatcher.BeginInvoke(action, SDKCommon.DefaultPluginDispatcherPriority);
			}
		}
        /// <summary>
        /// Checks whether more than msDuration milliseconds have passed since lastTicks
        /// (also true when Environment.TickCount is behind lastTicks).
        /// </summary>
        /// <param name="lastTicks">Environment.TickCount value, in ms</param>
        /// <param name="msDuration">in milliseconds</param>
        /// <returns></returns>
        public static bool IsTimeOver(int lastTicks, double msDuration)
        {
            // Subtraction wraps in unchecked int arithmetic, so the span stays right across the
            // TickCount rollover after about 24.9 days; a negative span counts as expired.
            int span = Environment.TickCount - lastTicks;
            return span > msDuration || span < 0;
        }
        /// <summary>
        /// Checks whether more than msDuration milliseconds have passed since lastTicks
        /// (also true when Environment.TickCount is behind lastTicks).
        /// Updates lastTicks if time is over.
        /// </summary>
        /// <param name="lastTicks">Environment.TickCount value, in ms</param>
        /// <param name="msDuration">in milliseconds</param>
        /// <returns></returns>
        public static bool IsTimeOverRef(ref int lastTicks, double msDuration)
        {
            int ticks = Environment.TickCount;
            int span = ticks - lastTicks;
            // lastTicks advances only when the time is over, so calling this in a loop fires at
            // most once per msDuration.
            bool timeIsOver = span > msDuration || span < 0;
            if (timeIsOver)
                lastTicks = ticks;
            return timeIsOver;
        }

        /// <summary>
        /// True only while less than msDuration has passed; a negative span returns false.
        /// </summary>
        public static bool IsTimeSmaller(int lastTicks, double msDuration)
        {
            int span = Environment.TickCount - lastTicks;
            return !(span < 0) && span < msDuration;
        }
	}
}
