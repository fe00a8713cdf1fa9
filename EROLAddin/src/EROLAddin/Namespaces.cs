// Namespaces that the add-in's files import; no type of theirs is used.
namespace EROLAddin.Settings { }
namespace FendeLio.KB { }
namespace FendeLio.PerUser.Registry { }
namespace FendeLio.PerUser.Persist { }
namespace FendeLio.Filtering { }
namespace FendeLio.Filtering.Data { }
namespace FendeLio.Help { }
namespace FendeLio.Routing { }
