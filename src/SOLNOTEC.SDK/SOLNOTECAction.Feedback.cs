namespace SOLNOTEC.SDK
{
    public partial class SOLNOTECAction
    {
        // Feedback that the action was received, on the action's console (the SDK's "feedback" is its console).
        public void triggerFeedback()
        {
            // Silent unless the owner is testing or absent, since onConsole is null otherwise.
            onConsole?.Invoke("Action:" + Name + " Feedback");
        }
    }
}
