/*
 * Exposes the current user through one settable property.
 */
namespace Oblatec.Core.Infrastructure
{
    public interface ICurrentUserAccessor
    {
        CurrentUser CurrentUser { get; set; }
    }
}
