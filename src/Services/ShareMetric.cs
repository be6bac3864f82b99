namespace Lorvavo.Services;

// One row of the image's table: a value before and after, with an optional change and whether
// it was an improvement.

public sealed record ShareMetric(string Label, string Before, string After, string? Delta = null, bool? Better = null);
