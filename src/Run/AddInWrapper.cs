/*
 * Runs one add-in: the constructor builds a typed OutlookContext, installs the participant
 * resolver and a module manager, and optionally traps unhandled exceptions. Run checks
 * ShouldBeActivated, calls the overridable Initialize, and only on success creates each discovered
 * module through the ModuleBuilder factory, gives typed modules the context, adds them to the
 * manager, initializes them by priority and raises Initialized. Errors while loading, initializing
 * or disposing a module are reported as events. ShutDown disposes the modules, then calls the
 * overridable ShutDown hook.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using QuabeLio.Modules;
using System.Reflection;
using Tallerel;
using System.Windows.Forms;
using System.Threading;
using System.Linq;

namespace QuabeLio.Run
{
	/// <summary>
	/// A class that wraps the main flow of a add-in implementation.
	/// </summary>
	/// <typeparam name="T">Any implementation of <see cref="IOutlookAddIn"/></typeparam>
	public class AddInWrapper<T> : IRunable where T : IOutlookAddIn
	{
		#region Defintions
		/// <summary>
		/// Forwards the manager's three abstract hooks to the wrapper's virtual methods, so
		/// AddInWrapper subclasses control module filtering and error handling by overriding those.
		/// </summary>
		private class AddInModuleManager<U> : ModuleManager where U : IOutlookAddIn
		{
			#region Fields
			private readonly AddInWrapper<U> _runner;
			#endregion

			#region Ctors
			public AddInModuleManager(AddInWrapper<U> runner)
			{
				_runner = runner;
			}
			#endregion

			#region Overridden methods
			/// <summary>
			/// Queries the runner's <see cref="AddInWrapper{T}.IsModuleAllowedToRun"/>.
			/// </summary>
			protected override bool IsAllowedToRun(IAddInModule module)
			{
				return _runner.IsModuleAllowedToRun(module);
			}

			protected override void OnModuleExceptionOccurred(ModuleExceptionEventArgs e)
			{
				_runner.OnModuleExceptionOccurred(e);
			}

			protected override void OnModuleInitializationFailureOccurred(ModuleInitializationFailureEventsArgs e)
			{
				_runner.OnModuleInitializationFailed(e);
			}
			#endregion
		}
		#endregion

		#region Events
		public event EventHandler Initialized;
		public event EventHandler InitializationFailed;
		public event EventHandler<ModuleInitializationFailureEventsArgs> ModuleInitializationFailed;
		public event EventHandler<ModuleExceptionEventArgs> ModuleExceptionOccurred;
		public event EventHandler<UnhandledExceptionEventArgs> UnhandledExceptionOccurred;
		#endregion


		#region Fields
		private readonly ModuleManager moduleManager;
		#endregion

		#region Properties
		public IOutlookAddIn AddIn { get; private set; }
		public IOutlookContext<T> Context { get; private set; }
		#endregion




		/// <summary>
		/// Ctor
		/// </summary>
		public AddInWrapper(IOutlookAddIn addIn, bool trapUnhandledExceptions)
		{
			if (addIn == null)
			{
				throw new ArgumentNullException("addIn");
			}
			AddIn = addIn;
			// AddIn must already be set here, because CreateContext passes it to the
			// OutlookContext constructor.
			Context = CreateContext();
			// Set participants resolver
			Extensions.ParticipantResolver = () => addIn.CreateParticipantResolver();
			moduleManager = new AddInModuleManager<T>(this);
			if (trapUnhandledExceptions)
			{
				TrapUnhandledExceptions();
			}
		}

		/// <summary>
		/// Runs the add-in.
		/// </summary>
		void IRunable.Run()
		{
			// When this returns false nothing else runs: no modules load and neither Initialized
			// nor InitializationFailed is raised.
			if (AddIn.ShouldBeActivated(Context))
			{
				var initializationResult = Initialize();
				if (initializationResult.Success)
				{
					LoadModules();
					InitializeLoadedModules();
					OnInitialized();
				}
				else
				{
					// Subscribers receive EventArgs.Empty; the result's Message reaches only
					// overrides of OnIntializationFailed.
					OnIntializationFailed(initializationResult);
				}
			}
		}

		void IRunable.ShutDown()
		{
			// Modules are disposed before the subclass ShutDown hook runs, so the hook sees them
			// already disposed.
			moduleManager.Dispose();
			ShutDown();
		}



		/// <summary>
		/// Runs when the add-in is about the be shut down.
		/// </summary>
		protected virtual void ShutDown()
		{

		}

		/// <summary>
		/// Initializes the add-in host before <see cref="GetModuleTypes"/> and <see cref="InitializeLoadedModules"/> are called.
		/// The default behavior does nothing and Returns <see cref="AddInInitializationResult.OK"/>.
		/// </summary>
		protected virtual AddInInitializationResult Initialize()
		{
			return AddInInitializationResult.OK();
		}

		/// <summary>
		/// Gets all possible module types in the add-in. The runner does not care of the extent these modules are meant to be loaded.
		/// An implementing subclass can arbitrarily decide when and which modules to load.
		/// </summary>
		protected virtual IEnumerable<Type> GetModuleTypes()
		{
			// Scans only public types of the assembly defining the add-in's runtime type, keeping
			// concrete classes that pass IsA<IAddInModule>; evaluation is deferred until
			// LoadModules enumerates.
			var types = AddIn
				.GetType()
				.Assembly
				.GetExportedTypes()
				.Where(t => t.IsClass && !t.IsAbstract && t.IsA<IAddInModule>());
			foreach (var type in types)
			{
				yield return type;
			}
		}


		#region Private methods
		private void LoadModules()
		{
			foreach (var type in GetModuleTypes())
			{
				// Each type gets its own try, so a failing factory, preparation or AddModule is
				// reported as a Loading exception and later types still load.
				try
				{
					// Create instance using the selected factory
					IAddInModule module = ModuleBuilder.Current.GetModuleFactory().GetModuleInstance(type);
					// Set contex if usable
					var usableModule = module as AddInModuleBase<T>;
					// Only modules deriving from AddInModuleBase<T> with this same T get the
					// context; other modules are added without it.
					if (usableModule != null)
					{
						usableModule.Context = Context;
					}
					PrepareModuleForInitialization(module);
					// Add to the collection
					moduleManager.AddModule(module);
				}
				catch (Exception ex)
				{
					OnModuleExceptionOccurred(new ModuleExceptionEventArgs(type, ex, ModuleExceptionKind.Loading));
				}

			}
		}

		/// <summary>
		/// Runs after the context is set and before the module joins the manager; throwing here
		/// keeps that module out of the manager.
		/// </summary>
		protected virtual void PrepareModuleForInitialization(IAddInModule module)
		{
			// Default behavior does nothing
		}

		private IOutlookContext<T> CreateContext()
		{
			var contextType = typeof(OutlookContext<>).MakeGenericType(typeof(T));
			try
			{
				return (IOutlookContext<T>)Activator.CreateInstance(contextType, AddIn);
			}
			catch (TargetInvocationException ex)
			{
				// Activator wraps constructor exceptions in TargetInvocationException; writing the
				// inner trace into the private _remoteStackTraceString field keeps the
				// constructor's stack when the inner exception is rethrown.
				FieldInfo remoteStackTraceString = typeof(Exception).GetField("_remoteStackTraceString", BindingFlags.Instance | BindingFlags.NonPublic);
				remoteStackTraceString.SetValue(ex.InnerException, ex.InnerException.StackTrace + Environment.NewLine);
				throw ex.InnerException;
			}
		}

		private void InitializeLoadedModules()
		{
			moduleManager.InitializeModules();
		}


		private void TrapUnhandledExceptions()
		{
			// CatchException routes Windows Forms UI-thread exceptions to
			// Application.ThreadException; the AppDomain event covers exceptions from other
			// threads.
			Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			Application.ThreadException += Application_ThreadException;
		}

		void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			OnUnhandledExceptionOccurred(e);
		}

		void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			var args = new UnhandledExceptionEventArgs(e.Exception, false);
			OnUnhandledExceptionOccurred(args);
		}

		#endregion

		/// <summary>
		/// Returning false skips that module's Initialize, but it stays in the manager and is still
		/// disposed at shutdown.
		/// </summary>
		protected virtual bool IsModuleAllowedToRun(IAddInModule module)
		{
			return true;
		}
		#region Event invokation
		protected virtual void OnInitialized()
		{
			// Copying the delegate first means a handler removed after the null check cannot cause
			// a null invocation.
			var handlers = Initialized;
			if (handlers != null)
			{
				handlers(this, EventArgs.Empty);
			}
		}

		protected virtual void OnIntializationFailed(AddInInitializationResult initializationResult)
		{
			var handlers = InitializationFailed;
			if (handlers != null)
			{
				handlers(this, EventArgs.Empty);
			}
		}

		protected virtual void OnModuleInitializationFailed(ModuleInitializationFailureEventsArgs e)
		{
			var handlers = ModuleInitializationFailed;
			if (handlers != null)
			{
				handlers(this, e);
			}
		}


		protected virtual void OnModuleExceptionOccurred(ModuleExceptionEventArgs e)
		{
			var handlers = ModuleExceptionOccurred;
			if (handlers != null)
			{
				handlers(this, e);
			}
		}

		protected virtual void OnUnhandledExceptionOccurred(UnhandledExceptionEventArgs e)
		{
			var handlers = UnhandledExceptionOccurred;
			if (handlers != null)
			{
				handlers(this, e);
			}
		}
		#endregion
	}
}
