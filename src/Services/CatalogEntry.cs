/*
 * Known-app record: category, exe names, publishers, optional suggest flag and warning.
 */
using Lorvavo.Models;

namespace Lorvavo.Services;

public sealed record CatalogEntry(string Name, AppCategory Category, string[] Exes,
    string[] Publishers, bool Suggest = false, string? Warning = null);
