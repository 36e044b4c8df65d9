/*
 * Carries the event name of a pad button press.
 */
namespace BrineLia.Signing.Wacom.Dto
{
    public class PressButton
    {
        public string Event { get; set; }
    }
}
