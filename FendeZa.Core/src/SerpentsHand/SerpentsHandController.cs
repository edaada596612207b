using System.Text.Json.Serialization;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.SerpentsHand;
