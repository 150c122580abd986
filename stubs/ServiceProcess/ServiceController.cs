// Plain stand-in for System.ServiceProcess.ServiceController, whose Mono version is not implemented on Linux.
// The only service the application controls is MSDTC, which has no host here (SQLite needs no distributed
// transactions): a service is reported running, and starting, stopping or waiting for it does nothing.
using System;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController
    {
        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status { get { return ServiceControllerStatus.Running; } }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
        }
    }
}
