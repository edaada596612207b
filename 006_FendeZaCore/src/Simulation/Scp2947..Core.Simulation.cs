using System.Text.Json.Serialization;
using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Integrations.Content;
using FendeZa.Core.RoomAssignment;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;
