using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Console.Core.Sync.Network
{
	/// <summary>
	/// Example
	/// Step 1: Create an object derived from ListenerAbs
	/// Step 2: Override virtual methods as needed.
	/// Step 3: Instantiate the object and call "Start".
	/// Step 4: When done call an instance of Dispose.
	/// </summary>
	internal abstract class ListenerAbs : IDisposable
	{
		private const int BUFFER_SIZE = 1024;
		private TcpListener _listener;
		private ManualResetEvent _acceptClientStoppedEvent;
		protected bool _stop;
		private bool _running;

		protected abstract void OnStart();
		protected abstract void OnListenerException(Exception ex);
		protected abstract void OnClientAccepted(TcpClient client);
		protected abstract void OnDispose();
		protected abstract void OnStop();
		public bool IsRunning { get { return _running; } }
		/// <summary>
		/// Serializes Start, Stop and Dispose. The accept callback never takes this lock, so
		/// waiting under it cannot deadlock.
		/// </summary>
		private object _lock = new object();

		public ListenerAbs()
		{
			_acceptClientStoppedEvent = new ManualResetEvent(false);
		}

		~ListenerAbs()
		{
			Dispose();
		}

		public void Dispose()
		{
			lock (_lock)
			{
				// The event being null marks the object as disposed, so repeated calls do nothing.
				if (this._acceptClientStoppedEvent != null)
				{
					_Stop_();
					OnDispose();
					_listener = null;
					this._acceptClientStoppedEvent.Close();
					this._acceptClientStoppedEvent = null;
				}
			}
		}

		/// <summary>
		/// Starts listening on the given address and port.
		/// </summary>
		/// <param name="ipAddress"></param>
		/// <param name="port"></param>
		public void Start(IPAddress ipAddress, int port)
		{
			lock (_lock)
			{
				// Calling Start while running first stops the current listener.
				_Stop_();
				this.OnStart();
				// Cleared so the next stop waits for this listener's own callback.
				this._acceptClientStoppedEvent.Reset();
				_listener = new TcpListener(ipAddress, port);
				_listener.ExclusiveAddressUse = true;
				_listener.Start();
				_listener.BeginAcceptTcpClient(new AsyncCallback(AcceptClient), _listener);
				_running = true;
			}
		}

		public void Stop()
		{
			lock (_lock)
			{
				_Stop_();
				OnStop();
			}
		}

		private void _Stop_()
		{
			if (!_running)
				return;
			_stop = true;
			_listener.Stop();
			// Stopping the listener completes the pending accept. Its callback sees _stop, sets
			// the event and clears the flag.
			this._acceptClientStoppedEvent.WaitOne();
			_running = false;
		}

		// Called when a client accepted by the TcpListener
		private void AcceptClient(IAsyncResult ar)
		{
			TcpListener listener = ar.AsyncState as TcpListener;
			try
			{
				using (TcpClient client = listener.EndAcceptTcpClient(ar))
				{
					// Re-armed before handling, so a slow OnClientAccepted does not block new
					// connections. The client is disposed when the handler returns.
					listener.BeginAcceptTcpClient(new AsyncCallback(AcceptClient), listener);
					if (!_stop && client != null)
					{
						this.OnClientAccepted(client);
					}
				}
			}
			catch (Exception ex)
			{
				// Errors raised while stopping are expected and are not reported.
				if (!_stop)
				{
					this.OnListenerException(ex);
				}
				else
				{
					// Only the accept that the stop ends signals it: a callback still handling a
					// client when the stop came must not take the flag from it.
					this._acceptClientStoppedEvent.Set();
					_stop = false;
				}
			}
		}
	}
}
