using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Access;
using FendeZa.Core.Director;
using FendeZa.Core.Environment;
using FendeZa.Core.Narrative;
using FendeZa.Core.RoomAssignment;

namespace FendeZa.Core.Simulation;
