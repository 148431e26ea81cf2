// Stand-in for the outside shared library's service locator (Finkit.ManicTime.Shared.Ioc) over Autofac.
using Autofac;

namespace Finkit.ManicTime.Shared.Ioc
{
    public interface IServiceLocator
    {
        T Resolve<T>();
    }

    public class AutofacServiceResolver : IServiceLocator
    {
        private readonly IContainer container;

        public AutofacServiceResolver(IContainer container)
        {
            this.container = container;
        }

        public T Resolve<T>() => container.Resolve<T>();
    }
}
