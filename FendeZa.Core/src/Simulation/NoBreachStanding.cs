using FendeZa.Core.Research;
using FendeZa.Core.Simulation;

namespace FendeZa.Core.Simulation;
