namespace Tallerel
{
    /// <summary>
    /// Log events of the add-in's start-up (numbers 3001 and up).
    /// </summary>
    public enum ApplicationLogEvents
    {
        InitializedModules = 3001,
        InitializedModulesStarted,
        InitializedSingleModule,
        IsAllowedToRunModule
    }
}
