/*
 * Builds a device controller from the camera's primary stream and rebuilds it as that stream
 * reconnects. Reinitialization picks the first primary stream whose type implements T and starts
 * it if needed. It then waits for that stream to connect, subscribes to its connect and disconnect
 * events and builds the controller. Each build passes a guard flag that is set on entry and
 * cleared only on disconnect. As a result, derived classes see CreateController followed by
 * ControllerReinitialization at most once per connection, and CleanUp after each disconnect.
 */
using System;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;

namespace Basic.Device.CameraService
{
    internal abstract class ControllerWrapperBase<T> where T : class
    {
        private readonly object _initializeLockObj = new object();

        private readonly CameraStreamProvider _cameraServiceProvider;
        private ChannelStreamTypes _channelStreamTypeConnectedWithController;
        /// <summary>
        /// Set when a build begins and cleared only by CleanUpInternal; volatile because the
        /// disconnect path clears it outside the lock.
        /// </summary>
        private volatile bool _isInitializing;

        protected ControllerWrapperBase(CameraStreamProvider cameraServiceProvider)
        {
            _cameraServiceProvider = cameraServiceProvider;
        }

        public void Reinitialization()
        {
            var channelWithAppropriateController =
                _cameraServiceProvider.StreamClasses.FirstOrDefault(
                    IsSubStreamImplementsControllerFactoryAndNotAlternative<T>);
            // FirstOrDefault on a pair type yields a default pair with a null Value when nothing
            // matches, which is how the missing case is detected.
            if (channelWithAppropriateController.Value == null)
            {
                throw new NotImplementedException("Контроллер для данной камеры не реализован");
            }

            _channelStreamTypeConnectedWithController = channelWithAppropriateController.Key;

            if (!_cameraServiceProvider.IsStreamActive(_channelStreamTypeConnectedWithController))
            {
                _cameraServiceProvider.StartStream(_channelStreamTypeConnectedWithController);
            }

            var subStream = _cameraServiceProvider.GetStream(_channelStreamTypeConnectedWithController);
            //если подпоток супопоток а реальное подключение не проиосходит 
            if (!subStream.IsConnected)
            {
                var subStreamConnectedEvent = new AutoResetEvent(false);
                void OnSubStreamFirstConnected(object s, object a) { subStreamConnectedEvent.Set(); }
                subStream.Connected += OnSubStreamFirstConnected;
                try
                {
                    // IsConnected is checked again after subscribing so a connection made between
                    // the first check and the subscription is not missed during the 15000 ms wait.
                    if (!subStream.IsConnected && !subStreamConnectedEvent.WaitOne(15000))
                    {
                        throw new TimeoutException("Не удалось проинициализировать контроллер за указанный интервал времени");
                    }
                }
                finally
                {
                    subStream.Connected -= OnSubStreamFirstConnected;
                    subStreamConnectedEvent.Dispose();
                }
            }

            // These handlers are removed before being added, so calling Reinitialization twice on one
            // stream keeps a single subscription of each.
            subStream.Connected -= OnSubStreamConnected;
            subStream.Disconnected -= OnSubStreamDisconnected;
            subStream.Connected += OnSubStreamConnected;
            subStream.Disconnected += OnSubStreamDisconnected;

            ControllerReinitializationInternal(subStream);
        }

        private void ControllerReinitializationInternal(object sender)
        {
            try
            {
                //защита от рекурсивного вызова
                lock (_initializeLockObj)
                {
                    // A Connected event arriving after a build has started returns here; the flag
                    // is not reset when a build fails, so only a disconnect allows another build.
                    if (_isInitializing)
                    {
                        return;
                    }
                    _isInitializing = true;
                }

                // The sender is the stream object itself, which must implement T; the Connected
                // handler passes its sender through unchanged.
                var controllerFactory = sender as T;
                if (controllerFactory == null)
                {
                    throw new InvalidCastException("Попытка использовать некорректный тип сабстрима для инициализации контроллера");
                }

                CreateController(controllerFactory);
                ControllerReinitialization();
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogFacade.LogExceptionMessage(ex, "Ошибка при реинициализации контроллера", "{09238BD3-CFF5-433B-93EF-D215E303F94C}");
            }
        }

        private void OnSubStreamConnected(object s, object a)
        {
            ControllerReinitializationInternal(s);
        }

        private void OnSubStreamDisconnected(object s, object a)
        {
            CleanUpInternal();
        }

        private void CleanUpInternal()
        {
            try
            {
                _isInitializing = false;
                CleanUp();
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogFacade.LogExceptionMessage(ex, "Ошибка при освобождении ресурсов контроллера", "{6BFED4B3-2FAE-4ECA-A660-C198C92A82B4}");
            }
        }

        private static bool IsSubStreamImplementsControllerFactoryAndNotAlternative<T0>(
            System.Collections.Generic.KeyValuePair<ChannelStreamTypes, System.Type> subStreamInfo)
        {
            // Matches only entries whose key maps to the primary stream type and whose stream type
            // has T0 among the interfaces returned by GetInterfaces.
            return subStreamInfo.Key.ToStreamType() == StreamTypes.Primary
                && subStreamInfo.Value != null
                    && subStreamInfo.Value.GetInterfaces().Any(y => y == typeof(T0));
        }

        protected abstract void CreateController(T controllerFactory);
        protected abstract void ControllerReinitialization();
        public abstract void CleanUp();
    }
}
