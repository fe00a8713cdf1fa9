// Namespaces that the files import; no type of theirs is used.
namespace FendeLio.Utilities { }
namespace FendeLio.Utils { }
namespace FendeLio.Units { }
namespace FendeLio.Constraint { }
namespace FendeLio.Mail { }
