/*
 * Keeps add-in modules in an ordered bag whose comparison puts higher InitializationOrderAttribute
 * priority first, then initializes and disposes them in enumeration order. Subclasses choose
 * through IsAllowedToRun which modules get initialized, and receive module exceptions and non-None
 * statuses through the abstract callbacks. Dispose covers every added module, including ones never
 * allowed to run.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Tallerel;
using QuabeLio.Modules;

namespace QuabeLio.Run
{
	internal abstract class ModuleManager : IDisposable
	{
		#region Fields
		private readonly Tallerel.Collections.OrderedBag<IAddInModule> _modules;
		#endregion

		#region Abstract methods
		protected abstract bool IsAllowedToRun(IAddInModule module);
		protected abstract void OnModuleExceptionOccurred(ModuleExceptionEventArgs e);
		protected abstract void OnModuleInitializationFailureOccurred(ModuleInitializationFailureEventsArgs e);
		#endregion

		#region Ctor
		protected ModuleManager()
		{
			// Compares module2's priority to module1's to reverse the order: for module1 at 10000
			// and module2 at 0, 0.CompareTo(10000) is -1, so module1 sorts first.
			Comparison<IAddInModule> comparer = (module1, module2) =>
			{
				int module1Priority = GetModulePriority(module1);
				return GetModulePriority(module2).CompareTo(module1Priority);
			};
			_modules = new Tallerel.Collections.OrderedBag<IAddInModule>(comparer);
		}
		#endregion

		#region Public methods
		public void AddModule(IAddInModule module)
		{
			_modules.Add(module);
		}     
		
		public void InitializeModules()
		{
			Log.Info(ApplicationLogEvents.InitializedModulesStarted, "Initialized modules started.");
			var modulesInitializationTimer = Stopwatch.StartNew();
			var singleModuleTimer = Stopwatch.StartNew();
			foreach (var module in _modules)
			{
				Log.Info(ApplicationLogEvents.IsAllowedToRunModule, "Checking if allowed to run module", new{Module = module.Name});
				if (IsAllowedToRun(module))
				{
					InitializeModule(module);
					Log.Info(ApplicationLogEvents.InitializedSingleModule, "Initialized single module.", new { Time = singleModuleTimer.ElapsedMilliseconds, Module = module.Name});
					// The timer restarts only after an allowed module, so time spent checking
					// skipped modules adds to the next initialized module's logged time.
					singleModuleTimer.Stop();
					singleModuleTimer.Reset();
					singleModuleTimer.Start();
				}
			}
			modulesInitializationTimer.Stop();
			Log.Info(ApplicationLogEvents.InitializedModules, "Initialized modules.",new { Time = modulesInitializationTimer.ElapsedMilliseconds});
		}
		#endregion

		public void Dispose()
		{
			// Each Dispose has its own try, so one throwing module is reported as Disposing and
			// the rest are still disposed.
			foreach (var module in _modules)
			{
				try
				{
					module.Dispose();
				}
				catch (Exception ex)
				{
					OnModuleExceptionOccurred(new ModuleExceptionEventArgs(module.GetType(), ex, ModuleExceptionKind.Disposing));
				}
			}
		}

		        
		#region Private methods
		private void InitializeModule(IAddInModule module)
		{
			// Exceptions from Initialize are reported, not rethrown, so InitializeModules goes on
			// with the next module.
			try
			{
				var initializationResult = module.Initialize();
				if (initializationResult.FailureStatus != InitializationFailureStatus.None)
				{
					OnModuleInitializationFailureOccurred(new ModuleInitializationFailureEventsArgs(module, initializationResult.FailureStatus, initializationResult.Description));
				}
			}
			catch (Exception ex)
			{
				OnModuleExceptionOccurred(new ModuleExceptionEventArgs(module.GetType(), ex, ModuleExceptionKind.Intializing));
			}
		}

		private static int GetModulePriority(IAddInModule module)
		{
			// Inherit is true, so an attribute on a base class also counts; this lookup runs on
			// every comparison.
			var priorityAttribute = module.GetType().GetCustomAttributes(typeof(InitializationOrderAttribute), true).FirstOrDefault() as InitializationOrderAttribute;
			// Modules without the attribute get NORMAL_PRIORITY.
			return priorityAttribute != null ? priorityAttribute.Priority : InitializationOrderAttribute.NORMAL_PRIORITY;
		}
		#endregion
	}
}
