
namespace FendeZa.Core.Simulation;
