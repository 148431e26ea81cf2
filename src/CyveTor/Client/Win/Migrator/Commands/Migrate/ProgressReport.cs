/*
 * Tracks overall migration progress as the sum of weighted step shares and prints a console line
 * when the rounded total changes. Each GetReporter call adds a step to the shared list and returns
 * a callback that updates only that step's share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Finkit.ManicTime.Shared;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.AutoTagTimeline;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Server;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Core;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Plugins.AutoTagTimeline;
using CyveTor.Client.Win.Migrator.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Shared.Storage;
using Shared.Storage.Databases;
using Shared.Storage.Timelines;
using Shared.Storage.Timelines.ChangeLogs;
using FormatException = System.FormatException;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
  public class ProgressReport
  {
    internal class ProgressStep
    {
      public double Weight { get; set; }
    }
    private readonly List<ProgressStep> progressSteps = new List<ProgressStep>();
    /// <summary>
    /// The share of a step outside the data migration, which takes the rest.
    /// </summary>
    public const double DefaultStepWeight = 5d;
    /// <summary>
    /// The step's share is the clamped value's fraction of totalValue times totalPct: with
    /// totalValue 200 and totalPct 50, a value of 80 gives 80 * 50 / 200 = 20, and 250 clamps to
    /// 200, giving 50.
    /// </summary>
    public Action<long> GetReporter(long totalValue, double totalPct)
    {
      var step = new ProgressStep();
      this.progressSteps.Add(step);
      return (value) =>
      {
        // Assigning rather than adding means each call reports the latest value, not a running
        // sum.
        step.Weight = Math.Max(Math.Min(value, totalValue), 0) * totalPct / totalValue;
        // Convert.ToInt32 rounds halves to even, so a total of 12.5 prints as 12.
        this.ReportProgress(Convert.ToInt32(this.progressSteps.Sum(s => s.Weight)));
      };
    }

    /// <summary>
    /// Starts at 0, so a total that rounds to 0 is never printed.
    /// </summary>
    private int lastProgress = 0;
    private void ReportProgress(int progress)
    {
      // Repeated callbacks with the same rounded total print nothing.
      if (this.lastProgress != progress)
      {
        this.lastProgress = progress;
        Console.WriteLine($"{Environment.NewLine}Overall migration state: {progress}%");
      }
    }

    public void ReportCompleted()
    {
      this.ReportProgress(100);
    }
  }
}
