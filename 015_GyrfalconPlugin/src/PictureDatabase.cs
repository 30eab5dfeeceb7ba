using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GyrfalconPlugin;
using MySqlConnector;

/// <summary>
/// Класс отвечающий за создание и обслуживания соединения с базой данных. В случае необходимости методы класса
/// синхронизируется таким образом, чтобы работало только одно соединение с базой данных.
/// </summary>
internal class PictureDatabase : IDisposable
{
	#region Fields

	/// <summary>
	/// SQL-запрос получения фотографий из базы
	/// </summary>
	private const string GetNewPhotosQuerry = "SELECT * FROM Pictures order by time desc Limit 100";

	/// <summary>
	/// Параметризованная строка подключения к базе MySql
	/// </summary>
	private const string ConnectionStringTemplate =
		"SERVER={0};PORT={3};DATABASE=arena;UID={1};PASSWORD={2};";

	private readonly MySqlConnection _mySqlConnection;

	private readonly object _syncRoot = new object();

	#endregion

	public bool IsOpen
	{
		get
		{
			lock (_syncRoot)
			{
				return _mySqlConnection.State == System.Data.ConnectionState.Open;
			}
		}
	}
	
	#region Ctor
	public PictureDatabase(ConnectionSettings settings)
	{
		string cs = string.Format(ConnectionStringTemplate, settings.ServerIp, settings.UserName, settings.UserPassword, settings.Port);
		_mySqlConnection = new MySqlConnection(cs);
	}
	#endregion

	#region public API

	/// <summary>
	/// Блокирующий метод, создающий соединение с базой данных
	/// </summary>
	/// <returns>Статус созданного соединения</returns>
	public ConnectionStatus Connect()
	{
		lock (_syncRoot)
		{
			try
			{
				_mySqlConnection.Open();
				return ConnectionStatus.Success;
			}
			catch (MySqlException e)
			{
				switch (e.Number)
				{
					case 0:
						GyrfalconPluginDefinition.Logger.LogInfo("Ошибка соединения с сервером базы данных");
						return ConnectionStatus.Failed;
					case 1045:
						GyrfalconPluginDefinition.Logger.LogInfo("Неправильный логин/пароль");
						return ConnectionStatus.AuthenticationFailed;
				}
			}
			catch (TimeoutException e)
			{
				GyrfalconPluginDefinition.Logger.LogInfoException(e, "Истекло время ожидания операции");
			}

			return ConnectionStatus.Failed;
		}
	}

	/// <summary>
	/// Закрывает соединение с базой данных
	/// </summary>
	public void Disconnect()
	{
		lock (_syncRoot)
		{
			// The lock is re-entrant, so nesting IsOpen inside it does not deadlock.
			if (!IsOpen)
			{
				return;
			}

			_mySqlConnection.Close();
		}
	}

	/// <summary>
	/// Метод запрашивающий записи о последних 100 фотографиях.
	/// </summary>
	/// <returns>Список записей о фотографиях</returns>
	/// <exception cref="InvalidOperationException">Требуется установка соединения с базой, чтобы вызывать данный метод.</exception>
	public Task<List<PictureRecord>> GetRecentPicturesAsync()
	{
		lock (_syncRoot)
		{
			if (!IsOpen)
			{
				throw new InvalidOperationException("Соединение с базой небыло установлено");
			}
		}

		return Task<List<PictureRecord>>.Factory.StartNew(GetNewPhotos);
	}

	private List<PictureRecord> GetNewPhotos()
	{
		lock (_syncRoot)
		{
			try
			{
				return GetNewPhotosInternal();
			}
			catch (TimeoutException e)
			{
				GyrfalconPluginDefinition.Logger.LogInfoException(e, "Истекло время ожидания операции");
			}

			// On a timeout an empty list comes back, which callers cannot tell apart from having
			// no photos.
			return new List<PictureRecord>();
		}
	}

	private List<PictureRecord> GetNewPhotosInternal()
	{
		var getCarsCommand = new MySqlCommand(GetNewPhotosQuerry, _mySqlConnection);
		using (MySqlDataReader reader = getCarsCommand.ExecuteReader())
		{
			if (!reader.HasRows)
			{
				return new List<PictureRecord>();
			}

			var cars = new List<PictureRecord>();
			// A row that fails to parse is logged and skipped, and reading goes on with the next row.
			try
			{
				
				while (reader.Read())
				{
					try
					{
						PictureRecord info = reader.Parse();
						cars.Add(info);
					}
					catch (Exception e)
					{
						GyrfalconPluginDefinition.Logger.LogInfoException(e, "Ошибка при чтении событий из базы");
					}
				}
			}
			catch (Exception e)
			{
				GyrfalconPluginDefinition.Logger.LogInfoException(e, "Ошибка при чтении событий из базы");
			}

			return cars;
		}
	}

	public void Dispose()
	{
		lock (_syncRoot)
		{
			if (_mySqlConnection.State == System.Data.ConnectionState.Open)
				_mySqlConnection.Close();
		}
	}
	#endregion
}
