using System.Text.Json.Serialization;
using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Environment;
using FendeZa.Core.GameLoop;
using FendeZa.Core.Staff;

namespace FendeZa.Core.Simulation;
