/*
 * Wraps the .NET Remoting IPC client and server channels. Each constructor hands the generic base
 * a lambda that builds the concrete channel. The server wrapper adds its own disposal step that
 * stops listening.
 */
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Services;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EvneNo.Console.Remoting
{
	public class IpcClientChannelWrapper : IpcChannelWrapper<IpcClientChannel>
	{
		public IpcClientChannelWrapper() :
			base(() => new IpcClientChannel(new Hashtable { { "name", "ipc client" } }, null))
		{
		}
	}

	public class IpcServerChannelWrapper : IpcChannelWrapper<IpcServerChannel>
	{
		/// <summary>
		/// The server channel authorizes the account name translated from the well-known world SID,
		/// so members of that group may connect to the port.
		/// </summary>
		public IpcServerChannelWrapper(string portName) :
			base(() => new IpcServerChannel(new Hashtable { { "portName", portName }, { "authorizedGroup", new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)).Value } },
	        sinkProvider: null))
		{
		}

		/// <summary>
		/// Listening stops only on explicit disposal. A failure there is logged, not rethrown, and
		/// the finally block runs base disposal on every path.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!disposing)
					return;

				try
				{
					Channel?.StopListening(null);
				}
				catch (Exception e)
				{
					ExceptionHelper.LogException(e);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}

}
