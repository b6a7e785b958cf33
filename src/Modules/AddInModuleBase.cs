/*
 * Base for add-in modules. It names each module after its runtime type and reaches the add-in
 * through an internally assigned context.
 */
using QuabeLio.Modules;

namespace QuabeLio.Modules
{
    /// <summary>
    /// Represents a logical module (a subsystem) of the entire Outlook module.
    /// </summary>
    public abstract class AddInModuleBase<T> : IAddInModule where T : IOutlookAddIn
    {
        protected AddInModuleBase()
        {
            // A subclass named CalendarModule gets the Name "CalendarModule" unless it sets
            // another.
            Name = GetType().Name;
        }

        public virtual void Dispose()
        {
        }

        public IOutlookContext<T> Context { get; internal set; }

        public T AddIn
        {
            // Reads through Context, so it requires Context to have been assigned first.
            get { return Context.AddIn; }
        }

        public string Name { get; protected set; }

        public abstract InitializationResult Initialize();

        public virtual bool IntializeOnMainThread 
        {
            get { return false; }
        }
    }
}
