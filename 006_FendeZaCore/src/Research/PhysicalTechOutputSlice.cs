using FendeZa.Core.DataModels;

namespace FendeZa.Core.Research;
