
namespace FendeZa.Core.Research;
