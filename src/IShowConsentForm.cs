/*
 * Declares a one-method contract for showing a consent form, leaving implementation open.
 */
namespace Traffic_Assistant
{
    public interface IShowConsentForm
    {
        void ShowConsentForm();
    }
}
