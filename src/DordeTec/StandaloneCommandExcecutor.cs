/*
 * Runs the two standalone commands, -run_client and -run_config, which start the client or the
 * configurator against the local server on port 8080 as a native user. Up to three positional
 * arguments give the user, the password and extra command-line arguments; missing ones become
 * empty strings. Any other command name throws UnknownCommandException.
 */
namespace DordeTec
{
    using System;
    using Gardalor;
    using Gardalor.Configurator;
    using DordeTec.Utils;

    internal class StandaloneCommandExcecutor: ICommandExecuctor
    {
        public void ExcecuteCommand(Command command)
        {
            var parameters = command.Arguments;

            // Names are compared exactly, so any difference in case or spacing falls through to
            // the exception.
            if (command.Name == "-run_client")
            {
                var user = string.Empty;
                var password = string.Empty;
                var additionalCommandLineArgs = string.Empty;

                // Arguments beyond the third are ignored.
                if (parameters.Length != 0)
                {
                    user = GetParameter(parameters[0]);
                }

                if (parameters.Length > 1)
                {
                    password = GetParameter(parameters[1]);
                }

                if (parameters.Length > 2)
                {
                    additionalCommandLineArgs = GetParameter(parameters[2]);
                }

                RunClient(user, password, additionalCommandLineArgs);
                return;
            }
            if (command.Name == "-run_config")
            {
                var user = string.Empty;
                var password = string.Empty;
                var additionalCommandLineArgs = string.Empty;

                if (parameters.Length != 0)
                {
                    user = GetParameter(parameters[0]);
                }

                if (parameters.Length > 1)
                {
                    password = GetParameter(parameters[1]);
                }

                if (parameters.Length > 2)
                {
                    additionalCommandLineArgs = GetParameter(parameters[2]);
                }

                RunConfigurator(user, password, additionalCommandLineArgs);
                return;
            }

            throw new UnknownCommandException(command);
        }

        private void RunClient(string user, string password, string additionalCommandLineArgs)
        {
            // The address, port and user type are fixed; only the user name, password and extra
            // arguments come from the command.
            var credentials = new UserCredentials("127.0.0.1", 8080, user, password, UserType.Native);
            var clientLauncher = new ExternalClientLauncher();
            clientLauncher.StartClient(credentials, additionalCommandLineArgs);
        }

        private void RunConfigurator(string user, string password, string additionalCommandLineArgs)
        {
            var credentials = new UserCredentials("127.0.0.1", 8080, user, password, UserType.Native);
            StartConfiguratorHelper.LaunchConfigurator(credentials, additionalCommandLineArgs);
        }

        /// <summary>
        /// Returns the text after the first double quote, up to the next one or the end; an
        /// argument without quotes is returned unchanged. For example, user="admin" splits into
        /// user=, admin and an empty piece, giving admin.
        /// </summary>
        private string GetParameter(string param)
        {
            var values = param.Split(new[] { '"' });
            return values.Length < 2 ? param : values[1];
        }
    }
}
