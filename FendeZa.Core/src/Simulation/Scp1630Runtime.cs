using System.Text.Json.Serialization;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;
