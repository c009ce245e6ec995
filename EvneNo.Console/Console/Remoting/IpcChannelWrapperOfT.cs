/*
 * Creates a remoting channel through a factory supplied by a subclass and registers it with
 * ChannelServices for the wrapper's lifetime. Dispose unregisters the channel again.
 */
using System;
using System.Runtime.Remoting.Channels;

namespace EvneNo.Console.Remoting
{
    public class IpcChannelWrapper<T> : IDisposable where T : class, IChannel
    {
        protected IpcChannelWrapper(Func<T> creator)
        {
            if (creator == null)
            {
                throw new ArgumentNullException("creator");
            }

            Channel = creator();

            if (Channel == null)
            {
                throw new ApplicationException();
            }

            // Registers without ensureSecurity: Mono refuses a secured IPC channel. Registration
            // happens only after the null check, so a failed creation never leaves a channel
            // registered.
            ChannelServices.RegisterChannel(Channel, false);
        }

        public T Channel { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // With disposing false nothing is released, so only an explicit Dispose unregisters
            // the channel.
            if (!disposing)
                return;

            try
            {
                if (Channel != null)
                {
                    ChannelServices.UnregisterChannel(Channel);
                    // Clearing the property makes a second Dispose skip unregistering.
                    Channel = null;
                }
            }
            catch (Exception exception)
            {
                // Failures are logged and swallowed, so Dispose does not throw, and Channel stays
                // set if UnregisterChannel throws.
                exception.LogException();
            }
        }
    }
}
