using System.Text.Json.Serialization;
using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Persistence;
using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.SerpentsHand;
