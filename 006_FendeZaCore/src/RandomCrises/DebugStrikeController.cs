
namespace FendeZa.Core.RandomCrises;
