// Namespaces that ERService's files import; no type of theirs is used.
namespace FendeLio.ERProtocol { }
namespace FendeLio.RegDb { }
