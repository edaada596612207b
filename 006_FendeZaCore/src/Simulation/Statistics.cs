using System.Text.Json.Serialization;
using FendeZa.Core.Locale;

namespace FendeZa.Core.Simulation;
