/*
 * Entry point that runs the monitoring agent as a Windows service through Topshelf. It builds a
 * MonitoringHost from a SylaFenAgent and ConfigReaderModule, starts and stops that host along with
 * the service, and names the service from AgentSettings.
 */
using Topshelf;

internal class Program
{
    static void Main()
    {
        HostFactory.Run(
            x =>
                {
                    x.Service<MonitoringHost>(
                        sc =>
                            {
                                SylaFenAgent sylaFen =
                                    new SylaFenAgent();
                                sc.ConstructUsing(
                                    settings => MonitoringHost.Create<ConfigReaderModule>(sylaFen));

                                sc.WhenStarted(
                                    tc =>
                                        {
                                            tc.Start();
                                        });
                                sc.WhenStopped(
                                    tc =>
                                        {
                                            tc.Stop("");
                                        });
                            });

                    x.RunAsLocalSystem();
                    x.StartAutomatically();
                    // Topshelf restarts the service one minute after the first, the second and
                    // each later failure, and resets the failure count after one day.
                    x.EnableServiceRecovery(
                        configurator =>
                            {
                                configurator.RestartService(1);
                                configurator.RestartService(1);
                                configurator.RestartService(1);
                                configurator.SetResetPeriod(1);
                            });

                    // One instance name serves as the description, display name and service name,
                    // so installed instances differ only by this setting.
                    string instanceName = AgentSettings.ServiceInstanceName;
                    x.SetDescription(instanceName);
                    x.SetDisplayName(instanceName);
                    x.SetServiceName(instanceName);
                });
    }
}
