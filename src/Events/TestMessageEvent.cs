namespace Server.Events
{
    /// <summary>
    /// A message for the operator during a test; the answer comes back through User_response_ready.
    /// </summary>
    public class TestMessageEvent
    {
        public string Message;
        public string Image_path;
        public DialogsUserButton Ok_button;
        public DialogsUserButton Cancel_button;

        public TestMessageEvent(string message, string image_path, DialogsUserButton ok_button, DialogsUserButton cancel_button)
        {
            Message = message;
            Image_path = image_path;
            Ok_button = ok_button;
            Cancel_button = cancel_button;
        }
    }
}
