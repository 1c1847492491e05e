/*
 * Renders a self-contained HTML storage health report as a single string. Build writes a header
 * with inline screen and print styles. It then writes one section per drive with its health text,
 * the actions and coverage from DriveAssessmentService, four SVG charts drawn by Chart from the
 * drive's history, and up to 100 timeline events. Free text goes through Text, which HTML-encodes
 * it and, unless identifiers are requested, first redacts it against an identifier list gathered
 * from all drives.
 */
using System.Globalization;
using System.Net;
using System.Text;
using MongooseDriveMonitor.Core.Models;

namespace MongooseDriveMonitor.Core.Services;

public sealed class VisualReportService
{
    public string Build(
        IReadOnlyList<DriveSnapshot> drives,
        AppSettings settings,
        DateTimeOffset? capturedAt,
        IEnumerable<TimelineEvent>? timeline = null,
        bool includeIdentifiers = false)
    {
        DriveAssessmentService assessment = new();
        // The list holds the IDs, serials, locations and volume labels of every drive, so one
        // drive's identifiers are also hidden where they appear in another drive's text.
        string[] identifiers = drives.SelectMany(d =>
            new[] { d.Id, d.SerialNumber, d.PhysicalLocation }
                .Concat(d.Volumes.Select(v => v.Label))).ToArray();
        // Catalog strings are localized first and then HTML-encoded, so translated text cannot
        // inject markup.
        string T(string value) => WebUtility.HtmlEncode(TextCatalog.Get(value));
        StringBuilder html = new();
        // A null capture time prints as a dash rather than a date.
        html.Append("<!doctype html><html lang=\"").Append(TextCatalog.Culture.Name)
            .Append("\"><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width,initial-scale=1\"><title>Mongoose Drive Monitor</title><style>")
            .Append("body{font:16px/1.5 system-ui,sans-serif;margin:auto;padding:32px;max-width:1100px;color:#172332;background:#f5f7fa}")
            .Append("h1,h2,h3{line-height:1.2}article,section{background:white;border:1px solid #d8e1e7;border-radius:12px;padding:24px;margin:20px 0}.muted,small{color:#516476}")
            .Append(".charts{display:grid;grid-template-columns:repeat(auto-fit,minmax(min(100%,300px),1fr));gap:16px}figure{margin:0;padding:12px;border:1px solid #d8e1e7;border-radius:8px}svg{width:100%;height:auto}")
            .Append("li{margin:10px 0}button{font:inherit;padding:8px 16px;cursor:pointer}.Critical{border-left:5px solid #bd2441}.Attention{border-left:5px solid #aa6d00}.Good{border-left:5px solid #168b61}")
            .Append("@media print{body{background:white;padding:0}button{display:none}article,figure{break-inside:avoid}section{break-before:page}}")
            .Append("</style><header><h1>Mongoose Drive Monitor</h1><p>")
            .Append(T("Storage health report")).Append(" · ").Append(Text(capturedAt?.ToLocalTime().ToString("f", TextCatalog.Culture) ?? "—", includeIdentifiers, identifiers))
            .Append("</p><p class=muted>")
            .Append(T(includeIdentifiers
                ? "Device identifiers included by explicit choice."
                : "Device identifiers and volume labels are hidden."))
            .Append("</p><p>")
            .Append(T("The health index combines reported signals. It is not a probability of failure."))
            .Append("</p><button onclick=\"window.print()\">")
            .Append(T("Print or save as PDF"))
            .Append("</button></header>");

        foreach (DriveSnapshot drive in drives)
        {
            DiagnosticCoverage coverage = assessment.Coverage(drive);
            // The health state becomes the section's class, so a state named Critical, Attention
            // or Good gets that rule's coloured left border.
            html.Append("<section class=\"").Append(drive.HealthState).Append("\"><h2>")
                .Append(Text(drive.Model, includeIdentifiers, identifiers))
                .Append("</h2><p>").Append(Text(drive.HealthLabel, includeIdentifiers, identifiers)).Append(" · ")
                .Append(Text(drive.TemperatureDisplay, includeIdentifiers, identifiers)).Append(" · ")
                .Append(Text(drive.CapacityDisplay, includeIdentifiers, identifiers)).Append("</p><p>")
                .Append(Text(drive.HealthSummary, includeIdentifiers, identifiers)).Append("</p>");
            // Serial and ID are written only when identifiers are requested, so Text here only
            // encodes and does not redact.
            if (includeIdentifiers)
                html.Append("<p>Serial: ").Append(Text(drive.SerialNumber, includeIdentifiers, identifiers))
                    .Append(" · ID: ").Append(Text(drive.Id, includeIdentifiers, identifiers)).Append("</p>");
            html.Append("<h3>").Append(T("What should I do?")).Append("</h3><ol>");
            // Action titles and details are encoded but not passed through redaction.
            foreach (RecommendedAction action in assessment.Recommend(drive, settings))
                html.Append("<li><strong>").Append(WebUtility.HtmlEncode(action.Title)).Append("</strong><br>")
                    .Append(WebUtility.HtmlEncode(action.Detail)).Append("</li>");
            html.Append("</ol><h3>").Append(T("Diagnostic coverage")).Append("</h3><p>")
                .Append(WebUtility.HtmlEncode(coverage.Summary)).Append("</p><p>")
                .Append(T("Available")).Append(": ").Append(WebUtility.HtmlEncode(coverage.AvailableDisplay))
                .Append("<br>")
                .Append(T("Missing")).Append(": ").Append(WebUtility.HtmlEncode(coverage.MissingDisplay))
                .Append("</p><p class=muted>").Append(WebUtility.HtmlEncode(coverage.Explanation)).Append("</p>");
            html.Append("<div class=charts>");
            // Each selector returns null for a missing sample, which leaves a gap in that chart's
            // line. Only the temperature chart gets a warning line, from the settings threshold.
            html.Append(Chart(drive.History, "Temperature (°C)", static p => p.TemperatureCelsius is { } v ? v : null,
                settings.WarningTemperatureCelsius));
            // Points whose HealthKnown is exactly false are left out instead of plotting a
            // meaningless score.
            html.Append(Chart(drive.History, "Health index / 100", static p => p.HealthKnown == false ? null : p.HealthScore));
            html.Append(Chart(drive.History, "Media errors", static p => p.MediaErrors is { } e ? e : null));
            html.Append(Chart(drive.History, "SSD wear (%)", static p => p.WearPercent is { } w ? w : null));
            html.Append("</div><h3>").Append(T("Timeline")).Append("</h3><ul>");
            // A null timeline counts as empty. Events are kept for this drive only, newest first,
            // capped at 100.
            TimelineEvent[] events = (timeline ?? [])
                .Where(e => e.DriveId == drive.Id)
                .OrderByDescending(e => e.Timestamp)
                .Take(100)
                .ToArray();
            if (events.Length == 0)
                html.Append("<li>").Append(T("No recorded events in this period.")).Append("</li>");
            foreach (TimelineEvent evt in events)
                html.Append("<li><small>").Append(Text(evt.TimestampDisplay, includeIdentifiers, identifiers))
                    .Append("</small> <strong>").Append(Text(evt.TitleDisplay, includeIdentifiers, identifiers))
                    .Append("</strong><br>").Append(Text(evt.DetailDisplay, includeIdentifiers, identifiers)).Append("</li>");
            html.Append("</ul></section>");
        }
        return html.Append("</html>").ToString();
    }

    /// <summary>
    /// Draws one line chart in a 550 by 200 viewBox. Time maps to x from 40 to 530, and the value
    /// range maps to y from 160 at the bottom up to 30 at the top.
    /// </summary>
    private static string Chart(
        IEnumerable<HistoryPoint> history,
        string label,
        Func<HistoryPoint, double?> selector,
        double? warning = null)
    {
        string N(double number) => number.ToString("0.###", CultureInfo.InvariantCulture);
        // The time axis spans all points, including those without a value, so gaps keep their true
        // position.
        HistoryPoint[] points = history.OrderBy(p => p.Timestamp).ToArray();
        HistoryPoint[] plotted = points.Where(p => selector(p) is not null).ToArray();
        string safe = WebUtility.HtmlEncode(TextCatalog.Get(label));
        if (plotted.Length == 0)
            return "<figure><figcaption>" + safe + "</figcaption><p>" +
                   WebUtility.HtmlEncode(TextCatalog.Get("No samples available.")) + "</p></figure>";
        // Nulls are already filtered out, so Min and Max have a value. Folding in the warning
        // keeps its line inside the chart: temperatures 30 to 40 with a warning of 55 give low 30
        // and high 55.
        double low = Math.Min(plotted.Min(selector)!.Value, warning ?? double.PositiveInfinity);
        double high = Math.Max(plotted.Max(selector)!.Value, warning ?? double.NegativeInfinity);
        // A flat series would divide by zero. Values all at 35 give low 34 and high 36, and a
        // value of 0.5 gives low 0 and high 1.5, so the range never goes below zero for
        // non-negative data.
        if (high <= low) { high = low + 1; low = Math.Max(0, low - 1); }
        DateTimeOffset start = points[0].Timestamp;
        // A minimum of one second keeps a single-timestamp history from dividing by zero, which
        // puts every point at x 40.
        double duration = Math.Max(1, (points[^1].Timestamp - start).TotalSeconds);
        StringBuilder path = new();
        bool open = false;
        foreach (HistoryPoint point in points)
        {
            // A missing value ends the current subpath, so the next value starts a new M segment
            // rather than joining across the gap.
            if (selector(point) is not { } value) { open = false; continue; }
            double x = 40 + ((point.Timestamp - start).TotalSeconds / duration) * 490;
            // With low 30 and high 55, a value of 40 plots at y = 160 - (10/25)*130 = 108.
            double y = 160 - ((value - low) / (high - low)) * 130;
            path.Append(open ? " L" : " M").Append(N(x)).Append(' ').Append(N(y));
            open = true;
        }
        // The grey path draws the y axis from 25 to 160 at x 40, then the x axis out to 535.
        var svg = new StringBuilder("<figure><figcaption>").Append(safe)
            .Append("</figcaption><svg viewBox=\"0 0 550 200\" role=\"img\" aria-label=\"").Append(safe)
            .Append("\"><path d=\"M40 25V160H535\" fill=\"none\" stroke=\"#b4c2cc\"/>");
        if (warning is { } warningValue)
            svg.Append("<path d=\"M40 ").Append(N(160 - ((warningValue - low) / (high - low)) * 130)).Append("H535\" stroke=\"#aa6d00\" stroke-dasharray=\"5 4\"/>");
        svg.Append("<path d=\"").Append(path)
            .Append("\" fill=\"none\" stroke=\"#168b61\" stroke-width=\"2\"/>");
        // A path with a single M point draws nothing visible, so a lone sample gets a dot at the
        // same scaled position.
        if (plotted.Length == 1)
            svg.Append("<circle cx=\"").Append(N(40 + ((plotted[0].Timestamp - start).TotalSeconds / duration) * 490)).Append("\" cy=\"")
                .Append(N(160 - (((double)selector(plotted[0])! - low) / (high - low)) * 130))
                .Append("\" r=\"4\" fill=\"#168b61\"/>");
        // The top and bottom labels show the scaled range, not the raw data extremes, and the
        // caption shows the first and last timestamps in local time.
        svg.Append("<text x=\"2\" y=\"30\" font-size=\"16\">").Append(N(high)).Append("</text><text x=\"2\" y=\"160\" font-size=\"16\">").Append(N(low)).Append("</text></svg><small>")
            .Append(WebUtility.HtmlEncode(start.ToLocalTime().ToString("g", TextCatalog.Culture))).Append(" → ")
            .Append(WebUtility.HtmlEncode(points[^1].Timestamp.ToLocalTime().ToString("g", TextCatalog.Culture)))
            .Append("</small></figure>");
        return svg.ToString();
    }

    /// <summary>
    /// Null becomes empty. Redaction runs before encoding, so the redacted output is what gets
    /// escaped.
    /// </summary>
    private static string Text(
        string? value,
        bool includeIdentifiers,
        IReadOnlyList<string> identifiers) => WebUtility.HtmlEncode(includeIdentifiers
        ? value ?? ""
        : ReportPrivacy.RedactText(value ?? "", identifiers));
}
