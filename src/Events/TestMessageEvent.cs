namespace Server.Events
{
    /// <summary>
    /// A message for the operator; the answer comes back through User_response_ready.
    /// </summary>
    public class TestMessageEvent
    {
        public string Message;
        public string Image_path;
        public DialogsUserButton Ok_button;
        public DialogsUserButton Cancel_button;
    }
}
