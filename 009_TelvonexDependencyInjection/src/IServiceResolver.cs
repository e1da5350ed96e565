namespace Telvonex.DependencyInjection
{
    /// <summary>
    /// Resolves services from a built container.
    /// </summary>
    public interface IServiceResolver
    {
        T Resolve<T>();
    }
}
