/*
 * Holds one process-wide module factory, a DefaultModuleFactory until SetModuleFactory replaces
 * it, which AddInWrapper asks for every module instance it loads.
 */
namespace QuabeLio.Modules
{
	public class ModuleBuilder
	{
		private static readonly ModuleBuilder Instance = new ModuleBuilder();

		public static ModuleBuilder Current
		{
			get
			{
				return Instance;
			}
		}

		private IModuleFactory _factory = new DefaultModuleFactory();

		public IModuleFactory GetModuleFactory()
		{
			return _factory;
		}

		public void SetModuleFactory(IModuleFactory factory)
		{
			_factory = factory;
		}
	}
}
