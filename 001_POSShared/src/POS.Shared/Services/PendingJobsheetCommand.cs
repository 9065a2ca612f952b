/*
 * A settable record of one jobsheet request: its path, HTTP method, authority and JSON body, with
 * an Id and a UTC save time.
 */
using System;
using System.Text.Json;

namespace POS.Shared.Services;

public sealed class PendingJobsheetCommand
{
    public Guid Id { get; set; }
    public DateTime SavedAt { get; set; } = DateTime.UtcNow;
    public string Path { get; set; } = "";
    public string Method { get; set; } = "POST";
    public string Authority { get; set; } = "";
    public JsonElement Request { get; set; }
}
