using FendeZa.Core.Progression;

namespace FendeZa.Core.RandomCrises;
