/*
 * Declares an interface with no members, so implementing it requires nothing.
 */
namespace Sellerix.Storage.Common
{
    public interface IStoragePair
    {
    }
}
