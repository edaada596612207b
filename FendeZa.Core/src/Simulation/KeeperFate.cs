using System.Text.Json.Serialization;

namespace FendeZa.Core.Simulation;
