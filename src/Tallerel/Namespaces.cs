// Declared empty because the add-in's files name these namespaces only in using directives.

namespace Tallerel.Logging { }
namespace Tallerel.Extensions { }
namespace Tallerel.Exceptions { }
namespace Tallerel.AdminLibrary.Localization { }
namespace Tallerel.Interchange.API { }
namespace Tallerel.Interchange.Domain.Extensions { }
namespace Tallerel.Abstractions { }
namespace QuabeLio.Commons { }
namespace QuabeLio.Outlook { }
