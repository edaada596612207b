using System.Text.Json;

namespace FendeZa.Core.Simulation;
