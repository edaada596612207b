using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Combat;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;
using FendeZa.Core.Staff.Psych;
using FendeZa.Core.Staff.Combat;
using FendeZa.Core.Staff.Injury;

namespace FendeZa.Core.Simulation.Combat;
