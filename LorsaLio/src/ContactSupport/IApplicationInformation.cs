/*
 * Exposes the product name, version and platform tag as read-only strings.
 */
namespace LorsaLio.ContactSupport;

public interface IApplicationInformation
{
    string ProductName { get; }

    string ProductVersion { get; }

    string PlatformTag { get; }
}
