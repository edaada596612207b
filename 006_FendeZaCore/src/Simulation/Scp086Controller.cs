using FendeZa.Core.Campaign;
using FendeZa.Core.DataModels;
using FendeZa.Core.Staff;
using FendeZa.Core.Staff.Psych;
using FendeZa.Core.Integrations.Definitions;
using FendeZa.Core.Persistence;

namespace FendeZa.Core.Simulation;
