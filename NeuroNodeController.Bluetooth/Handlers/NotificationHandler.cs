/*
 * Handle() logs the raw bytes as hex, calls the subclass's Parse to decode Bytes into a typed
 * value, logs that value and passes it to the subclass's Handle(T). Bytes, the connection and the
 * DAOs are set from outside before Handle() is called, since Parse and Handle read them.
 */
using NeuroNodeController.Bluetooth.Commands;
using NeuroNodeController.Bluetooth.Utils;
using NeuroNodeController.Data.Interfaces;
using Serilog;
using System;

namespace NeuroNodeController.Bluetooth.Handlers
{
    public abstract class NotificationHandler<T> 
    {
        public INeuroNodeConnection Connection { get; set; }
        public INeuroNodeInfoDao NeuroNodeInfoDao { get; set; }
        public INeuroNodeProfileDao NeuroNodeProfile { get; set; }

        public Byte[] Bytes { get; set; }

        /// <summary>
        /// When log is on, logVerbose picks Verbose over Debug level for both messages.
        /// </summary>
        protected Boolean log = true;
        protected Boolean logVerbose = false;

        protected Command command = null;

        public NotificationHandler() : this(null)
        {

        }

        public NotificationHandler(Command command)
        {
            this.command = command;
        }

        public void Handle()
        {
            if (log)
            {
                if (logVerbose)
                {
                    Log.Verbose(GetType().Name + " parse : " + this.Bytes.ToHex());
                }
                else
                {
                    Log.Debug(GetType().Name + " parse : " + this.Bytes.ToHex());
                }
            }

            T t = Parse();

            if (log)
            {
                if (logVerbose)
                {
                    Log.Verbose(GetType().Name + " handle : " + t);
                }
                else
                {
                    Log.Debug(GetType().Name + " handle : " + t);
                }
            }

            Handle(t);
        }

        public abstract void Handle(T value);

        public abstract T Parse();

        /// <summary>
        /// True only when the command given to the constructor is a ReadCommand; the parameterless
        /// constructor leaves it null, giving false.
        /// </summary>
        public Boolean HandlesReadCommand()
        {
            return command != null && command is ReadCommand;
        }
    }
}
