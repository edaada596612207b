using FendeZa.Core.DataModels;
using FendeZa.Core.DataModels.Combat;
using FendeZa.Core.GameLoop;
using FendeZa.Core.Narrative;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.DataModels;

namespace FendeZa.Core.Simulation;
