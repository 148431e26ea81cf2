/*
 * Holds one process-wide Completed flag, false until code sets it.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
  public static class MigrationResult
  {
    public static bool Completed { get; set; } = false;
  }
}
