/*
 * Host channel handler: Construct resolves IUserInteractiveService from the locator, Release does
 * nothing, and Run creates the main LogPackUtilWindow, keeps it in a field and shows it.
 */
using Gardalor.IoC;
using System.Windows;
using GUISDK;

namespace LogPackUtil
{
    internal class LogPackUtilConstructor : IChannelEvents
    {
        private Window _window;

        public void Construct(IServiceLocator serviceLocator)
        {
            serviceLocator.Resolve<IUserInteractiveService>();
        }

        public void Release()
        {
        }

        public void Run(ApplicationTerminator appTerminator)
        {
            _window = new LogPackUtilWindow();
            _window.Show();
        }
    }
}
