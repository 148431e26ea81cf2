// Stand-in for the outside storage library's registrations (the services that it hands in under their abstract types).
using Autofac;
using Shared.Storage.DocumentDb;
using Shared.Storage.Sqlite;

namespace Shared.Storage
{
    public class StorageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SqliteConnectionStringFactory>().As<ISqliteConnectionStringFactory>();
            builder.Register<DocumentDatabase>(c => c.Resolve<SqlDocumentDatabase>());
        }
    }
}
