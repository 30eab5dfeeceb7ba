using System;
using System.Threading;

/// <summary>
/// Счетчик ссылок на общий ресурс. При обнулении счетчика выполняется очистка ресурсов
/// через переданный обратный вызов.
/// </summary>
internal class AllocationScopeCleaner
{
    /// <summary>
    /// Создает новый завершитель.
    /// </summary>
    /// <param name="allocationScopeCleanerCallback">Обратный вызов, который будет
    /// выполнен при очистке ресурсов.</param>
    public AllocationScopeCleaner(Action allocationScopeCleanerCallback)
    {
        _callback = allocationScopeCleanerCallback;
    }


    /// <summary>
    /// Счетчик ссылающихся объектов. При достижении 0 происходит очистка ресурсов.
    /// </summary>
    private int _allocationScopeCleanerReferencedObjectsCount;


    /// <summary>
    /// Callback, который вызывается при необходимости полной очистки.
    /// </summary>
    private readonly Action _callback;


    private bool _disposed;


    /// <summary>
    /// Увеличивает счетчик ссылающихся объектов.
    /// </summary>
    public void AddSharedMemoryAllocationScopeCleanerCounter()
    {
        Interlocked.Increment(ref _allocationScopeCleanerReferencedObjectsCount);
    }


    /// <summary>
    /// Уменьшает счетчик ссылающихся объектов. Если счетчик достиг 0, происходит очистка ресурсов.
    /// </summary>
    public void FreeSharedMemoryAllocationScopeCount()
    {
        // Only the call that takes the count exactly to zero runs Free; a count that goes below
        // zero never triggers it again, and a count that rises again after reaching zero does not
        // undo the cleanup.
        if (Interlocked.Decrement(ref _allocationScopeCleanerReferencedObjectsCount) == 0)
            Free();
    }


    /// <summary>
    /// Освобождает ресурсы завершителя.
    /// Повторный вызов приводит к <see cref="ObjectDisposedException"/>.
    /// </summary>
    public void Free()
    {
        lock (this)
        {
            // A second Free, whether called directly or through a later zero crossing, throws
            // instead of running the callback twice.
            if (_disposed)
                throw new ObjectDisposedException("Попытка очистить уже очищенный объект.");

            _disposed = true;

            // The callback runs while the lock on this instance is held, so it must not wait on
            // another thread that calls Free on the same cleaner.
            _callback();
        }
    }
}
