// Namespaces of GARDANIXFileIO that callers import but take no type from.
namespace GARDANIXFileIO.AppSetting
{
}

namespace GARDANIXFileIO.CheckMemory
{
}

namespace GARDANIXFileIO.DataConverter
{
}

namespace GARDANIXFileIO.Models.DataClasses
{
}
