using System;

namespace Telvonex.Core.DependencyInjection
{
    /// <summary>
    /// Marks a class of which the container creates one instance only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class SingleInstanceAttribute : Attribute
    {
    }
}
