/*
 * Runs catalog reads and writes for car records and groups on long-running tasks, so callers can
 * await them without blocking. Each private worker opens its own CarCatalogStorage in a using
 * block, makes one storage call, and turns a false result into a CarException that surfaces when
 * the task is awaited. The constructor initializes storage once and stops the command channel if
 * that fails.
 */
using PlateRecognition;
using PlateRecognition.Common;
using System;
using System.Threading.Tasks;

internal class CarService : ICarDataStore
{
    /// <summary>
    /// Kept so every operation can open a new storage connection with the same configuration.
    /// </summary>
    private readonly FirebirdSettings _settings;
    private readonly object _lock = new object();

    public CarService( FirebirdSettings settings, ICarCommandChannel commandChannel )
    {
        _settings = settings;
        lock( _lock )
        {
            // On a false result the command channel is stopped, but the constructor still
            // completes and returns the instance.
            if( !CarCatalogStorage.Init( _settings ) )
                commandChannel.Stop();
        }
    }

    /// <summary>
    /// LongRunning hints the scheduler to run the blocking storage call on a dedicated thread
    /// instead of tying up a thread-pool worker.
    /// </summary>
    public async Task<CarGroupSnapshot> LoadSnapshotAsync() =>
        await Task.Factory.StartNew( GetData, TaskCreationOptions.LongRunning );

    public async Task AddRecordAsync( CarRecord car ) =>
        await Task.Factory.StartNew( () => AddCar( car ), TaskCreationOptions.LongRunning );

    public async Task UpdateRecordAsync( CarRecord car ) =>
        await Task.Factory.StartNew( () => RemoveCar( car ), TaskCreationOptions.LongRunning );

    public async Task DeleteRecordAsync(CarRecord car)
        => await Task.Factory.StartNew(() => UpdateCar(car), TaskCreationOptions.LongRunning);

    public async Task AddGroupAsync( CarGroup group ) =>
        await Task.Factory.StartNew( () => AddGroup( group ), TaskCreationOptions.LongRunning );

    public async Task UpdateGroupAsync( CarGroup group ) =>
        await Task.Factory.StartNew( () => RemoveGroup( group ), TaskCreationOptions.LongRunning );

    public async Task DeleteGroupAsync(CarGroup group)
        => await Task.Factory.StartNew(() => UpdateGroup(group), TaskCreationOptions.LongRunning);

    /// <summary>
    /// The exception is thrown inside the task, so the caller sees it when awaiting; its message is
    /// only the operation name.
    /// </summary>
    private void AddCar( CarRecord car )
    {
        using( var conn = new CarCatalogStorage( _settings ) )
            if( !conn.InsertCar( car ) )
                throw new CarException( "AddCar" );
    }

    private void RemoveCar( CarRecord car )
    {
        using( var conn = new CarCatalogStorage( _settings ) )
            if( !conn.DeleteCar( car ) )
                throw new CarException( "RemoveCar" );
    }

    private void UpdateCar(CarRecord car)
    {
        using (var conn = new CarCatalogStorage(_settings))
            if (!conn.UpdateCar(car))
                throw new CarException("UpdateCar");
    }

    private void AddGroup( CarGroup group )
    {
        using( var conn = new CarCatalogStorage( _settings ) )
            if( !conn.InsertGroup( group ) )
                throw new CarException( "AddGroup" );
    }

    private void RemoveGroup( CarGroup group )
    {
        using( var conn = new CarCatalogStorage( _settings ) )
            if( !conn.DeleteGroup( group ) )
                throw new CarException( "RemoveGroupAsync" );
    }

    private void UpdateGroup(CarGroup group)
    {
        using (var conn = new CarCatalogStorage(_settings))
            if (!conn.UpdateGroup(group))
                throw new CarException("UpdateGroupAsync");
    }

    /// <summary>
    /// The connection is disposed as soon as LoadCatalog returns its snapshot.
    /// </summary>
    private CarGroupSnapshot GetData() { using( var conn = new CarCatalogStorage( _settings ) ) return conn.LoadCatalog(); }
}
