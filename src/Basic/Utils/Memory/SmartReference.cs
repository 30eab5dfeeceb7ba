/*
 * Shares one disposable object among several holders by counting them: the creator owns the first
 * reference, each AddSubscriber adds one, and the RemoveSubscriber that brings the count to zero
 * disposes the object. Counting uses Interlocked, so holders can add and remove from different
 * threads. After disposal, the Object getter throws ObjectDisposedException.
 */
using System;
using System.Threading;
using Basic.Exceptions.BasicExceptions;

namespace Basic.Utils.Memory
{
    class SmartReference<T> where T: IDisposable
    {
        int _subscribersCount;
        bool _objectDisposed;

        readonly T _object;

        public T Object
        {
            get
            {
                if (_objectDisposed)
                {
                    throw new ObjectDisposedException(@"Объект уже разрушен");
                }

                return _object; }

        }

        public SmartReference(T @object)
        {
            _object = @object;

            _subscribersCount = 1;
        }

        /// <summary>
        /// Returns the new count. An add after disposal still increments the count but does not
        /// revive the object.
        /// </summary>
        public int AddSubscriber()
        {
            return Interlocked.Increment(ref _subscribersCount);
        }

        public int RemoveSubscriber()
        {
            var subscribersCount = Interlocked.Decrement(ref _subscribersCount);

            // Only the exact transition to zero disposes, so extra removals drive the count
            // negative without a second Dispose. A failure in Dispose is logged and swallowed,
            // except OutOfMemoryException, which is rethrown; either way the object stays marked
            // as disposed.
            if (subscribersCount == 0)
            {
                _objectDisposed = true;

                try
                {
                    T obj = _object;
                    obj.Dispose();
                }
                catch (OutOfMemoryException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    LogFacade.LogExceptionMessage(ex, @"Произошла ошибка при разрушении объекта", "{DF566209-A95E-4D33-B1FE-8E7F14E6B2CC}");
                }
            }

            return subscribersCount;
        }
    }
}
