/*
 * Reports through one read-only flag whether an internet connection is available.
 */
namespace LorsaLio.ContactSupport;

public interface IVerifyInternetConnection
{
    bool IsInternetConnected { get; }
}
