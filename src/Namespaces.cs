// Namespaces that some files import and whose own classes are not part of these scripts.
namespace FPLibrary { }
namespace l { }
namespace LLGUI { }
namespace LLHandlers { }
namespace RobustNetworking { }
