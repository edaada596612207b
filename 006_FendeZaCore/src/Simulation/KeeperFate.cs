using System.Text.Json.Serialization;
using FendeZa.Core.DataModels;

namespace FendeZa.Core.Simulation;
