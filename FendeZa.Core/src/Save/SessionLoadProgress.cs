/*
 * Callback reporting session load progress as a message plus a float.
 */
using System.IO.Compression;
using System.Text.Json;

namespace FendeZa.Core.Save;

public delegate void SessionLoadProgress(string message, float progress);
