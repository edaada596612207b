
namespace FendeZa.Core.Simulation.Combat;
