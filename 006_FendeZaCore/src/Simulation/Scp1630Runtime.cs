using FendeZa.Core.Campaign;
using System.Text.Json.Serialization;
using FendeZa.Core.Director;
using FendeZa.Core.DataModels;
using FendeZa.Core.Simulation;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;
using FendeZa.Core.Integrations.Content;

namespace FendeZa.Core.Simulation;
