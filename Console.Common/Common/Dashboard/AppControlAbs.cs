namespace Console.Common.Dashboard
{
	using System;
	using System.Data.Sql;
	using System.Windows.Forms;
	using Console.Common.DashUI;
	using DataAccess;
	using Console.Model;

	public abstract class AppControlAbs : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Logic is only created when requested, so it may be null afterwards.
		/// </summary>
		public AppControlAbs(AppInfo info, bool useControlLogic)
		{
			AppInfo = info;
			if (useControlLogic)
			{
				Logic = new ControlLogic();
				Logic.AppInfo = info;
			}
		}

		#endregion

		#region Methods

		public abstract void DBOpen(string fileName, AppInfo info, bool append);

		public void Dispose()
		{
			// Guards against repeated calls so cleanup and disposal run once.
			if (_disposed) return;
			_disposed = true;
			// Derived cleanup runs first, while Logic and the view still exist.
			OnCleanup();
			// Each disposal is isolated so a failure in Logic still lets the view be disposed.
			try
			{
				if (Logic != null) Logic.Dispose();
			}
			catch
			{
			}
			try
			{
				if (_app != null) _app.Dispose();
			}
			catch
			{
			}
			// Harmless here, since this class declares no finalizer.
			GC.SuppressFinalize(this);
		}

		//Don't tuch the app view. This is a do nothing function for the derived class
		public virtual void OnModifyFieldInfo()
		{
		}

		//Don't tuch the app view. This is a do nothing function for the derived class
		public virtual bool OnStart()
		{
			return true;
		}

		//Don't tuch the app view. This is a do nothing function for the derived class
		public virtual void OnKeyUpPreview(int k)
		{
		}

		//Don't tuch the app view. This is a do nothing function for the derived class
		public virtual void OnMouseMove()
		{
		}

		//Don't tuch the app view. This is a do nothing function for the derived class
		public virtual void OnKeyPressPreview(char c)
		{
		}

		#endregion
		protected virtual void OnCleanup()
		{
		}

		#region Properties

		//Critical: This will create the app view and the Dispose() function will destroy it.
		public IAppView App
		{
			get
			{
				// The view is created lazily on first access, and OnViewCreated runs only that one
				// time.
				if (_app == null)
				{
					_app = GetNewViewInstance();
					OnViewCreated();
				}
				return _app;
			}
		}

		protected abstract IAppView GetNewViewInstance();
		protected abstract void OnViewCreated();
			
		public AppInfo AppInfo {get; private set; }

		public ControlLogic Logic { get; private set; } 

		#endregion

		#region Data

		IAppView _app;
		bool _disposed;

		#endregion
	}
}
