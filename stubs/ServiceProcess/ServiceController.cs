/*
 * Stand-in for the framework's System.ServiceProcess, whose ServiceController Mono does not implement
 * on Linux. It knows one Windows service, the task scheduler's "Schedule": Running when
 * TASKSCHEDULER_ROOT names an existing directory (the scheduler stand-in's store), otherwise Stopped.
 */
using System.IO;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, Running = 4 }

    public class ServiceController : IDisposable
    {
        private readonly string _name;

        public ServiceController(string name)
        {
            _name = name;
        }

        public ServiceControllerStatus Status
        {
            get
            {
                bool running = _name == "Schedule" && Directory.Exists(Environment.GetEnvironmentVariable("TASKSCHEDULER_ROOT"));
                return running ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Dispose()
        {
        }
    }
}
