/*
 * Projects when SSD wear will reach 100% by fitting a least-squares line to wear percent over
 * days, and adds an average of host writes per day. Calculate returns an unavailable forecast in
 * these cases: fewer than three wear samples, a span under seven days, a non-positive slope, or a
 * wear range under one point. Every return goes through WithWrites. That method copies the
 * forecast into a new instance and computes writes per day from all points, independent of the
 * wear fit.
 */
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services
{
    public sealed class EnduranceForecastService
    {
        public EnduranceForecast Calculate(IReadOnlyList<HistoryPoint> points)
        {
            // Only points that carry a wear value take part in the fit.
            var samples = points.Where(p => p.WearPercent.HasValue).OrderBy(p => p.Timestamp).ToList();
            if (samples.Count < 3 || samples[^1].Timestamp - samples[0].Timestamp < TimeSpan.FromDays(7))
                return WithWrites(points, new EnduranceForecast());

            var origin = samples[0].Timestamp;
            // x is the number of days since the first sample. The slope is Σ(dx·dy)/Σdx². For
            // example, days 0, 10 and 20 with wear 10, 11 and 12 give means 10 and 11, denominator
            // 200, numerator 20, and a slope of 0.1% per day.
            double[] x = samples.Select(p => (p.Timestamp - origin).TotalDays).ToArray();
            double[] y = samples.Select(p => (double)p.WearPercent!.Value).ToArray();
            double xMean = x.Average(), yMean = y.Average();
            double denominator = x.Sum(value => Math.Pow(value - xMean, 2));
            // Guards the division below.
            if (denominator <= 0) return WithWrites(points, new EnduranceForecast());

            double slope = x.Zip(y).Sum(pair => (pair.First - xMean) * (pair.Second - yMean)) / denominator;
            double range = y.Max() - y.Min();
            // A range under 1 means wear moved by less than one percentage point across all
            // samples.
            if (slope <= 0 || range < 1)
                return WithWrites(points, new EnduranceForecast { Summary = TextCatalog.Get("Wear is stable; no exhaustion date can be projected yet.") });

            double[] predicted = y.Select((value, i) => yMean + slope * (x[i] - xMean)).ToArray();
            double residual = y.Select((value, i) => Math.Pow(value - predicted[i], 2)).Sum();
            double total = y.Sum(value => Math.Pow(value - yMean, 2));
            // Confidence is the R² of the fit, clamped to the range 0 to 1.
            double confidence = total <= 0 ? 0 : Math.Clamp(1 - residual / total, 0, 1);
            // Days from the newest wear value to 100% at the fitted rate, clamped to 0 to 36500.
            // In the example above, (100−12)/0.1 gives 880 days, and WearPerYear is 36.525.
            double daysToRated = Math.Clamp((100 - y[^1]) / slope, 0, 36500);
            DateTimeOffset exhaustion = samples[^1].Timestamp.AddDays(daysToRated);

            return WithWrites(points, new EnduranceForecast
            {
                IsAvailable = true,
                EstimatedExhaustionDate = exhaustion,
                WearPerYear = slope * 365.25,
                Confidence = confidence,
                Summary = TextCatalog.Format("At the observed rate ({0:F1}% wear/year), rated endurance projects to {1:MMMM yyyy}. This is a trend, not a failure guarantee.", slope * 365.25, exhaustion)
            });
        }

        private static EnduranceForecast WithWrites(IReadOnlyList<HistoryPoint> points, EnduranceForecast forecast)
        {
            // Uses all points with a write counter, including those with no wear value.
            var writes = points.Where(p => p.HostWritesBytes.HasValue).OrderBy(p => p.Timestamp).ToList();
            ulong? averagePerDay = null;
            if (writes.Count >= 2)
            {
                double days = (writes[^1].Timestamp - writes[0].Timestamp).TotalDays;
                // If the newest counter is lower than the oldest, the delta becomes 0 instead of
                // wrapping around the unsigned subtraction.
                ulong delta = writes[^1].HostWritesBytes!.Value >= writes[0].HostWritesBytes!.Value ? writes[^1].HostWritesBytes!.Value - writes[0].HostWritesBytes!.Value : 0;
                // Requires a span longer than six hours. For example, a gain of 500 GB over 2 days
                // gives 250 GB per day, truncated to whole bytes.
                if (days > 0.25) averagePerDay = (ulong)(delta / days);
            }
            // Builds a new instance instead of changing the one passed in.
            return new EnduranceForecast
            {
                IsAvailable = forecast.IsAvailable,
                EstimatedExhaustionDate = forecast.EstimatedExhaustionDate,
                WearPerYear = forecast.WearPerYear,
                Confidence = forecast.Confidence,
                AverageHostWritesPerDay = averagePerDay,
                Summary = forecast.Summary
            };
        }
    }
}
