using System.IO.Compression;
using System.Text.Json;
using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;

namespace FendeZa.Core.Save;

/// <summary>
/// The progress value is a float passed with each message.
/// </summary>
public delegate void SessionLoadProgress(string message, float progress);
