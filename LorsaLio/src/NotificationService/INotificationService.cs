/*
 * Shows the user a message, optionally long or as an Android snackbar.
 */
namespace LorsaLio.NotificationService;

public interface INotificationService
{
	void NotifyUser(string message, bool longMessage = false, bool useSnackbarOnAndroid = false);
}
