// Stand-in for the outside storage library's SQL database (Shared.Storage.Databases.Sql).
using System.Threading;
using System.Threading.Tasks;

namespace Shared.Storage.Databases.Sql
{
    public interface ISqlDatabase
    {
        Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken);
    }
}
