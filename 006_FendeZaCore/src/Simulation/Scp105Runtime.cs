using FendeZa.Core.Director;
using FendeZa.Core.DataModels;
using FendeZa.Core.Integrations;
using FendeZa.Core.Narrative;
using FendeZa.Core.Integrations.Content;
using FendeZa.Core.Persistence;
using FendeZa.Core.RoomAssignment;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;
