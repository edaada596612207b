using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels.Access;
using FendeZa.Core.Environment;
using FendeZa.Core.Persistence.Offline;
using FendeZa.Core.RoomAssignment;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.Psych;

namespace FendeZa.Core.Simulation;
