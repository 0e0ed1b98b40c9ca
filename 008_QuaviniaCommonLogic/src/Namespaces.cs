/*
 * Namespaces that files of this part name in using lines (BlobManager, DatabaseUpgradeManager)
 * although no type of theirs is used.
 */
namespace Quavinia.Common.Diagnostics.Exception
{
}

namespace Quavinia.Common.Logic.Exceptions
{
}
