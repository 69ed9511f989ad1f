/*
 * Declares a port result record and the parameterless delegate used for Dispatcher calls.
 */
using System;

namespace SolvoLio
{
    public struct PortDetails
    {
        public String Response;
        public String PortName;
        public int BaudRate;
    }

    delegate void Invoker();

}
