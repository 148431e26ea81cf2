// Stand-in for the outside storage library's registrations of its timeline services (handed in under their abstract types).
using Autofac;
using Finkit.ManicTime.Shared.DeviceInformation;
using Shared.Storage.Databases.Sql.Timelines;
using Shared.Storage.Timelines.ChangeLogs.Indexes.EntityKey;

namespace Shared.Storage.Timelines
{
    public class TimelinesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TimelineService>().As<ITimelineService>();
            builder.RegisterType<SqlTimelineDatabaseProvider>().As<ISqlTimelineDatabaseProvider>();
            builder.RegisterType<ChangeLogEntityKeyIndexDatabase>().As<IChangeLogEntityKeyIndexDatabase>();
            builder.RegisterType<DeviceInfoReader>().As<IDeviceInfoReader>();
        }
    }
}
